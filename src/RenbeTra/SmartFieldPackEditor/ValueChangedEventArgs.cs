using System;

namespace RenbeTra.SmartFieldPackEditor
{
  public class ValueChangedEventArgs : EventArgs
  {
    private object value;

    /// <summary>
    /// Carries the new value of the field that raised ValueChanged.
    /// </summary>
    public ValueChangedEventArgs(object value) => this.value = value;

    public object Value => this.value;
  }
}
