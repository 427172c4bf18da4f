/*
 * Edits a frame number inside a date-time pack. Its range runs from 0 to the rounded
 * frames-per-second minus one.
 */
using Support;
using RenbeTra.SmartFieldPackEditor;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
  public class FrameField : DateTimeField
  {
    public static readonly string FieldName = StringTable.GetString(5053);
    private double framesPerSecond;

    public FrameField(string customFormat, double framesPerSecond)
      : base(FrameField.FieldName, customFormat, ((int) framesPerSecond).ToString().Length, 0, (int) Math.Round(framesPerSecond) - 1)
    {
      this.framesPerSecond = framesPerSecond;
    }

    public double FramesPerSecond => this.framesPerSecond;

    public override Field.TextAlignments TextAlignment => Field.TextAlignments.Left;

    public override Size GetSize(Graphics graphics)
    {
      // An uppercase 'V' format, or a pack that is not fixed-width, takes the base size. A
      // lowercase 'v' measures MaxChars zeros once and caches the result in MaxSize.
      if (!this.OwnerFieldPack.FixedWidth || this.CustomFormat[0] == 'V')
        return base.GetSize(graphics);
      if (this.MaxSize == Size.Empty && this.CustomFormat[0] == 'v')
        this.MaxSize = this.GetSize(graphics, new string('0', this.MaxChars));
      return this.MaxSize;
    }

    public override string GetText(object value)
    {
      if (this.CustomFormat[0] == 'V')
        return value.ToString();
      // Builds a format with MaxChars zeros placed between two table strings, then applies it to
      // the value cast to int.
      string format = new string('0', this.MaxChars);
      string str = StringTable.GetString(1) + format + StringTable.GetString(8);
      return string.Format(str, (int) value);
    }

    public override string Text
    {
      // While editing, the typed text is shown; otherwise the formatted value is shown.
      get => this.EditionInProgress ? base.Text : this.GetText(this.Value);
    }
  }
}
