using System;
using System.ComponentModel;
using System.Globalization;

namespace RenbeTra.SmartFieldPackEditor.IpAddress
{
	/// <summary>
	/// UInt32 converter that maps an empty string to null and null to an empty string, so an empty
	/// address survives a round trip.
	/// </summary>
	public class IpAddressValueConverter : UInt32Converter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string && (value as string).Length == 0)
				return null;
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (value == null)
				return "";
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
