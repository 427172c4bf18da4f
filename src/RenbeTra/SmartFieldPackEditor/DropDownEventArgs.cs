using System;

namespace RenbeTra.SmartFieldPackEditor
{
  public class DropDownEventArgs : EventArgs
  {
    private DropDownContainer dropDownContainer;

    /// <summary>
    /// Carries the popup, so handlers can reach its content.
    /// </summary>
    public DropDownEventArgs(DropDownContainer dropDownContainer) => this.dropDownContainer = dropDownContainer;

    public DropDownContainer DropDownContainer => this.dropDownContainer;
  }
}
