namespace RenbeTra.SmartFieldPackEditor
{
  /// <summary>
  /// A control shown in the drop-down container to edit the value of a pack.
  /// </summary>
  public interface IDropDownContent
  {
    FieldPackEditor Editor { set; }

    object Value { get; set; }

    DropDownContainer DropDownContainer { set; }

    int GetSelectedIndex();
  }
}
