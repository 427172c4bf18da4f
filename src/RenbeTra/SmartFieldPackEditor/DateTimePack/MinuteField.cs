namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	/// <summary>
	/// Minute segment (0..59, two digits): the same segment as SecondField under its own name.
	/// </summary>
	public class MinuteField : SecondField
	{
		public static new readonly string FieldName = "MinuteField";

		public MinuteField(string customFormat) :
			base(customFormat)
		{
			Name = FieldName;
		}
	}
}
