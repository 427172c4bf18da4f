/*
 * Edits the minutes of a duration: two characters, values 0 to 59, aligned right. When the pack's
 * ChangeValueAtFieldBounds is on, stepping past a limit changes the whole TimeSpan by one minute
 * instead of staying inside the field's range.
 */
using Support;
using RenbeTra.SmartFieldPackEditor;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
  public class TimeSpanMinuteField : TimeSpanField
  {
    public static readonly string FieldName = StringTable.GetString(5202);

    public TimeSpanMinuteField(string customFormat)
      : base(TimeSpanMinuteField.FieldName, customFormat, 2, 0, 59)
    {
    }

    public override Field.TextAlignments TextAlignment => Field.TextAlignments.Right;

    public override Size GetSize(Graphics graphics)
    {
      // An uppercase 'M' format, or a pack that is not fixed-width, takes the base size. A
      // lowercase 'm' caches the measured width of MaxChars zeros.
      if (!this.OwnerFieldPack.FixedWidth || this.CustomFormat[0] == 'M')
        return base.GetSize(graphics);
      if (this.MaxSize == Size.Empty && this.CustomFormat[0] == 'm')
        this.MaxSize = this.GetSize(graphics, new string('0', this.MaxChars));
      return this.MaxSize;
    }

    public override string GetText(object value)
    {
      if (this.CustomFormat[0] == 'M')
        return value.ToString();
      string format = new string('0', this.MaxChars);
      // Builds a format with MaxChars zeros placed between two table strings, then applies it to
      // the value cast to int.
      string str = StringTable.GetString(1) + format + StringTable.GetString(8);
      return string.Format(str, (int) value);
    }

    public override string Text
    {
      get => this.EditionInProgress ? base.Text : this.GetText(this.Value);
    }

    public override void Increment()
    {
      // For example, 0:59:00 steps to 1:00:00. This carry is skipped when minutes are the pack's
      // most significant field, and the base step runs instead.
      if (((TimeSpanFieldPack) this.OwnerFieldPack).ChangeValueAtFieldBounds && !((TimeSpanFieldPack) this.OwnerFieldPack).MinuteIsMostSignificantField && (int) this.Value == this.MaxValue)
        this.OwnerFieldPack.Value = ((TimeSpan) this.OwnerFieldPack.Value).Add(new TimeSpan(0, 1, 0));
      else
        base.Increment();
    }

    public override void Decrement()
    {
      // The field must be at its minimum and the total must be above one minute, so 2:00:00
      // becomes 1:59:00. At 0:00:30 the base step runs instead.
      if (((TimeSpanFieldPack) this.OwnerFieldPack).ChangeValueAtFieldBounds && (int) this.Value == this.MinValue && (TimeSpan) this.OwnerFieldPack.Value > new TimeSpan(0, 1, 0))
        this.OwnerFieldPack.Value = ((TimeSpan) this.OwnerFieldPack.Value).Add(new TimeSpan(0, -1, 0));
      else
        base.Decrement();
    }
  }
}
