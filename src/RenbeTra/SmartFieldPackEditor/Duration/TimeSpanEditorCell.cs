using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Support;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
	/// <summary>
	/// A cell that implements TimeSpanFieldPack when put in a DataGridView.
	/// </summary>
    public class TimeSpanEditorCell : DataGridViewTextBoxCell
	{
        /// <summary>
        /// Initializes a new instance of the TimeSpanEditorCell class.
        /// </summary>
        public TimeSpanEditorCell()
		{
			this.Style.NullValue = "";
		}

        /// <summary>
        /// Returns true if the specified key is a regular input key for the cell's editing control.
        /// </summary>
        /// <param name="e">A KeyEventArgs that specifies which key was pressed.</param>
        /// <returns>true if the specified key is a regular input key; otherwise, false.</returns>
        public override bool KeyEntersEditMode(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // The cast throws if the cell sits in a column that is not a TimeSpanEditorColumn,
                // since all settings live on the column.
                TimeSpanEditorColumn column = (TimeSpanEditorColumn)this.DataGridView.Columns[this.ColumnIndex];
                if (column.AcceptsDeleteKey)
                {
                    return true;
                }
            }
            else if (e.KeyCode == Keys.Back)
            {
                TimeSpanEditorColumn column = (TimeSpanEditorColumn)this.DataGridView.Columns[this.ColumnIndex];
                if (column.AcceptsBackSpaceKey)
                {
                    return true;
                }
            }

            // Any other key, or Delete and Backspace when not accepted, falls back to the text box
            // cell rules.
            return base.KeyEntersEditMode(e);
        }

        /// <summary>
        /// Called when there is a mouse-click event.
        /// </summary>
        /// <param name="e">A DataGridViewCellMouseEventArgs that specifies the event arguments.</param>
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            // Must be read before base.OnMouseClick, which may start editing and change
            // IsInEditMode.
            bool wasInEditMode = this.IsInEditMode;
            base.OnMouseClick(e);

            if (this.DataGridView.EditingControl != null)
            {
                // When this click is what opened the editor, the control did not exist when the
                // click arrived, so it is replayed as a down/up pair to place the caret at the
                // click position.
                if (!wasInEditMode) // late entry (text box not created)
                {
                    // Packs the click point as X in the low word and Y in the high word, the
                    // layout mouse messages expect.
                    IntPtr lParam = (IntPtr)Win32Calls.MakeLong(e.Location.X, e.Location.Y);
                    Win32Calls.SendMessage(this.DataGridView.EditingControl.Handle, Win32Calls.WM_LBUTTONDOWN, IntPtr.Zero, lParam);
                    Win32Calls.SendMessage(this.DataGridView.EditingControl.Handle, Win32Calls.WM_LBUTTONUP, IntPtr.Zero, lParam);
                }
            }
        }

        /// <summary>
        /// Apply cell style to EditingControl.
        /// </summary>
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            DataGridViewTimeSpanEditor editor = this.DataGridView.EditingControl as DataGridViewTimeSpanEditor;

            // An empty cell gives a blank editor; PreviousValue is reset to zero so it does not
            // keep the value of a cell edited earlier.
            if (this.Value == DBNull.Value || this.Value == null)
            {
                editor.Value = null;
                editor.GetFieldPack(TimeSpanFieldPack.FieldPackName).PreviousValue = TimeSpan.Zero;
            }
            else
            {
                // Throws NotSupportedException if the stored value cannot be read as a TimeSpan.
                editor.Value = TimeSpanSafeParse(this.Value);
            }

            // Settings are copied on every edit start because the editing control is shared across
            // cells.
            TimeSpanEditorColumn column = (TimeSpanEditorColumn)this.DataGridView.Columns[this.ColumnIndex];
            
            editor.AcceptsDeleteKey = column.AcceptsDeleteKey;
            editor.AcceptsBackSpaceKey = column.AcceptsBackSpaceKey;
            editor.ShowUpDown = column.ShowUpDown;
            editor.MinDuration = column.MinDuration;
            editor.MaxDuration = column.MaxDuration;
            editor.ChangeValueAtFieldBounds = column.ChangeValueAtFieldBounds;
            editor.ShowCheckBox = column.ShowCheckBox;
            // The checkbox clears the value to null rather than disabling it, which
            // ParseFormattedValue turns into DBNull.
            if (column.ShowCheckBox)
            {
                editor.CheckBoxMode = FieldPackEditor.CheckBoxModes.Nullify;
            }
        }

        /// <summary>
        /// Retrieve the hosting control type.
        /// </summary>
        public override Type EditType
        {
            get
            {
                // This codeelement returns the type of DataGridViewTimeSpanEditor
                return typeof(DataGridViewTimeSpanEditor);
            }
        }

        /// <summary>
        /// Retrieve the cell value type.
        /// </summary>
        public override Type ValueType
        {
            get
            {
                return base.ValueType == typeof(object) ? typeof(TimeSpan) : base.ValueType;
            }
        }

        /// <summary>
        /// Converts a stored value by ValueType: double as seconds, long as ticks, TimeSpan as is.
        /// For example 90.0 becomes 00:01:30 and 600000000L becomes one minute.
        /// </summary>
        private TimeSpan TimeSpanSafeParse(object value)
        {
            // A failed cast for a mismatched type is caught, so every failure ends in the same
            // NotSupportedException below.
            try
            {
                if (this.ValueType == typeof(double))
                {
                    return TimeSpan.FromSeconds((double)value);
                }
                if (this.ValueType == typeof(long))
                {
                    return new TimeSpan((long)value);
                }
                if (this.ValueType == typeof(TimeSpan))
                {
                    return (TimeSpan)value;
                }
            }
            catch
            {
                // Do nothing, will be handled after;
            }

            // The message names the runtime type of the value that could not be converted.
            throw new NotSupportedException(StringTable.GetString(3406) + value.GetType().Name + StringTable.GetString(3417));
        }

        /// <summary>
        /// Get default new row value.
        /// </summary>
        public override object DefaultNewRowValue
        {
            get
            {
                // New rows start empty rather than at zero, and show as blank through the
                // NullValue set in the constructor.
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Parse data entered by user.
        /// </summary>
        /// <param name="formattedValue">User's data</param>
        /// <param name="cellStyle">Cell style</param>
        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            DataGridViewTimeSpanEditor editor = this.DataGridView.EditingControl as DataGridViewTimeSpanEditor;
            // Reads from the editing control, not formattedValue, so this is only valid while a
            // DataGridViewTimeSpanEditor is editing.
            if (editor.Value == null)
            {
                return DBNull.Value;
            }

            // Writes the value back in the same unit TimeSpanSafeParse reads it: seconds for
            // double, ticks for long.
            if (this.ValueType == typeof(double))
            {
                // TotalSeconds keeps fractions, so 1.5 seconds is stored as 1.5, not 1.
                return ((TimeSpan)editor.Value).TotalSeconds;
            }
            if (this.ValueType == typeof(long))
            {
                return ((TimeSpan)editor.Value).Ticks;
            }
            if (this.ValueType == typeof(TimeSpan))
            {
                return editor.Value;
            }
            
            throw new NotSupportedException(this.ValueType.ToString() + StringTable.GetString(3490));
        }

        /// <summary>
        /// Convert internal value to a std format string
        /// </summary>
        /// <param name="value">Internal value</param>
        /// <param name="rowIndex">current row index</param>
        /// <param name="cellStyle">Cell style</param>
        /// <returns>A string formatted</returns>
        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            if (value == DBNull.Value || value == null)
            {
                // Null and DBNull both display as the style NullValue, the blank string by
                // default.
                return cellStyle.NullValue;
            }

            TimeSpanEditorColumn column = (TimeSpanEditorColumn)this.DataGridView.Columns[this.ColumnIndex];
            // A fresh field pack is built per call so the text uses the cell's Format and the
            // column's limits without touching the editing control.
            TimeSpanFieldPack tsfp = new TimeSpanFieldPack(cellStyle.Format, column.MinDuration, column.MaxDuration);
            tsfp.Value = TimeSpanSafeParse(value);
            return tsfp.Text;
        }
	}
}
