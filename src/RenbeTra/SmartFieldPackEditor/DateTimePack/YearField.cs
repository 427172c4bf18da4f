/*
 * Edits the year of a date-time pack, with bounds kept equal to the years of the owner's MinValue
 * and MaxValue. Bounds are recomputed when an owner is assigned and again on each value, minimum
 * or maximum change of that owner. On commit, a short typed year is widened with the culture
 * calendar's two-digit-year rule and then handed to the owner.
 */
using Support;
using RenbeTra.SmartFieldPackEditor;
using System;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
  public class YearField : DateTimeField
  {
    public static readonly string FieldName = StringTable.GetString(5127);

    public YearField(string customFormat)
      : base(YearField.FieldName, customFormat, 4)
    {
    }

    private void UpdateBounds()
    {
      // For example, an owner MinValue of 1753-01-01 gives a MinValue of 1753.
      this.MinValue = ((DateTime) ((DateTimeFieldPack) this.OwnerFieldPack).MinValue).Year;
      this.MaxValue = ((DateTime) ((DateTimeFieldPack) this.OwnerFieldPack).MaxValue).Year;
    }

    public override FieldPack OwnerFieldPack
    {
      get => base.OwnerFieldPack;
      set
      {
        if (this.OwnerFieldPack != null)
        {
          this.OwnerFieldPack.ValueChanged -= new EventHandler(this.OnOwnerValueChanged);
          this.OwnerFieldPack.MinValueChanged -= new EventHandler(this.OnOwnerMinValueChanged);
          this.OwnerFieldPack.MaxValueChanged -= new EventHandler(this.OnOwnerMaxValueChanged);
        }
        base.OwnerFieldPack = value;
        // Bounds are recomputed before the handlers are attached, because the new owner may have a
        // different range.
        this.UpdateBounds();
        // The handlers move from the previous owner to the new one.
        this.OwnerFieldPack.ValueChanged += new EventHandler(this.OnOwnerValueChanged);
        this.OwnerFieldPack.MinValueChanged += new EventHandler(this.OnOwnerMinValueChanged);
        this.OwnerFieldPack.MaxValueChanged += new EventHandler(this.OnOwnerMaxValueChanged);
      }
    }

    private void OnOwnerMaxValueChanged(
      object sender,
      EventArgs e)
    {
      this.UpdateBounds();
    }

    private void OnOwnerMinValueChanged(
      object sender,
      EventArgs e)
    {
      this.UpdateBounds();
    }

    private void OnOwnerValueChanged(
      object sender,
      EventArgs e)
    {
      this.UpdateBounds();
    }

    protected override void CommitChanges()
    {
      System.Globalization.Calendar calendar = this.OwnerFieldPack.CultureInfo.Calendar;
      int currentlyInEdition = this.ValueCurrentlyInEdition;
      // A typed year is widened only when it is below both 100 and MinValue. With TwoDigitYearMax
      // 2049, the century is 20 and the pivot is 49. Typed 30 is not above 49, so it becomes 2030.
      // Typed 75 is above 49, so the century drops to 19 and it becomes 1975.
      if (currentlyInEdition < Math.Min(100, this.MinValue))
        currentlyInEdition = (calendar.TwoDigitYearMax / 100 - (currentlyInEdition > calendar.TwoDigitYearMax % 100 ? 1 : 0)) * 100 + currentlyInEdition;
      this.OwnerFieldPack.ComputeAndSetValueFromField(this, currentlyInEdition);
      // Editing ends only after the owner has taken the computed value.
      this.EditionInProgress = false;
    }

    public override string GetText(object value)
    {
      // The first three known formats show the year modulo 10, 100 or 1000, and the fourth shows
      // it in full. Any other format gives empty text.
      if (this.CustomFormat == StringTable.GetString(5064))
        return string.Format(StringTable.GetString(5069), (int) value % 10);
      if (this.CustomFormat == StringTable.GetString(3301))
        return string.Format(StringTable.GetString(5082), (int) value % 100);
      if (this.CustomFormat == StringTable.GetString(3306))
        return string.Format(StringTable.GetString(5095), (int) value % 1000);
      return this.CustomFormat == StringTable.GetString(3313) ? string.Format(StringTable.GetString(5110), value) : "";
    }

    public override string Text
    {
      // While editing, the typed text is shown; otherwise the formatted year is shown.
      get => this.EditionInProgress ? base.Text : this.GetText(this.Value);
    }
  }
}
