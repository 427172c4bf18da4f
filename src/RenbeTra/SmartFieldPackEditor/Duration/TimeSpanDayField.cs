/*
 * Day count of a duration, limited to 0 to 999 and always right-aligned. A format starting with
 * lower-case 'd' shows the plain number. Other formats are zero-padded to MaxChars digits and, in
 * fixed-width packs, sized from that many zeros.
 */
using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
	public class TimeSpanDayField : TimeSpanField
	{
		// For look up control purpose mainly
		public static readonly string FieldName = "TimeSpanDay";

		#region Creation / Destruction

		public TimeSpanDayField(string customFormat)
			: base(FieldName, customFormat, customFormat.Length, 0, 999)
		{

		}

		#endregion

		#region Interface - overrided virtual properties

		public override RenbeTra.SmartFieldPackEditor.Field.TextAlignments TextAlignment
		{
			get
			{
				return TextAlignments.Right;
			}
		}

		#endregion

		#region Interface - overrided virtual functions


		public override Size GetSize(Graphics graphics)
		{
			// The size is cached only for fixed-width 'D' formats. It is measured from a row of
			// MaxChars zeros so every value gets the same width.
			if (!OwnerFieldPack.FixedWidth || CustomFormat[0] == 'd')
				return base.GetSize(graphics);

			if (MaxSize == Size.Empty)
			{
				if (CustomFormat[0] == 'D')
					MaxSize = GetSize(graphics, new string('0', MaxChars));
			}

			return MaxSize;
		}

		#endregion

		#region Interface - overrided virtual methods

		public override string GetText(object value)
		{
			if (CustomFormat[0] == 'd')
				return value.ToString();

			// With MaxChars 3 the format becomes "{0:000}", so 5 renders as "005". A value longer
			// than MaxChars is not cut off.
			string format = new string('0', MaxChars);
			format = "{0:" + format + "}";

			return string.Format(format, (int)value);
		}

		#endregion

		#region Interface - overrided virtual properties

		public override string Text
		{
			get
			{
				if (EditionInProgress)
					return base.Text;

				return GetText(Value);
			}
		}

		#endregion
	}
}
