/*
 * A numeric duration field that also carries a format string, set at construction and read-only
 * afterwards, which subclasses check to choose how the value is shown and sized.
 */
using System.Windows.Forms;


namespace RenbeTra.SmartFieldPackEditor.Duration
{
	public class TimeSpanField : NumericField
	{
		public TimeSpanField(string name, string customFormat, int maxChars, int minValue, int maxValue)
			:
			base(name, maxChars, minValue, maxValue)
		{
			m_customFormat = customFormat;
		}

		public TimeSpanField(string name, string customFormat, int maxChars)
			:
			base(name, maxChars)
		{
			m_customFormat = customFormat;
		}

		public string CustomFormat
		{
			get { return m_customFormat; }
		}

		#region Members

		private string m_customFormat = "";

		#endregion
	}
}
