/*
 * Event data holding one Field, set in the constructor and exposed read-only.
 */
using Support;
using System;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor
{
  public class FieldAddedEventArgs : EventArgs
  {
    private Field field;

    public FieldAddedEventArgs(Field field) => this.field = field;

    public Field Field => this.field;
  }
}
