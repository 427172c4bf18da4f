/*
 * UI tests of the date-time picker and its grid editing control. Most tests build an en-US picker
 * with a custom format through ShowPicker, drive it with the Ui helper's typing and key presses,
 * then check Value, Text or the field types. Each test runs inside a TestLicence scope and ends
 * with Ui.CheckNoErrors. A test that shows a picker disposes its form when done.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using RenbeTra.SmartFieldPackEditor.DateTimePack;
using Xunit;
using DateTimePicker = RenbeTra.SmartFieldPackEditor.DateTimePack.DateTimePicker;

namespace RenbeTra.SmartFieldPackEditor.Tests
{
  public class DateTimeTests
  {
    /// <summary>A shown en-US picker with a custom format, holding the given value.</summary>
    private static DateTimePicker ShowPicker(string format, DateTime value)
    {
      DateTimePicker picker = new DateTimePicker();
      picker.CultureInfo = new CultureInfo("en-US");
      picker.Format = DateTimePickerFormat.Custom;
      picker.CustomFormat = format;
      picker.Value = value;
      Ui.Show(picker);
      // Selecting the first field makes typed text go into it; Right and Left then move between
      // fields.
      picker.SelectFirstEditableField();
      return picker;
    }

    private static Type[] FieldTypes(DateTimePicker picker)
    {
      // StaticField entries are left out, so only the editable fields are compared.
      return picker.GetFieldPack(DateTimeFieldPack.FieldPackName).Cast<Field>()
        .Where(f => !(f is StaticField)).Select(f => f.GetType()).ToArray();
    }

    [Fact]
    public void Typing_day_month_and_two_digit_year_between_fields_sets_value()
    {
      using (new TestLicence())
      {
        DateTimePicker picker = ShowPicker("dd/MM/yyyy", new DateTime(2024, 1, 10));
        int changes = 0;
        picker.ValueChanged += (s, e) => changes++;

        // Typing 25 in the day field, then 03 in the month field, then 25 in the year field
        // changes 2024-01-10 to 2024-01-25, then to 2024-03-25, then to 2025-03-25.
        Ui.Type(picker, "25");
        Ui.Press(picker, Keys.Right);
        Ui.Type(picker, "03");
        Ui.Press(picker, Keys.Right);
        Ui.Type(picker, "25");
        // Pressing Left leaves the year field, so its two typed digits are committed.
        Ui.Press(picker, Keys.Left);

        Assert.Equal(new DateTime(2025, 3, 25), picker.Value);
        // Three changes are expected, one for each field edited.
        Assert.Equal(3, changes);
        picker.FindForm().Dispose();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void ValueChanging_with_cancel_keeps_the_old_value()
    {
      using (new TestLicence())
      {
        DateTimePicker picker = ShowPicker("dd/MM/yyyy", new DateTime(2024, 1, 10));
        object proposed = null;
        // Every change is cancelled, and the proposed value is recorded.
        picker.ValueChanging += (s, e) => { proposed = e.NewValue; e.Cancel = true; };

        Ui.Type(picker, "25");

        // The handler saw day 25, yet the value is still the 10th.
        Assert.Equal(new DateTime(2024, 1, 25), proposed);
        Assert.Equal(new DateTime(2024, 1, 10), picker.Value);
        picker.FindForm().Dispose();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void MinDate_and_MaxDate_clamp_the_value_and_ignore_one_outside()
    {
      using (new TestLicence())
      {
        DateTimePicker picker = ShowPicker("dd/MM/yyyy", new DateTime(2024, 1, 5));
        picker.MinDate = new DateTime(2024, 1, 10);
        picker.MaxDate = new DateTime(2024, 1, 20);
        // Raising MinDate to the 10th lifts the value from the 5th to the 10th.
        Assert.Equal(new DateTime(2024, 1, 10), picker.Value);

        picker.Value = new DateTime(1500, 1, 1);
        // A value below MinDate is ignored, not clamped.
        Assert.Equal(new DateTime(2024, 1, 10), picker.Value);

        Ui.Type(picker, "25");
        // A typed day of 25 is past MaxDate, the 20th, so the value becomes the 20th.
        Assert.Equal(new DateTime(2024, 1, 20), picker.Value);
        picker.FindForm().Dispose();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void Day_past_the_end_of_the_new_month_is_clamped()
    {
      using (new TestLicence())
      {
        DateTimePicker picker = ShowPicker("dd/MM/yyyy", new DateTime(2024, 1, 31));
        // Starting on 31 January and moving to the month field.
        Ui.Press(picker, Keys.Right);

        Ui.Type(picker, "02");

        // 2024 is a leap year, so day 31 is clamped to 29 February.
        Assert.Equal(new DateTime(2024, 2, 29), picker.Value);
        picker.FindForm().Dispose();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void Custom_format_HH_mm_ss_gives_hour_minute_and_second_fields()
    {
      using (new TestLicence())
      {
        DateTimePicker picker = ShowPicker("HH:mm:ss", new DateTime(2024, 1, 10, 8, 5, 9));

        Assert.Equal(new[] { typeof(HourField), typeof(MinuteField), typeof(SecondField) }, FieldTypes(picker));
        Assert.Equal("08:05:09", picker.Text);

        Ui.Press(picker, Keys.Right);
        // Right selects the minute field, and Up adds one minute: 08:05:09 becomes 08:06:09.
        Ui.Press(picker, Keys.Up);
        Assert.Equal(new DateTime(2024, 1, 10, 8, 6, 9), picker.Value);
        picker.FindForm().Dispose();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void Changing_the_culture_shows_the_new_names_and_keeps_the_value()
    {
      using (new TestLicence())
      using (DateTimePicker picker = new DateTimePicker { Value = new DateTime(2026, 12, 14, 10, 30, 0) })
      using (Ui.Show(picker))
      {
        picker.CultureInfo = new CultureInfo("ja-JP");

        Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), picker.Value);
        // In ja-JP the month is shown with 月, so 12月 shows the new culture's text.
        Assert.Contains("12月", picker.Text);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void Literal_text_after_the_last_token_is_shown()
    {
      using (new TestLicence())
      {
        DateTimePicker picker = ShowPicker("HH:mm 'h'.", new DateTime(2024, 1, 10, 8, 5, 9));

        Assert.Equal("08:05 h.", picker.Text);
        picker.FindForm().Dispose();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void Round_trip_format_o_gives_every_date_and_time_field()
    {
      using (new TestLicence())
      {
        // 1234567 ticks are 0.1234567 seconds, the seven fraction digits of "o".
        DateTime value = new DateTime(2024, 1, 10, 8, 5, 9).AddTicks(1234567);
        DateTimePicker picker = ShowPicker("o", value);

        Assert.Equal(new[] { typeof(YearField), typeof(MonthField), typeof(DayOfMonthField), typeof(HourField), typeof(MinuteField),
          typeof(SecondField), typeof(SecondFractionField), typeof(DateKindField) }, FieldTypes(picker));
        // Substring(4) drops the four-digit year, so only the rest of the round-trip text is
        // compared.
        Assert.EndsWith(value.ToString("o").Substring(4), picker.Text);
        picker.FindForm().Dispose();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void Single_character_12_hour_format_shows_afternoon_hours_from_1_to_12()
    {
      // With a 12-hour clock, hour 15 shows as 3 and hour 0 as 12.
      Assert.Equal("3", new HourField("%h").GetText(15));
      Assert.Equal("12", new HourField("%h").GetText(0));
    }

    [Fact]
    public void Time_zone_tokens_z_zz_and_zzz_each_give_a_field_showing_the_offset()
    {
      using (new TestLicence())
      {
        DateTime value = new DateTime(2024, 1, 10, 8, 5, 9);
        DateTimePicker picker = ShowPicker("z|zz|zzz", value);

        Assert.Equal(new[] { typeof(TimeZoneField), typeof(TimeZoneField), typeof(TimeZoneField) }, FieldTypes(picker));
        // The text must match DateTime's own formatting of the same three offset tokens.
        Assert.Equal(value.ToString("z|zz|zzz"), picker.Text);
        picker.FindForm().Dispose();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void Fraction_tokens_show_one_digit_per_letter()
    {
      using (new TestLicence())
      {
        DateTimePicker picker = ShowPicker("f|fff", new DateTime(2024, 1, 10, 8, 5, 9).AddTicks(1234567));

        // The 0.1234567 seconds show as 1 with one letter and as 123 with three.
        Assert.Equal("1|123", picker.Text);

        Ui.Press(picker, Keys.Right);
        Ui.Type(picker, "4");
        Ui.Press(picker, Keys.Left);
        // A 4 typed in the fff field and committed with Left makes the fraction 400 milliseconds.
        Assert.Equal(new DateTime(2024, 1, 10, 8, 5, 9, 400), picker.Value);
        picker.FindForm().Dispose();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void Up_on_a_zero_significant_fraction_steps_it_to_one_tenth()
    {
      using (new TestLicence())
      {
        DateTimePicker picker = ShowPicker("ss.FFF", new DateTime(2024, 1, 10, 8, 5, 9));
        // With FFF, a zero fraction shows as *.
        Assert.Equal("09.*", picker.Text);

        Ui.Press(picker, Keys.Right);
        Ui.Press(picker, Keys.Up);
        // Up on the zero fraction gives 100 milliseconds, and FFF drops trailing zeros, so the
        // text is 09.1.
        Assert.Equal(new DateTime(2024, 1, 10, 8, 5, 9, 100), picker.Value);
        Assert.Equal("09.1", picker.Text);
        picker.FindForm().Dispose();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void Grid_DateTime_cell_commits_the_edited_value()
    {
      using (new TestLicence())
      using (DataGridView grid = new DataGridView { AllowUserToAddRows = false })
      {
        grid.Columns.Add(new DateTimePickerColumn());
        grid.Rows.Add(new DateTime(2024, 1, 10));
        using (Ui.Show(grid))
        {
          DataGridViewCell cell = grid.Rows[0].Cells[0];
          DataGridViewDateTimePicker picker = Ui.InstallEditingControl(grid, new DataGridViewDateTimePicker());

          picker.Value = new DateTime(2024, 3, 25);
          // The formatted value passed is empty, yet the picker's value is expected back, so the
          // parse is expected to use the editing control's value.
          Assert.Equal(new DateTime(2024, 3, 25), cell.ParseFormattedValue("", cell.InheritedStyle, null, null));
          picker.Value = null;
          // A null picker value is expected to parse to DBNull.Value.
          Assert.Equal(DBNull.Value, cell.ParseFormattedValue("", cell.InheritedStyle, null, null));
          Ui.CheckNoErrors();
        }
      }
    }

    [Theory]
    [InlineData("de-DE", "d")]
    [InlineData("en-US", "yyyyMMdd")]
    public void Grid_text_written_back_to_the_editing_control_is_read_with_the_cell_culture_and_format(string culture, string format)
    {
      using (new TestLicence())
      using (DataGridView grid = new DataGridView { AllowUserToAddRows = false })
      {
        grid.Columns.Add(new DateTimePickerColumn { DefaultCellStyle = { Format = format, FormatProvider = new CultureInfo(culture) } });
        grid.Rows.Add(new DateTime(2024, 4, 3));
        using (Ui.Show(grid))
        {
          DataGridViewCell cell = grid.Rows[0].Cells[0];
          DataGridViewDateTimePicker picker = Ui.InstallEditingControl(grid, new DataGridViewDateTimePicker());
          // The cell's format and culture are applied to the editing control before the text is
          // written back.
          picker.ApplyCellStyleToEditingControl(cell.InheritedStyle);

          picker.EditingControlFormattedValue = cell.FormattedValue;

          // In de-DE, d gives 03.04.2024, day first; reading it with another order would give 4
          // March instead of 3 April.
          Assert.Equal(new DateTime(2024, 4, 3), picker.Value);
          Ui.CheckNoErrors();
        }
      }
    }

    [Fact]
    public void Empty_formatted_value_of_the_grid_editing_control_gives_null()
    {
      using (new TestLicence())
      {
        DataGridViewDateTimePicker picker = new DataGridViewDateTimePicker();
        picker.Value = new DateTime(2024, 1, 10);

        picker.EditingControlFormattedValue = "";

        // Empty text clears the value to null, and the formatted value then reads as empty.
        Assert.Null(picker.Value);
        Assert.Equal("", picker.EditingControlFormattedValue);
      }
    }
  }
}
