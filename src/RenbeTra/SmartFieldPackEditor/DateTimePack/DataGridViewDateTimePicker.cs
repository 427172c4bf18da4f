/*
 * Hosts the field-pack date picker as a DataGridView editing control. When editing starts, the
 * grid applies the cell style and prepares the control. The cell is then read and written as text
 * through EditingControlFormattedValue. While the user edits, value changes and keystrokes in an
 * unfinished field mark the cell dirty so the grid knows to save. Pending field input is committed
 * on Enter, Tab and validation. Closing the drop-down ends the grid edit, refreshes a
 * BindingSource data source and puts the current cell back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using Support;


namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	[ToolboxItem(false)]
	[LicenseProvider(typeof(DataGridViewDateTimePickerLicenseProvider))]
	public class DataGridViewDateTimePicker : DateTimePicker, IDataGridViewEditingControl
	{
		#region IDataGridViewEditingControl Members

		/// <summary>
		/// The picker is switched to a custom format so the cell style's Format string drives its
		/// layout. FormatProvider is cast, not converted, so a provider that is not a CultureInfo
		/// throws here. A NullValue that is not a string leaves NullString null.
		/// </summary>
		public virtual void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
		{
			this.Format = DateTimePickerFormat.Custom;
			this.CustomFormat = dataGridViewCellStyle.Format;
			this.BackColor = dataGridViewCellStyle.BackColor;
			this.ForeColor = dataGridViewCellStyle.ForeColor;
			this.Font = dataGridViewCellStyle.Font;
			this.CultureInfo = (CultureInfo)dataGridViewCellStyle.FormatProvider;
			this.NullString = dataGridViewCellStyle.NullValue as string;
			this.CalendarForeColor = dataGridViewCellStyle.ForeColor;
			this.CalendarMonthBackground = dataGridViewCellStyle.BackColor;
		}

		public object EditingControlFormattedValue
		{
			get
			{
				// A null or DBNull value is reported as NullString, so an empty cell goes back to
				// the grid as its null text and not as stale picker text.
				if (this.Value == null || this.Value == DBNull.Value)
					return this.NullString;
				else
					return this.Text;
			}
			set
			{
				// Values that are not strings are ignored and leave Value as it was.
				if (value is string)
				{
					// An empty string clears the value; other strings are read with the picker's
					// format and culture, those of the cell style, else with its culture alone,
					// which throws on text it cannot read.
					if ((value as string).Length == 0)
						this.Value = null;
					else
						this.Value = DateTime.TryParseExact((string)value, this.CustomFormat, this.CultureInfo, DateTimeStyles.None, out DateTime parsed) ? parsed : DateTime.Parse((string)value, this.CultureInfo);
				}
			}
		}

		public int EditingControlRowIndex
		{
			get;
			set;
		}

		public virtual bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
		{
			// Modifiers are masked off, so Shift+Tab is treated like Tab. These four keys go to
			// the grid for navigation, commit and cancel, and every other key stays with the
			// picker whatever the grid would prefer.
			switch (key & Keys.KeyCode)
			{
                case Keys.Tab:
                case Keys.Return:
				case Keys.F2:
				case Keys.Escape:
					return false;
			}

			return true;
		}

		public object GetEditingControlFormattedValue(
		   DataGridViewDataErrorContexts context)
		{
			return this.EditingControlFormattedValue;
		}

		public bool RepositionEditingControlOnValueChange
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// selectAll is not used. The caret always lands on the first editable field.
		/// </summary>
		public virtual void PrepareEditingControlForEdit(bool selectAll)
		{
			this.BorderStyle = BorderStyle.None;
			this.FixedWidth = false;
			this.JumpToNextFieldOnEdition = true;
			this.SelectFirstEditableField();
		}

		public DataGridView EditingControlDataGridView
		{
			get;
			set;
		}

		public bool EditingControlValueChanged
		{
			get;
			set;
		}

		public System.Windows.Forms.Cursor EditingPanelCursor
		{
			get
			{
				return this.Cursor;
			}
		}

		#endregion

		protected override void OnValueChanged(FieldPack fieldPack, EventArgs eventargs)
		{
			// The dirty flag and the grid notice only apply while the control is hosted by a grid,
			// and they come before the base raises its own event.
			if (EditingControlDataGridView != null)
			{
                this.EditingControlValueChanged = true;
				EditingControlDataGridView.NotifyCurrentCellDirty(true);
			}

			base.OnValueChanged(fieldPack, eventargs);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (EditingControlDataGridView != null)
			{
				if (SelectedField != null)
				{
					// Typed digits that are not yet committed to Value still count as a change, so
					// the grid treats the cell as dirty before the field finishes.
					if (this.SelectedField.EditionInProgress)
					{
                        this.EditingControlValueChanged = true;
						EditingControlDataGridView.NotifyCurrentCellDirty(true);
					}
				}
			}

			base.OnKeyUp(e);
		}

        protected override bool ProcessDialogKey(Keys keyData)
        {
            Keys key = (keyData & Keys.KeyCode);
            // The pending field edit is committed before the base handles the key, so the grid
            // reads the finished value when it moves to another cell.
            if (key == Keys.Enter || key == Keys.Tab)
                CommitChanges();

            return base.ProcessDialogKey(keyData);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            // Committing first means Validating handlers see the final value and not a half-typed
            // field.
            CommitChanges();

            base.OnValidating(e);
        }

		protected override void OnCloseUp(DropDownEventArgs eventargs)
		{
			this.EditingControlDataGridView.EndEdit();
			// The row and column are captured after EndEdit so the same cell can be made current
			// again once ResetBindings has refreshed the bound rows.
			int rowindex = EditingControlDataGridView.CurrentCell.RowIndex;
			int columnindex = EditingControlDataGridView.CurrentCell.ColumnIndex;
			if (EditingControlDataGridView.DataSource != null)
			{
				var dataSource = EditingControlDataGridView.DataSource as BindingSource;
				if (dataSource != null)
					dataSource.ResetBindings(false);
			}
			EditingControlDataGridView.CurrentCell = EditingControlDataGridView.Rows[rowindex].Cells[columnindex];
			
			base.OnCloseUp(eventargs);
		}
	}
}
