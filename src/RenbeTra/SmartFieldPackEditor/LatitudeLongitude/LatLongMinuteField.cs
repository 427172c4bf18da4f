/*
 * A numeric field of two characters with values 0 to 59. Outside editing, a fixed-width pack shows
 * the value through a table format; otherwise the base text is used.
 */
using Support;
using RenbeTra.SmartFieldPackEditor;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.LatitudeLongitude
{
  public class LatLongMinuteField : NumericField
  {
    public static readonly string FieldName = StringTable.GetString(5006);

    public LatLongMinuteField()
      : base(LatLongMinuteField.FieldName, 2, 0, 59)
    {
    }

    public override string Text
    {
      get
      {
        return this.EditionInProgress || !this.OwnerFieldPack.FixedWidth ? base.Text : string.Format(StringTable.GetString(3958), this.Value);
      }
    }
  }
}
