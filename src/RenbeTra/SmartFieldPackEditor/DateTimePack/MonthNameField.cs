using System;
using System.Drawing;
using System.Globalization;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	/// <summary>
	/// Month shown by name: "MMM" abbreviated, "MMMM" full, in the pack's culture. Its value is the
	/// month number, as in MonthField; typing the start of a name picks that month.
	/// </summary>
	public class MonthNameField : MonthField, IEnumeratedField
	{
		public static new readonly string FieldName = "MonthName";

		public MonthNameField(string customFormat) :
			base(customFormat)
		{
			Name = FieldName;
		}

		private string[] MonthNames
		{
			get
			{
				DateTimeFormatInfo format = (OwnerFieldPack as DateTimeFieldPack).CultureInfo.DateTimeFormat;
				return CustomFormat == "MMM" ? format.AbbreviatedMonthNames : format.MonthNames;
			}
		}

		public override Size GetSize(Graphics graphics)
		{
			if (!OwnerFieldPack.FixedWidth)
				return base.GetSize(graphics);

			// In fixed-width mode the widest month name is measured once and cached in MaxSize.
			if (MaxSize == Size.Empty)
			{
				foreach (string monthName in MonthNames)
				{
					Size size = GetSize(graphics, monthName);
					if (MaxSize.Width < size.Width)
						MaxSize = size;
				}
			}
			return MaxSize;
		}

		public override string GetText(object value)
		{
			return MonthNames[(int)value - 1];
		}

		public string[] GetValues()
		{
			return MonthNames;
		}

		public void SetEnumeratedValue(string value)
		{
			OwnerFieldPack.ComputeAndSetValueFromField(this, Array.IndexOf(MonthNames, value) + 1);
		}
	}
}
