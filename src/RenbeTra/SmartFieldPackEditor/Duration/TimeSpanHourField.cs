using System;
using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
    public class TimeSpanHourField : TimeSpanField
    {
        public static readonly string FieldName = "Hour";

        /// <summary>
        /// Two characters, range 0 to 23.
        /// </summary>
        public TimeSpanHourField(string customFormat)
            :
            base(TimeSpanHourField.FieldName, customFormat, 2, 0, 23)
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
            // A format starting with 'H' uses the base sizing; 'h' caches the size of MaxChars zeros.
            if (!OwnerFieldPack.FixedWidth || CustomFormat[0] == 'H')
                return base.GetSize(graphics);

            if (MaxSize == Size.Empty && CustomFormat[0] == 'h')
                MaxSize = GetSize(graphics, new string('0', MaxChars));

            return MaxSize;
        }

        public override string GetText(object value)
        {
            // 'H' shows the value unpadded; anything else pads to MaxChars, e.g. 5 becomes "05".
            if (CustomFormat[0] == 'H')
                return value.ToString();

            string format = "{0:" + new string('0', MaxChars) + "}";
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
            // At 23 the whole duration gains one hour so the rollover carries into the days, unless
            // hours is the most significant field, where it wraps to 0.
            if (((TimeSpanFieldPack)OwnerFieldPack).ChangeValueAtFieldBounds
                &&
                ((TimeSpanFieldPack)OwnerFieldPack).HourIsMostSignificantField == false
                &&
                (int)Value == MaxValue)
            {
                OwnerFieldPack.Value = ((TimeSpan)OwnerFieldPack.Value).Add(new TimeSpan(1, 0, 0));
                return;
            }

            base.Increment();
        }

        public override void Decrement()
        {
            // At 0 one hour is borrowed from the days only while the duration exceeds one hour.
            if (((TimeSpanFieldPack)OwnerFieldPack).ChangeValueAtFieldBounds
                &&
                (int)Value == MinValue
                &&
                (TimeSpan)OwnerFieldPack.Value > new TimeSpan(1, 0, 0))
            {
                OwnerFieldPack.Value = ((TimeSpan)OwnerFieldPack.Value).Add(new TimeSpan(-1, 0, 0));
                return;
            }

            base.Decrement();
        }
    }
}
