/*
 * Seconds part of a duration editor, limited to 0–59 in two characters. The first character of the
 * format string chooses between plain text ('S') and zero-padded text, and that choice also drives
 * fixed-width sizing. When the owning pack enables changes at field bounds, stepping past 59 or
 * below 0 adjusts the whole TimeSpan by one second instead of wrapping the field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
    public class TimeSpanSecondField : TimeSpanField
    {
        public static readonly string FieldName = "Second";

        public TimeSpanSecondField(string customFormat)
            :
            base(TimeSpanSecondField.FieldName, customFormat, 2, 0, 59)
        {
        }

        public override Field.TextAlignments TextAlignment
        {
            get
            {
                return TextAlignments.Right;
            }
        }

        public override Size GetSize(Graphics graphics)
        {
            // Plain format or a variable-width pack falls back to measuring the actual text.
            if (!OwnerFieldPack.FixedWidth || CustomFormat[0] == 'S')
                return base.GetSize(graphics);

            if (MaxSize == Size.Empty)
            {
                // The measured width of MaxChars zeros is cached in MaxSize; other formats leave
                // it empty.
                if (CustomFormat[0] == 's')	// We have single lenght
                    MaxSize = GetSize(graphics, new string('0', MaxChars));
            }

            return MaxSize;
        }

        public override string GetText(object value)
        {
            if (CustomFormat[0] == 'S')
                return value.ToString();

            // Variable length with prefix '0'

            string format = new string('0', MaxChars);
            format = "{0:" + format + "}";
            return string.Format(format, (int)value);
        }

        public override string Text
        {
            get
            {
                if (EditionInProgress)
                    return base.Text;
                else
                    return GetText(Value);
            }
        }

        public override void Increment()
        {
            if (((TimeSpanFieldPack)OwnerFieldPack).ChangeValueAtFieldBounds
                &&
                ((TimeSpanFieldPack)OwnerFieldPack).SecondIsMostSignificantField == false)
            {
                // At 59, adding one second to the pack's TimeSpan carries into the next minute
                // instead of wrapping the field to 0.
                if ((int)Value == MaxValue)
                {
                    OwnerFieldPack.Value = ((TimeSpan)OwnerFieldPack.Value).Add(new TimeSpan(0, 0, 1));
                    return;
                }
            }

            base.Increment();
        }

        public override void Decrement()
        {
            if (((TimeSpanFieldPack)OwnerFieldPack).ChangeValueAtFieldBounds)
            {
                if ((int)Value == MinValue)
                {
                    // Takes a second from the whole duration only when it exceeds one second;
                    // otherwise the plain field wrap to 59 applies.
                    if ((TimeSpan)(base.OwnerFieldPack.Value) > new TimeSpan(0, 0, 1))
                    {
                        OwnerFieldPack.Value = ((TimeSpan)OwnerFieldPack.Value).Add(new TimeSpan(0, 0, -1));
                        return;
                    }
                }
            }

            base.Decrement();
        }
    }
}
