using System;
using System.ComponentModel;
using System.Globalization;

namespace RenbeTra.SmartFieldPackEditor.LatitudeLongitude
{
	/// <summary>
	/// Decimal converter that maps an empty string to null and null to an empty string, so an empty
	/// value survives a round trip.
	/// </summary>
	public class LatLongConverter : DecimalConverter
	{
		#region ConvertFrom
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			#region Null management
			if (value is string)
				if ((value as string).Length == 0)
					return null;
			#endregion

			return base.ConvertFrom (context, culture, value);
		}
		#endregion

		#region ConvertTo
		public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			#region Null management
			if (value == null)
				// I cannot put a code that will represent a null value 
				// because it will be parsed after that and I won't know
				// it's null  so I put a String.Empty
				return "";
			#endregion
			#region .NET Managed types
			return base.ConvertTo (context, culture, value, destinationType);
			#endregion

		}
		#endregion

	}
}
