/*
 * Numeric field MaxChars digits wide that accepts 0 to 10^MaxChars - 1 (for MaxChars 3, 0 to 999).
 * It shows the value zero-padded and left-aligned, and on commit scales a partly typed entry up to
 * full width.
 */
using System;

namespace RenbeTra.SmartFieldPackEditor.LatitudeLongitude
{
    public class LatLongPrecisionField : NumericField
    {
        public static readonly string FieldName = "RenbeTra.SmartFieldPackEditor.LatitudeLongitude.LatitudeLongitude";

        public LatLongPrecisionField(int MaxChars)
            : base(FieldName, MaxChars, 0, (int)(Math.Pow(10, MaxChars) - 1))
        {
        }

        public override string Text
        {
            get
            {
                if (EditionInProgress)
                {
                    return base.Text;
                }
                else
                {
                    // With MaxChars 3 the format becomes {0:000}, so a value of 7 shows as 007.
                    string fmt = new string('0', MaxChars);
                    fmt = "{0:" + fmt + "}";
                    return String.Format(fmt, this.Value);
                }
            }
        }

        public override Field.TextAlignments TextAlignment
        {
            get
            {
                return Field.TextAlignments.Left;
            }
        }

        protected override void CommitChanges()
        {
            // Pads the typed digits on the right: with MaxChars 3, an edited value of 5 and
            // CurrentTypePos 1 give 5 * 10^2 = 500.
            OwnerFieldPack.ComputeAndSetValueFromField(this, ValueCurrentlyInEdition * (int)Math.Pow(10, MaxChars - CurrentTypePos));
            EditionInProgress = false;
        }
    }
}
