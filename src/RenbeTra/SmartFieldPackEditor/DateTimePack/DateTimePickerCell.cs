using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	/// <summary>
	/// A cell that edits its DateTime value with a DataGridViewDateTimePicker when put in a
	/// DataGridView.
	/// </summary>
	public class DateTimePickerCell : DataGridViewTextBoxCell
	{
		/// <summary>
		/// Puts the cell's value into the editing control, which the grid shares across cells; null
		/// and DBNull give an empty picker.
		/// </summary>
		public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
		{
			base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

			DataGridViewDateTimePicker picker = this.DataGridView.EditingControl as DataGridViewDateTimePicker;
			picker.Value = this.Value;
		}

		/// <summary>
		/// Retrieve the hosting control type.
		/// </summary>
		public override Type EditType
		{
			get { return typeof(DataGridViewDateTimePicker); }
		}

		/// <summary>
		/// Retrieve the cell value type.
		/// </summary>
		public override Type ValueType
		{
			get { return typeof(DateTime); }
		}

		/// <summary>
		/// Commits the editing control's value rather than parsing its text, which follows the
		/// cell's format; an empty picker gives DBNull.
		/// </summary>
		public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
		{
			DataGridViewDateTimePicker picker = this.DataGridView.EditingControl as DataGridViewDateTimePicker;
			if (picker.Value == null)
				return DBNull.Value;

			return picker.Value;
		}
	}
}
