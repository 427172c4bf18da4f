/*
 * Exercises the duration editor through its public members: the default and custom formats,
 * typing, limits, carrying between fields, the property-grid converter of its duration properties,
 * and the grid column with its editing control for each cell value type. Most tests show the
 * editor with Ui.Show inside a TestLicence scope and end with Ui.CheckNoErrors. The limit and
 * converter tests work on an editor that is never shown. The helpers at the top find the duration
 * pack or one typed field in it, and build an editor set to a custom format string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using RenbeTra.SmartFieldPackEditor.Duration;
using Xunit;

namespace RenbeTra.SmartFieldPackEditor.Tests
{
  public class DurationTests
  {
    /// <summary>
    /// Every duration field lives in the pack registered under TimeSpanFieldPack.FieldPackName, so
    /// both helpers look it up there.
    /// </summary>
    private static FieldPack Pack(FieldPackEditor editor) => editor.GetFieldPack(TimeSpanFieldPack.FieldPackName);

    /// <summary>
    /// Single throws unless exactly one field of type T is in the pack, so this fits the value
    /// fields but not the repeated StaticField separators.
    /// </summary>
    private static Field FieldOf<T>(FieldPackEditor editor) => Pack(editor).Cast<Field>().Single(f => f is T);

    /// <summary>
    /// Builds an editor whose fields come from the given custom format string instead of the
    /// default layout.
    /// </summary>
    private static TimeSpanEditor CustomEditor(string format)
    {
      TimeSpanEditor editor = new TimeSpanEditor { Format = TimeSpanEditor.TimeSpanEditorFormat.Custom };
      editor.CustomFormat = format;
      return editor;
    }

    [Fact]
    public void DefaultFormatGivesDayHourMinuteSecondFieldsAndTypingSetsValue()
    {
      using (new TestLicence())
      using (TimeSpanEditor editor = new TimeSpanEditor())
      using (Ui.Show(editor))
      {
        // The default layout is day, hour, minute and second, with a StaticField separator between
        // each pair, which makes seven fields.
        Assert.Equal(new[] { typeof(TimeSpanDayField), typeof(StaticField), typeof(TimeSpanHourField), typeof(StaticField),
          typeof(TimeSpanMinuteField), typeof(StaticField), typeof(TimeSpanSecondField) },
          Pack(editor).Cast<Field>().Select(f => f.GetType()));

        editor.SelectFirstEditableField();
        // The separators in the typed text move on to the next field. CommitChanges then pushes
        // the typed digits into Value, which gives 1 day 2 h 3 min 4 s.
        Ui.Type(editor, "1.2:3:4");
        editor.CommitChanges();
        Assert.Equal(new TimeSpan(1, 2, 3, 4), editor.Value);

        // Setting Text parses the whole string, and leading zeros such as "06" are accepted.
        editor.Text = "5.06:07:08";
        Assert.Equal(new TimeSpan(5, 6, 7, 8), editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void MaxDurationPutsTheTotalInTheMostSignificantField()
    {
      using (new TestLicence())
      using (TimeSpanEditor editor = CustomEditor("H:M"))
      using (Ui.Show(editor))
      {
        // MaxDuration is 1 day 2 hours, and "H:M" has no day field, so the hour field holds the
        // whole total: 26 hours shows as "26:0".
        editor.MaxDuration = new TimeSpan(1, 2, 0, 0);
        editor.Value = new TimeSpan(1, 2, 0, 0);
        Assert.Equal("26:0", editor.Text);

        editor.SelectFirstEditableField();
        // A typed 25 is under the 26-hour limit and becomes 1 day 1 hour. A typed 27 is over it,
        // so the value stays at 1 day 1 hour.
        Ui.Type(editor, "25");
        Assert.Equal(new TimeSpan(1, 1, 0, 0), editor.Value);
        Ui.Type(editor, "27");
        Assert.Equal(new TimeSpan(1, 1, 0, 0), editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void MinutesAsMostSignificantFieldTakeATypedTotalUnderTheDefaultMaxDuration()
    {
      using (new TestLicence())
      using (TimeSpanEditor editor = CustomEditor("M:S"))
      using (Ui.Show(editor))
      {
        // With "M:S" the minutes are the most significant field, so 90 is taken as 90 minutes
        // instead of being refused as above 59.
        editor.SelectFirstEditableField();
        Ui.Type(editor, "90");
        editor.CommitChanges();
        Assert.Equal(TimeSpan.FromMinutes(90), editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void CustomFormatShowsQuotedLiteralsAndEscapedLetters()
    {
      using (new TestLicence())
      using (TimeSpanEditor editor = CustomEditor("'+'H\\h M' min'"))
      using (Ui.Show(editor))
      {
        editor.Value = new TimeSpan(1, 5, 0);
        Assert.Equal("+1h 5 min", editor.Text);

        editor.Text = "+2h 7 min";
        Assert.Equal(new TimeSpan(2, 7, 0), editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void PackWithoutLimitsParsesText()
    {
      // The pack can be built and used to parse on its own, with no editor and no limits set.
      using (new TestLicence())
        Assert.Equal(new TimeSpan(2, 30, 0), new TimeSpanFieldPack("H:M").Parse("2:30"));
    }

    [Fact]
    public void ChangeValueAtFieldBoundsCarriesIntoTheNextField()
    {
      using (new TestLicence())
      using (TimeSpanEditor editor = new TimeSpanEditor())
      using (Ui.Show(editor))
      {
        // By default, Up on 59 seconds wraps the second field to 0 and leaves the minutes alone,
        // so the whole value drops to zero.
        editor.Value = new TimeSpan(0, 0, 59);
        editor.SelectedField = FieldOf<TimeSpanSecondField>(editor);
        Ui.Press(editor, Keys.Up);
        Assert.Equal(TimeSpan.Zero, editor.Value);

        // With ChangeValueAtFieldBounds on, the same step carries over: 59 s becomes 1 min, Up on
        // 23 h becomes 1 day, and Down from 1 day borrows back to 23 h.
        editor.ChangeValueAtFieldBounds = true;
        editor.Value = new TimeSpan(0, 0, 59);
        Ui.Press(editor, Keys.Up);
        Assert.Equal(new TimeSpan(0, 1, 0), editor.Value);

        editor.Value = new TimeSpan(0, 23, 0, 0);
        editor.SelectedField = FieldOf<TimeSpanHourField>(editor);
        Ui.Press(editor, Keys.Up);
        Assert.Equal(new TimeSpan(1, 0, 0, 0), editor.Value);
        Ui.Press(editor, Keys.Down);
        Assert.Equal(new TimeSpan(0, 23, 0, 0), editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void ValueOutsideTheLimitsOrOfAnotherTypeIsIgnored()
    {
      using (new TestLicence())
      using (TimeSpanEditor editor = new TimeSpanEditor { MinDuration = TimeSpan.FromHours(1), MaxDuration = TimeSpan.FromHours(2) })
      {
        editor.Value = TimeSpan.FromMinutes(90);
        editor.Value = TimeSpan.FromMinutes(30);
        editor.Value = TimeSpan.FromHours(3);
        editor.Value = 5400;
        editor.Value = "01:30";
        Assert.Equal(TimeSpan.FromMinutes(90), editor.Value);
      }
    }

    [Fact]
    public void PropertyGridPartsOfADurationRebuildIt()
    {
      using (new TestLicence())
      using (TimeSpanEditor editor = new TimeSpanEditor { MaxDuration = new TimeSpan(2, 3, 4, 5, 6) })
      {
        // The converter of the MaxDuration property splits a duration into five named parts, the
        // way a property grid lists them.
        PropertyDescriptor maxDuration = TypeDescriptor.GetProperties(editor)["MaxDuration"];
        TypeConverter converter = maxDuration.Converter;
        PropertyDescriptorCollection parts = converter.GetProperties(null, editor.MaxDuration, null);
        Assert.Equal(new[] { "Days", "Hours", "Minutes", "Seconds", "Milliseconds" }, parts.Cast<PropertyDescriptor>().Select(p => p.Name));

        // Collects each part's current value, changes only Hours, and rebuilds the duration with
        // CreateInstance: 2d 3h 4m 5s 6ms becomes 2d 7h 4m 5s 6ms.
        Hashtable values = new Hashtable();
        foreach (PropertyDescriptor part in parts)
          values[part.Name] = part.GetValue(editor.MaxDuration);
        values["Hours"] = 7;
        maxDuration.SetValue(editor, converter.CreateInstance(null, values));
        Assert.Equal(new TimeSpan(2, 7, 4, 5, 6), editor.MaxDuration);
      }
    }

    [Fact]
    public void NullTextOfTheCellWrittenToTheGridEditorClearsIt()
    {
      using (new TestLicence())
      using (DataGridView grid = new DataGridView { AllowUserToAddRows = false })
      {
        TimeSpanEditorColumn column = new TimeSpanEditorColumn();
        column.DefaultCellStyle.Format = "H:M:S";
        // The template's NullValue "none" is what an empty cell shows as its formatted value.
        column.CellTemplate.Style.NullValue = "none";
        grid.Columns.Add(column);
        grid.Rows.Add();
        DataGridViewCell cell = grid.Rows[0].Cells[0];
        Assert.Equal("none", cell.FormattedValue);

        // The editing control gets the cell's style, and with it the null text. Writing "none"
        // back into the control clears its Value to null, and the cell then commits DBNull.Value.
        DataGridViewTimeSpanEditor editor = Ui.InstallEditingControl(grid, new DataGridViewTimeSpanEditor());
        editor.ApplyCellStyleToEditingControl(cell.InheritedStyle);
        editor.Value = TimeSpan.FromMinutes(2);
        editor.EditingControlFormattedValue = cell.FormattedValue;
        Assert.Null(editor.Value);
        Assert.Equal(DBNull.Value, cell.ParseFormattedValue("", cell.InheritedStyle, null, null));
      }
    }

    [Theory]
    [InlineData(typeof(TimeSpan))]
    [InlineData(typeof(double))]
    [InlineData(typeof(long))]
    public void CellsOfEachValueTypeShowAndCommitDurations(Type valueType)
    {
      using (new TestLicence())
      using (DataGridView grid = new DataGridView { AllowUserToAddRows = false })
      {
        TimeSpanEditorColumn column = new TimeSpanEditorColumn();
        column.DefaultCellStyle.Format = "H:M:S";
        column.CellTemplate.ValueType = valueType;
        grid.Columns.Add(column);
        grid.Columns.Add(new TimeSpanEditorColumn());
        // A double cell holds seconds, a long cell holds ticks and a TimeSpan cell holds the
        // duration itself, so 90 seconds is written in the matching form.
        object ninetySeconds = valueType == typeof(double) ? 90.0 : valueType == typeof(long) ? TimeSpan.FromSeconds(90).Ticks : (object)TimeSpan.FromSeconds(90);
        grid.Rows.Add(ninetySeconds, TimeSpan.FromSeconds(90));
        using (Ui.Show(grid))
        {
          DataGridViewCell cell = grid.Rows[0].Cells[0];
          // Under "H:M:S", 90 s shows as "0:1:30". The second column has no Format and shows ""
          // for the same value.
          Assert.Equal("0:1:30", cell.FormattedValue);
          Assert.Equal("", grid.Rows[0].Cells[1].FormattedValue);

          // The cell commits the installed editing control's value rather than the "" passed in.
          // So 2 min becomes 120.0 seconds, the ticks of 2 min, or the TimeSpan itself, matching
          // the cell's value type.
          Ui.InstallEditingControl(grid, new DataGridViewTimeSpanEditor()).Value = TimeSpan.FromMinutes(2);
          object committed = cell.ParseFormattedValue("", cell.InheritedStyle, null, null);
          Assert.Equal(valueType == typeof(double) ? 120.0 : valueType == typeof(long) ? TimeSpan.FromMinutes(2).Ticks : (object)TimeSpan.FromMinutes(2), committed);
          Ui.CheckNoErrors();
        }
      }
    }

    [Fact]
    public void CellOfAnUnsupportedValueTypeThrows()
    {
      using (new TestLicence())
      using (DataGridView grid = new DataGridView { AllowUserToAddRows = false })
      {
        TimeSpanEditorColumn column = new TimeSpanEditorColumn();
        column.DefaultCellStyle.Format = "H:M:S";
        // A string value type has no duration conversion, so both formatting and committing throw
        // NotSupportedException.
        column.CellTemplate.ValueType = typeof(string);
        grid.Columns.Add(column);
        grid.Rows.Add("90");
        DataGridViewCell cell = grid.Rows[0].Cells[0];
        Assert.Throws<NotSupportedException>(() => cell.FormattedValue);

        Ui.InstallEditingControl(grid, new DataGridViewTimeSpanEditor()).Value = TimeSpan.FromMinutes(2);
        Assert.Throws<NotSupportedException>(() => cell.ParseFormattedValue("", cell.InheritedStyle, null, null));
      }
    }
  }
}
