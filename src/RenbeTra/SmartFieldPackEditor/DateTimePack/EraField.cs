namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	/// <summary>
	/// Era designator ("g", "gg"): like TimeZoneField it shows the pack's date formatted with its
	/// token and the pack's culture, under its own name.
	/// </summary>
	public class EraField : TimeZoneField
	{
		public static new readonly string FieldName = "Era";

		public EraField(string customFormat) : base(customFormat)
		{
			Name = FieldName;
		}
	}
}
