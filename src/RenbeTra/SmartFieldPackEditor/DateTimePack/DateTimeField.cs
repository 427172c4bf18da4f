using RenbeTra.SmartFieldPackEditor.Duration;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	/// <summary>
	/// Numeric segment of a date or time that also carries its format token; it is the duration's
	/// TimeSpanField under the name the date fields use.
	/// </summary>
	public class DateTimeField : TimeSpanField
	{
		public DateTimeField(string name, string customFormat, int maxChars, int minValue, int maxValue)
			:
			base(name, customFormat, maxChars, minValue, maxValue)
		{
		}

		public DateTimeField(string name, string customFormat, int maxChars)
			:
			base(name, customFormat, maxChars)
		{
		}
	}
}
