/*
 * Hour field holding 0 to 23. It shows 12-hour values when the format is h, hh or %h, and pads to
 * two digits unless the format starts with '%'. In fixed-width packs, '%' formats get a constant
 * width measured from "99" and right alignment.
 */
using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	public class HourField : DateTimeField
	{
		// For look up control purpose mainly
		public static readonly string FieldName = "Hour";

		#region Creation / Destruction

		public HourField(string customFormat)
			: base(FieldName, customFormat, 2, 0, 23)
		{
		}

		#endregion

		#region Interface - overrided virtual functions

		public override Size GetSize(Graphics graphics)
		{
			if (!OwnerFieldPack.FixedWidth || CustomFormat[0] != '%')
				return base.GetSize(graphics);

			if (MaxSize == Size.Empty)
			{
				if (CustomFormat[0] == '%')
					MaxSize = GetSize(graphics, "99");
			}

			return MaxSize;
		}

		#endregion

		#region Interface - overrided virtual properties

		public override RenbeTra.SmartFieldPackEditor.Field.TextAlignments TextAlignment
		{
			get
			{
				if (OwnerFieldPack.FixedWidth)
				{
					if (CustomFormat[0] == '%')
						return TextAlignments.Right;
				}

				return base.TextAlignment;
			}
		}

		#endregion

		#region Interface - overrided virtual methods

		public override string GetText(object value)
		{
			int realValue = (int)value;

			// In 12-hour formats, 0 becomes 12, 13 becomes 1 and 12 stays 12. So 13 under "hh"
			// renders as "01", and under "%h" as "1".
			if (CustomFormat == "hh" || CustomFormat == "h" || CustomFormat == "%h")
			{
				if (realValue == 0)
					realValue = 12;
				else if (realValue > 12)
					realValue -= 12;
			}

			if (CustomFormat[0] == '%' || realValue >= 10)
				return realValue.ToString();

			return string.Format("0{0}", realValue);
		}

		#endregion

		#region Interface - overrided virtual properties

		public override string Text
		{
			get
			{
				if (EditionInProgress)
					return base.Text;

				return GetText(Value);
			}
		}

		#endregion
	}
}
