using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using Support;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
	/// <summary>
	/// A datagridviewcolumn that represents time span field pack
	/// </summary>
    public class TimeSpanEditorColumn : DataGridViewColumn
	{
        private bool showUpDown;

        private bool showCheckBox;

        private bool changeValueAtFieldBounds;

        private bool acceptsDeleteKey;

        private bool acceptsBackSpaceKey;

        /// <summary>
        /// MinDuration has no DefaultValue attribute, so the designer always serializes it even
        /// when it stays at zero.
        /// </summary>
        private TimeSpan minDuration = TimeSpan.Zero;

        private TimeSpan maxDuration = TimeSpan.MaxValue;

        /// <summary>
        /// Initializes a new instance of the TimeSpanEditorColumn class.
        /// </summary>
        public TimeSpanEditorColumn() : base(new TimeSpanEditorCell())
        {
        }

        /// <summary>
        /// Creates an exact copy of this column.
        /// </summary>
        /// <returns>An System.Object that represents the cloned TimeSpanEditorColumn.</returns>
        public override object Clone()
        {
            // base.Clone copies only the DataGridViewColumn state, so every setting below must be
            // copied by hand; a new property left out here reverts to its default in cloned
            // columns.
            TimeSpanEditorColumn clonedColumn = (TimeSpanEditorColumn)base.Clone();

            clonedColumn.ShowUpDown = this.ShowUpDown;
            clonedColumn.ShowCheckBox = this.ShowCheckBox;
            clonedColumn.MinDuration = this.MinDuration;
            clonedColumn.MaxDuration = this.MaxDuration;
            clonedColumn.ChangeValueAtFieldBounds = this.ChangeValueAtFieldBounds;
            clonedColumn.AcceptsDeleteKey = this.AcceptsDeleteKey;
            clonedColumn.AcceptsBackSpaceKey = this.AcceptsBackSpaceKey;

            return clonedColumn;
        }

        /// <summary>
        /// Gets or sets the cell template.
        /// </summary>
        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                // Ensure that the cell used for the template is a TimeSpanEditorCell.
                if (value != null &&
                    !typeof(TimeSpanEditorCell).IsAssignableFrom(value.GetType()))
                {
                    // Rejects any template whose type is not TimeSpanEditorCell or a type derived
                    // from it; null is passed through so the template can be cleared.
                    throw new InvalidCastException(StringTable.GetString(3349));
                }
                // Cells read their settings back from the owning column by casting, so a foreign
                // template would fail later at edit time.
                base.CellTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show UpDown button.
        /// </summary>
        /// <DefaultValue>false</DefaultValue>
        [DefaultValue(false), Category("Appearance")]
        public bool ShowUpDown
        {
            get { return this.showUpDown; }
            // Read by each cell only when editing starts, so a change does not reach a control
            // that is already editing.
            set { this.showUpDown = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating to display checkbox.
        /// </summary>
        [Category("Appearance"),DefaultValue(false)]
        public bool ShowCheckBox
        {
            get { return this.showCheckBox; }
            set { this.showCheckBox = value; }
        }

        /// <summary>
        /// Gets or sets the minimum time span.
        /// </summary>
        /// <DefaultValue>TimeSpan.Zero</DefaultValue>
        [Category("Data"), TypeConverter(typeof(SfpeTimeSpanConverter))]
        public TimeSpan MinDuration
        {
            get { return this.minDuration; }
            // No check against MaxDuration here; the pair is passed to the editor and formatter as
            // is.
            set { this.minDuration = value; }
        }

        /// <summary>
        /// Gets or sets the maximum time span.
        /// </summary>
        /// <DefaultValue>TimeSpan.MaxValue</DefaultValue>
        [Category("Data"), TypeConverter(typeof(SfpeTimeSpanConverter))]
        public TimeSpan MaxDuration
        {
            get { return this.maxDuration; }
            set
            {
                // Zero is read as "no upper limit", so a maximum of exactly zero can never be set;
                // assigning TimeSpan.Zero stores TimeSpan.MaxValue.
                if (value == TimeSpan.Zero)
                {
                    value = TimeSpan.MaxValue;
                }
                this.maxDuration = value;
            }
        }

        /// <summary>
        /// If true, value is changed when up/down key is pressed and the field has reached it's bound.
        /// If MaxDuration is reached, value is set to MinDuration.
        /// </summary>
        /// <DefaultValue>false</DefaultValue>
        [DefaultValue(false), Category("Behavior")]
        public bool ChangeValueAtFieldBounds
        {
            get { return this.changeValueAtFieldBounds; }
            set { this.changeValueAtFieldBounds = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating wheter to accept or notthe delete key as a sufficient
        /// keystroke to start editing the cell.
        /// </summary>
        [Category("Behavior"),DefaultValue(false)]
        public bool AcceptsDeleteKey
        {
            get
            {
                return this.acceptsDeleteKey;
            }
            set
            {
                this.acceptsDeleteKey = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating wheter to accept or notthe backspace key as a sufficient
        /// keystroke to start editing the cell.
        /// </summary>
        [DefaultValue(false),Category("Behavior")]
        public bool AcceptsBackSpaceKey
        {
            get
            {
                return this.acceptsBackSpaceKey;
            }
            set
            {
                this.acceptsBackSpaceKey = value;
            }
        }
    }
}
