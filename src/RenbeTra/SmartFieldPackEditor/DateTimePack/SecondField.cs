/*
 * Seconds part of a date editor, a numeric field from 0 to 59. A fixed-width pack with a format
 * starting with '%' makes it measure "99" once into MaxSize and align right. Outside editing,
 * values under 10 get a leading zero unless the format starts with '%'.
 */
using System;
using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack{

	/// <summary>
	/// Summary description for SecondField.
	/// </summary>
	public class SecondField : DateTimeField
	{

		public static readonly string FieldName = "SecondField";

		public SecondField(string customFormat) : 
			base (FieldName, customFormat, 2, 0 , 59) {
		}

    
		public override Size GetSize(Graphics graphics)
		{
			if (!OwnerFieldPack.FixedWidth || CustomFormat[0] != '%')
				return base.GetSize(graphics);

			if (MaxSize == System.Drawing.Size.Empty)
				if (CustomFormat[0] == '%')
					MaxSize = GetSize(graphics , "99");

			return MaxSize;
		}

		public override TextAlignments TextAlignment {
			get {
				if (OwnerFieldPack.FixedWidth)
					if (CustomFormat[0] == '%')
						return TextAlignments.Right;

				return base.TextAlignment;
			}
		}


    public override string GetText(object value)
    {
      if (CustomFormat[0] == '%' || (int)value >= 10)
        return value.ToString();
      else
        return String.Format("0" + value.ToString() , value);      
    }

    public override string Text
    {
      get 
      {
        // While the user types, base.Text shows the raw input rather than the padded Value.
        if (EditionInProgress)
          return base.Text;

        return GetText(Value);
      }
    }
	}
}
