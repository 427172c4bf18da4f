/*
 * Edits seconds from 0 to 59 in two characters, padding to two digits only when the pack has fixed
 * width and no edit is running.
 */
namespace RenbeTra.SmartFieldPackEditor.LatitudeLongitude
{
	public class LatLongSecondField: NumericField
	{
		public static readonly string FieldName = "Second";

		public LatLongSecondField()
			: base(FieldName, 2, 0, 59)
		{
		}
		public override string Text
		{
			get
			{
				if (EditionInProgress || !OwnerFieldPack.FixedWidth)
					return base.Text;
				else
					return string.Format("{0:00}", Value);
			}
		}
	}
}
