using System;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using RenbeTra.SmartFieldPackEditor;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	/// <summary>
	/// This field show the day name of a date
	/// </summary>
	public class DayNameField : SpecialDateTimeField
	{
		/// <summary>
		/// Name passed to the base constructor for this field.
		/// </summary>
		public static readonly string FieldName = "DayName";

		/// <summary>
		/// Creates a DayName field.  It show figures that represent the day name.
		/// </summary>
		/// <param name="customFormat">
		/// Specify the kind of day name that will be show.
		/// It could be:
		/// - "dddd" that represents the full day name (ex.: Saturday)
		/// - "ddd" that represents the abbreviate day name (ex.: Sat)
		/// </param>
		public DayNameField(string customFormat) : base(DayNameField.FieldName, customFormat)
		{		
			ReadOnly = true;
			Typeable = false;
		}

		public override Size GetSize(Graphics graphics)
		{
			if(this.OwnerFieldPack.FixedWidth == false)
			{
				return base.GetSize (graphics);
			}
			else
			{
				// In fixed-width mode the widest day name of the culture is measured once and
				// cached in MaxSize, so the width does not change from day to day.
				if(MaxSize == Size.Empty)
				{
					CultureInfo culture = (OwnerFieldPack as DateTimeFieldPack).CultureInfo;
					string[] dayNames;
					// Any format other than "ddd" is measured with full day names.
					if(CustomFormat.Equals("ddd") == true)
					{
						dayNames = culture.DateTimeFormat.AbbreviatedDayNames;
					}
					else
					{
						dayNames = culture.DateTimeFormat.DayNames;
					}

					foreach(string dayName in dayNames)
					{
						Size thisSize = GetSize(graphics, dayName);
						if(MaxSize.Width < thisSize.Width)
						{
							MaxSize = thisSize;
						}
					}
				}
				return MaxSize;
			}
		}

		public override string Text
		{
			get 
			{
				//We must know which day corresponds to Value, to be next to OwnerFieldPack.Value
				DateTime dt = (DateTime) OwnerFieldPack.Value;
				// Value holds only the day of month; year and month come from the pack's date, so
				// an invalid day for that month throws.
				dt = new DateTime(dt.Year, dt.Month, (int) Value);
				// Formatting uses the pack's culture, so day names follow that culture rather than
				// the thread's.
				return string.Format((OwnerFieldPack as DateTimeFieldPack).CultureInfo, "{0:" + CustomFormat + "}", dt);
			}
		}
	}
}
