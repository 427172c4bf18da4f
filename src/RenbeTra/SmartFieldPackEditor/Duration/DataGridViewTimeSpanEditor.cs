using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
    /// <summary>
    /// DataGridView editing control.
    /// It is an editor for a timespan field pack
    /// </summary>
    [ToolboxItem(false)]
    public class DataGridViewTimeSpanEditor : TimeSpanEditor, IDataGridViewEditingControl
    {
        #region Fields

        private int _iRowIndex;
        private DataGridView _dataGridView;
        private bool _valueChange = false;

        #endregion

        #region IDataGridViewEditingControl implementation

        /// <summary>
        /// Formatted value of the control
        /// </summary>
        public object EditingControlFormattedValue
        {
            get
            {
                // The grid receives NullString for a null or DBNull value; an empty string or the
                // NullString is read back as null in the setter.
                if (Value == null || Value == System.DBNull.Value)
                    return NullString;
                return Text;
            }
            set
            {
                // Non-string values are ignored; a parse exception is not caught here and reaches
                // the grid.
                if (value is string)
                {
                    if (((string)value).Length == 0 || ((string)value).Equals(NullString))
                        this.Value = null;
                    else
                        this.Value = ((TimeSpanFieldPack)GetFieldPack(TimeSpanFieldPack.FieldPackName)).Parse((string)value);
                }
            }
        }

        /// <summary>
        /// Used to retrieve the formatted value of the cell.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        /// <summary>
        /// Applies the DataGridViewCellStyle to the editing control.
        /// </summary>
        /// <param name="dataGridViewCellStyle"></param>
        public virtual void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            // The cell style's format always drives the editor, as a custom pattern; a null or
            // empty style format goes to CustomFormat unchanged.
            this.Format = TimeSpanEditorFormat.Custom;
            this.CustomFormat = dataGridViewCellStyle.Format;
            this.BackColor = dataGridViewCellStyle.BackColor;
            this.ForeColor = dataGridViewCellStyle.ForeColor;
            this.Font = dataGridViewCellStyle.Font;
            // A NullValue that is not a string gives a null NullString.
            this.NullString = (dataGridViewCellStyle.NullValue as string);
        }

        /// <summary>
        /// Implements the IDataGridViewEditingControl.EditingControlRowIndex property.
        /// </summary>
        public int EditingControlRowIndex
        {
            get { return this._iRowIndex; }
            set { this._iRowIndex = value; }
        }

        /// <summary>
        /// Used to determine if a key is an input key that the editing control 
        /// should process
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dataGridViewWantsInputKey"></param>
        /// <returns></returns>
        public virtual bool EditingControlWantsInputKey(Keys key, Boolean dataGridViewWantsInputKey)
        {
            // These keys are left to the grid for moving between cells, committing, cancelling and
            // entering edit mode; every other key stays in the editor.
            switch (key & Keys.KeyCode)
            {
                case Keys.Tab:
                case Keys.Return:
                case Keys.Escape:
                case Keys.F2:
                    return false;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Called when a cell is ready to enter edit mode. 
        /// Use this method to prepare to display the control.
        /// </summary>
        /// <param name="selectAll">true if the selected text is to be selected, false 
        /// if the control needs to know which end of the text to select.</param>
        public virtual void PrepareEditingControlForEdit(bool selectAll)
        {
            // Cell editing uses a borderless layout with no separator gap, and automatic jumps to
            // the next field as each fills.
            FieldPack pack = GetFieldPack(TimeSpanFieldPack.FieldPackName);
            pack.FieldSeparatorWidth = 0;
            this.BorderStyle = BorderStyle.None;
            this.FixedWidth = false;
            this.JumpToNextFieldOnEdition = true;
            this.SelectFirstEditableField();
        }

        /// <summary>
        /// Gets a value indicating whether the control's position needs to be reevaluated 
        /// when the value of the control changes.
        /// </summary>
        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets a reference to the data grid view that will host the design-mode editor.
        /// </summary>
        public DataGridView EditingControlDataGridView
        {
            get
            {
                return _dataGridView;
            }
            set
            {
                _dataGridView = value;               
            }
        }

        /// <summary>
        /// Gets or sets a flag that indicates that value in this editor has changed
        /// </summary>
        public bool EditingControlValueChanged
        {
            get { return _valueChange; }
            set { _valueChange = value; }
        }

        /// <summary>
        /// Implements the IDataGridViewEditingControl.EditingPanelCursor property.
        /// </summary>
        public Cursor EditingPanelCursor
        {
            get { return this.Cursor; }
        }

        #endregion

        #region Virtual overrides

         /// <summary>
        /// Value has changed. Propagates this information to the datagridview
        /// </summary>
        /// <param name="fieldPack">source fieldpack of this event</param>
        /// <param name="eventargs">event args</param>
        protected override void OnValueChanged(FieldPack fieldPack, EventArgs eventargs)
        {
            if (EditingControlDataGridView != null)
            {
                // The flag is set only while hosted in a grid, so the grid marks the cell dirty
                // and reads the value back when committing.
                _valueChange = true;
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
            base.OnValueChanged(fieldPack, eventargs);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Keystrokes in a field still being typed have not yet changed Value, so the cell is
            // marked dirty here.
            if (EditingControlDataGridView != null && SelectedField != null && SelectedField.EditionInProgress)
            {
                _valueChange = true;
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
            base.OnKeyUp(e);
        }
        
        protected override bool ProcessDialogKey(Keys keyData)
        {
            Keys key = (keyData & Keys.KeyCode);
            // Pending field input is committed before Enter or Tab hands control back to the grid,
            // so the typed value is not lost.
            if (key == Keys.Enter || key == Keys.Tab)
                this.CommitChanges();
            return base.ProcessDialogKey(keyData);
        }
        
        /// <summary>
        /// Validate current changes in the control regarding validation rules
        /// </summary>
        /// <param name="e"></param>
        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            // Pending input is committed before validation runs so validation sees the final
            // value.
            CommitChanges();
            base.OnValidating(e);
        }
        
        #endregion

    }
}
