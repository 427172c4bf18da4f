/*
 * A borderless month calendar, shown in a drop-down container, that keeps a DateTimePicker's value
 * in step with the date picked. Setting Editor captures the picker and its current value. Setting
 * DropDownContainer hooks mouse-up and shapes the container's region. A changed value reaches the
 * picker only when it differs and either automatic updating is on or the last click hit a
 * qualifying calendar area.
 */
using Support;
using RenbeTra.SmartFieldPackEditor;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
  [ToolboxItem(false)]
  public class MonthCalendarDropDown : MonthCalendar, IDropDownContent
  {
    private DropDownContainer dropDownContainer;
    private object originalValue;
    /// <summary>
    /// This is set through Editor. Only OnValueChanged checks it for null, so Editor must be
    /// assigned before the other handlers run.
    /// </summary>
    private DateTimePicker picker = null;
    /// <summary>
    /// When false, the picker is only updated by changes that come with a qualifying mouse click on
    /// the calendar.
    /// </summary>
    private bool autoUpdatePicker = true;

    public MonthCalendarDropDown(DateTime minValue, DateTime maxValue)
    {
      this.BorderStyle = BorderStyle.None;
      this.MinDate = minValue;
      this.MaxDate = maxValue;
    }

    public bool AutoUpdateDateTimePicker
    {
      set => this.autoUpdatePicker = value;
    }

    public override bool IsDroppedDown => true;

    private bool IsDifferentFromPickerValue(object value)
    {
      // True when exactly one side is null, or when both are set and Equals reports a difference.
      // Two nulls count as equal.
      if (this.picker.Value == null && value != null || this.picker.Value != null && value == null)
        return true;
      return this.picker.Value != null && value != null && !this.picker.Value.Equals(value);
    }

    protected override void OnClearButtonClicked()
    {
      if (this.IsDifferentFromPickerValue(this.Value))
        this.picker.Value = this.Value;
      base.OnClearButtonClicked();
    }

    protected override void OnTodayButtonClicked()
    {
      if (this.IsDifferentFromPickerValue(this.Value))
        this.picker.Value = null;
      base.OnTodayButtonClicked();
    }

    protected override void OnValueChanged()
    {
      if (this.autoUpdatePicker || this.MouseClickArea.Hitarea == MonthCalendar.HitArea.DayNumber)
      {
        if (this.picker != null && this.IsDifferentFromPickerValue(this.Value))
          this.picker.Value = this.Value;
      }
      base.OnValueChanged();
    }

    protected override void OnValueChanging(object sender, ValueChangingEventArgs e)
    {
      // A change that is unchanged or unqualified returns without calling the base handler.
      // Otherwise the picker sees the change before the base handler.
      if (this.IsDifferentFromPickerValue(e.NewValue) && (this.autoUpdatePicker || this.MouseClickArea.Hitarea == MonthCalendar.HitArea.ClearButton || this.MouseClickArea.Hitarea == MonthCalendar.HitArea.TodayButton || this.MouseClickArea.Hitarea == MonthCalendar.HitArea.DayNumber))
      {
        this.picker.OnValueChanging(sender, e);
        base.OnValueChanging(sender, e);
      }
    }

    private void HandleMouseUp(
      object sender,
      MouseEventArgs e)
    {
      // A Today click while the picker is empty first copies the calendar's value into it.
      if (this.MouseClickArea.Hitarea == MonthCalendar.HitArea.TodayButton && this.picker.Value == null)
        this.picker.Value = this.Value;
      if (this.MouseClickArea.Hitarea == MonthCalendar.HitArea.DayNumber || this.MouseClickArea.Hitarea == MonthCalendar.HitArea.ClearButton || this.MouseClickArea.Hitarea == MonthCalendar.HitArea.TodayButton)
      {
        // A click on a day, Clear or Today forces change handling and then asks the container to
        // close.
        this.OnValueChanged();
        this.dropDownContainer.FireMustBeClosedEvent(false);
      }
    }

    public DropDownContainer DropDownContainer
    {
      set
      {
        this.dropDownContainer = value;
        // Each assignment adds one more MouseUp handler, so assign it once per instance.
        this.MouseUp += new MouseEventHandler(this.HandleMouseUp);
        this.UpdateRegion();
      }
    }

    private void UpdateRegion()
    {
      // Does nothing before a container is set, or when DrawManager returns no region.
      if (this.dropDownContainer == null)
        return;
      Region region = DrawManager.GetRegion();
      if (region == null)
        return;
      this.dropDownContainer.Region = region;
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      // Re-applies the region on resize so the container's shape follows the calendar.
      this.UpdateRegion();
      base.OnSizeChanged(e);
    }

    public FieldPackEditor Editor
    {
      set
      {
        this.picker = value as DateTimePicker;
        // The picker's value at this point is what Escape later restores.
        this.originalValue = this.picker.Value;
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.KeyData == Keys.Escape)
      {
        // Escape restores the value from when Editor was set and then closes the drop-down. The
        // key still reaches the base handler.
        this.Value = this.originalValue;
        this.dropDownContainer.FireMustBeClosedEvent(false);
      }
      base.OnKeyDown(e);
    }

    /// <summary>
    /// A calendar has no list item to select, so this returns -1.
    /// </summary>
    public int GetSelectedIndex() => -1;
  }
}
