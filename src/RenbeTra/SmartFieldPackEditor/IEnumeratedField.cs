namespace RenbeTra.SmartFieldPackEditor
{
  /// <summary>
  /// A field whose value is picked from a list of strings; typing a prefix selects one of them.
  /// </summary>
  public interface IEnumeratedField
  {
    string[] GetValues();

    void SetEnumeratedValue(string value);
  }
}
