/*
 * Event data holding one FieldPack, set once in the constructor and exposed read-only.
 */
using Support;
using System;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor
{
  public class FieldPackRemovingEventArgs : EventArgs
  {
    private FieldPack fieldPack;

    public FieldPackRemovingEventArgs(FieldPack fieldPack) => this.fieldPack = fieldPack;

    public FieldPack FieldPack => this.fieldPack;
  }
}
