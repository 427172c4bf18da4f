using System.ComponentModel;
using System.Globalization;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	/// <summary>
	/// DateTime converter for the picker's values: an empty string converts to null (no date)
	/// instead of DateTime.MinValue.
	/// </summary>
	public class DateTimeValueConverter : DateTimeConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string && (value as string).Length == 0)
				return null;

			return base.ConvertFrom(context, culture, value);
		}
	}
}
