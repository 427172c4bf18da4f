/*
 * Builds a demo window that stacks the library's controls in rows, with a name label on the left
 * of each. AddRow places every control at x = 140 and moves the shared `top` offset down past it,
 * so rows appear in the order the constructor adds them. A plain FieldPackEditor gets two buttons,
 * and "Remove Go" takes the first one off the same editor. A button opens MonthCalendar in an
 * owned window of its own, and any exception from that shows up in the status row and on the
 * console.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RenbeTra.SmartFieldPackEditor.Duration;
using RenbeTra.SmartFieldPackEditor.IpAddressPack;
using RenbeTra.SmartFieldPackEditor.LatitudeLongitude;
using DateTimePicker = RenbeTra.SmartFieldPackEditor.DateTimePack.DateTimePicker;
using DateTimePickerColumn = RenbeTra.SmartFieldPackEditor.DateTimePack.DateTimePickerColumn;
using MonthCalendar = RenbeTra.SmartFieldPackEditor.DateTimePack.MonthCalendar;

namespace RenbeTra.SmartFieldPackEditor.Example
{
  /// <summary>
  /// One form hosting each control of the library, one per row with its name on the left.
  /// </summary>
  public class ExampleForm : Form
  {
    /// <summary>
    /// Added as the last row, so the error text that OpenCalendar writes shows inside the form.
    /// </summary>
    private readonly Label status = new Label { AutoSize = true };
    /// <summary>
    /// Y coordinate of the next row, which AddRow reads and then advances; starting at 12, a
    /// 20-pixel control puts the next row at 42.
    /// </summary>
    private int top = 12;

    public ExampleForm()
    {
      this.Text = "SmartFieldPackEditor example";
      this.ClientSize = new Size(480, 350);

      this.AddRow("DateTimePicker", new DateTimePicker { ShowCheckBox = true, ShowDropDown = true });
      this.AddRow("TimeSpanEditor", new TimeSpanEditor { ShowUpDown = true });
      this.AddRow("IpAddressEditor", new IpAddressEditor { NullString = "(none)", AcceptsDeleteKey = true });
      this.AddRow("LatLongEditor", new LatLongEditor { LatitudeVisibility = true, LongitudeVisibility = true });

      FieldPackEditor plain = new FieldPackEditor { ShowTextBoxButton = true };
      ButtonField go = plain.AddButton("Go");
      go.Clicked += (sender, e) => Console.WriteLine("Clicked: Go");
      // The lambda captures both `plain` and `go`, so this click removes the "Go" button from the
      // same editor.
      plain.AddButton("Remove Go").Clicked += (sender, e) => plain.RemoveButton(go);
      this.AddRow("FieldPackEditor", plain);

      DataGridView grid = new DataGridView { Size = new Size(320, 120) };
      // The nested initializer sets Format on the column's existing DefaultCellStyle rather than
      // assigning a new style.
      grid.Columns.Add(new TimeSpanEditorColumn { HeaderText = "Duration", Width = 130, DefaultCellStyle = { Format = "H:M:S" } });
      grid.Columns.Add(new DateTimePickerColumn { HeaderText = "Date", Width = 130, DefaultCellStyle = { Format = "dd/MM/yyyy" } });
      // Cell values follow column order: 90 minutes for Duration, then today's date for Date.
      grid.Rows.Add(TimeSpan.FromMinutes(90), DateTime.Today);
      this.AddRow("DataGridView", grid);

      Button calendar = new Button { Text = "MonthCalendar...", AutoSize = true };
      calendar.Click += this.OpenCalendar;
      // An empty name still adds a label, which keeps the spacing the same as in the named rows.
      this.AddRow("", calendar);
      this.AddRow("", this.status);
    }

    private void AddRow(string name, Control control)
    {
      // The 3-pixel offset brings the label text into line with the control beside it.
      this.Controls.Add(new Label { Text = name, Location = new Point(12, this.top + 3), AutoSize = true });
      control.Location = new Point(140, this.top);
      // Only controls that are, or derive from, FieldPackEditor are widened; the others keep their
      // own size, such as the grid's 320 by 120.
      if (control is FieldPackEditor)
        control.Width = 320;
      this.Controls.Add(control);
      this.top += control.Height + 10;
    }

    /// <summary>
    /// Opens the standalone calendar in a window of its own; when it cannot be created, the
    /// exception is reported and the rest of the form keeps running.
    /// </summary>
    private void OpenCalendar(object sender, EventArgs e)
    {
      try
      {
        MonthCalendar calendar = new MonthCalendar { Dock = DockStyle.Fill };
        Form window = new Form { Text = "MonthCalendar", ClientSize = new Size(260, 220) };
        window.Controls.Add(calendar);
        // Passing the form makes it the owner, and Show is modeless, so the handler returns at
        // once.
        window.Show(this);
      }
      catch (Exception ex)
      {
        this.status.Text = "MonthCalendar: " + ex.GetType().Name + ": " + ex.Message;
        Console.WriteLine(this.status.Text);
      }
    }
  }
}
