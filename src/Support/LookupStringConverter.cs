/*
 * Property-grid string converter that shows each stored StringTable entry under a second display
 * entry and offers fifteen stored entries as a drop-down list. ConvertFrom maps a display text
 * back to its stored text and ConvertTo does the reverse; text without a match passes through the
 * base StringConverter. ConvertTo also accepts the stored entries 2555, 2520 and 2659, which share
 * a display text with 2558, 2641 and 2662, so after a round trip such a value comes back as the
 * latter.
 */
using System;
using System.ComponentModel;

namespace Support
{
	/// <summary>
	/// Used to initialize the value of the field in the propriety grid
	/// </summary>
	internal class LookupStringConverter : StringConverter
	{
		public LookupStringConverter()
		{
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if(value is string)
			{
				string txt = value as string;

				// Tests run in order and the first equal display text wins; string equality here
				// is ordinal and case-sensitive.
				if(txt.Equals(StringTable.GetString(5280))) return StringTable.GetString(2534);
				if(txt.Equals(StringTable.GetString(5325))) return StringTable.GetString(2537);
				if(txt.Equals(StringTable.GetString(5368))) return StringTable.GetString(2540);
				if(txt.Equals(StringTable.GetString(5447))) return StringTable.GetString(2546);
				if(txt.Equals(StringTable.GetString(5524))) return StringTable.GetString(2549);
				if(txt.Equals(StringTable.GetString(5609))) return StringTable.GetString(2552);
				if(txt.Equals(StringTable.GetString(5692))) return StringTable.GetString(2558);
				if(txt.Equals(StringTable.GetString(5745))) return StringTable.GetString(2561);
				if(txt.Equals(StringTable.GetString(5810))) return StringTable.GetString(2641);
				if(txt.Equals(StringTable.GetString(5859))) return StringTable.GetString(2644);
				if(txt.Equals(StringTable.GetString(5938))) return StringTable.GetString(2647);
				if(txt.Equals(StringTable.GetString(5983))) return StringTable.GetString(2650);
				if(txt.Equals(StringTable.GetString(6026))) return StringTable.GetString(2653);
				if(txt.Equals(StringTable.GetString(6107))) return StringTable.GetString(2656);
				if(txt.Equals(StringTable.GetString(6188))) return StringTable.GetString(2662);
			}
			return base.ConvertFrom (context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Only a string value can match, since each test compares it with a string.
			if(destinationType == typeof(string) && value != null)
			{
				if(value.Equals(StringTable.GetString(2534))) return StringTable.GetString(5280);
				if(value.Equals(StringTable.GetString(2537))) return StringTable.GetString(5325);
				if(value.Equals(StringTable.GetString(2540))) return StringTable.GetString(5368);
				if(value.Equals(StringTable.GetString(2546))) return StringTable.GetString(5447);
				if(value.Equals(StringTable.GetString(2549))) return StringTable.GetString(5524);
				if(value.Equals(StringTable.GetString(2552))) return StringTable.GetString(5609);
				// Two stored entries map to one display text here, as do 2520 with 2641 and 2659
				// with 2662 below.
				if(value.Equals(StringTable.GetString(2555)) || value.Equals(StringTable.GetString(2558))) return StringTable.GetString(5692);
				if(value.Equals(StringTable.GetString(2561))) return StringTable.GetString(5745);
				if(value.Equals(StringTable.GetString(2520)) || value.Equals(StringTable.GetString(2641))) return StringTable.GetString(5810);
				if(value.Equals(StringTable.GetString(2644))) return StringTable.GetString(5859);
				if(value.Equals(StringTable.GetString(2647))) return StringTable.GetString(5938);
				if(value.Equals(StringTable.GetString(2650))) return StringTable.GetString(5983);
				if(value.Equals(StringTable.GetString(2653))) return StringTable.GetString(6026);
				if(value.Equals(StringTable.GetString(2656))) return StringTable.GetString(6107);
				if(value.Equals(StringTable.GetString(2659)) || value.Equals(StringTable.GetString(2662))) return StringTable.GetString(6188);
			}
			// A non-string destination, a null value or a value with no match uses the base conversion.
			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Returning true makes the grid offer the GetStandardValues list.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// The list holds the stored entries in ConvertFrom's order and leaves out 2555, 2520
			// and 2659, so those are never offered in the drop-down.
			return new TypeConverter.StandardValuesCollection(new string[]
				{StringTable.GetString(2534),
				StringTable.GetString(2537),
				StringTable.GetString(2540),
				StringTable.GetString(2546),
				StringTable.GetString(2549),
				StringTable.GetString(2552),
				StringTable.GetString(2558),
				StringTable.GetString(2561),
				StringTable.GetString(2641),
				StringTable.GetString(2644),
				StringTable.GetString(2647),
				StringTable.GetString(2650),
				StringTable.GetString(2653),
				StringTable.GetString(2656),
				StringTable.GetString(2662)
				});
		}
	}
}
