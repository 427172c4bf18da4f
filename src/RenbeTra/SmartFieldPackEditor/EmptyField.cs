/*
 * A field that cannot be edited and has an empty name.
 */
using Support;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor
{
  public class EmptyField : Field
  {
    public static readonly string EmptyFieldName = "";

    public EmptyField()
    {
      this.Name = EmptyField.EmptyFieldName;
      this.ReadOnly = true;
    }
  }
}
