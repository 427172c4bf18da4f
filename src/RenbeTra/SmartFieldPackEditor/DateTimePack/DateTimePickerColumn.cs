using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	/// <summary>
	/// A DataGridViewColumn of DateTimePickerCell: its DateTime cells are edited with a
	/// DataGridViewDateTimePicker, in the format of the column's DefaultCellStyle.Format.
	/// </summary>
	public class DateTimePickerColumn : DataGridViewColumn
	{
		public DateTimePickerColumn() : base(new DateTimePickerCell())
		{
		}
	}
}
