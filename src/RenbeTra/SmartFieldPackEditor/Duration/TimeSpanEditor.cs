using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
    /// <summary>
    /// Represents a field pack editor for timespan editing [TimeSpanFieldPack]
    /// Allows also to edit and XP CHeckBox [CheckboxField] if ShowCheckBox is set to true
    /// </summary>
    [LicenseProvider(typeof(Support.DataGridViewDateTimePickerLicenseProvider))]    
    public class TimeSpanEditor : FieldPackEditor
    {
        #region Fields

        private TimeSpanFieldPack _timepack;
        private bool _valueSetReentrencyFlag = false;
        private TimeSpanEditorFormat _enmFormat = TimeSpanEditorFormat.TimeSpanConverter;
        private CheckBoxModes _checkboxModes = CheckBoxModes.Disable;

        private EventHandler _valueChanged;
        private EventHandler _checkedChanged;
        private EventHandler _dataBindingsUpdated;

        private bool _checked = true;
        private string _customFormat = "d.h:m:s";

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public TimeSpanEditor()
        {
            // The pack is created before the limits are set, so MinDuration and MaxDuration below
            // can write into it; their getters cast its MinValue and MaxValue and need them set.
            _timepack = new TimeSpanFieldPack(CustomFormat);
            AddFieldPack(_timepack);

            _timepack.FieldSeparatorWidth = 0;

            // Setting the limits before the value lets the initial zero pass the range check;
            // MaxValue stands for no upper bound.
            this.MinDuration = TimeSpan.Zero;
            this.MaxDuration = TimeSpan.MaxValue;
            // Assigned straight to the pack, before the handlers are attached, so construction
            // raises no ValueChanged.
            this._timepack.Value = TimeSpan.Zero;
            this._timepack.ValueChanged += new EventHandler(_timepack_ValueChanged);
            this._timepack.CustomFormatChanged += new EventHandler(_timepack_CustomFormatChanged);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Event occuring when Value has changed
        /// </summary>
        public event EventHandler ValueChanged
        {
            add { this._valueChanged = (EventHandler)System.Delegate.Combine(this._valueChanged, value); }
            remove { this._valueChanged = (EventHandler)System.Delegate.Remove(this._valueChanged, value); }
        }

       

        /// <summary>
        /// Event occuring when check changed state
        /// </summary>
        public event EventHandler CheckedChanged
        {
            add { _checkedChanged = (EventHandler)System.Delegate.Combine(_checkedChanged, value); }
            remove { _checkedChanged = (EventHandler)System.Delegate.Remove(_checkedChanged, value); }
        }

        /// <summary>
        /// Event occuring when data bindings changed
        /// </summary>
        public event EventHandler DataBindingsUpdated
        {
            add { _dataBindingsUpdated = (EventHandler)System.Delegate.Combine(_dataBindingsUpdated, value); }
            remove { _dataBindingsUpdated = (EventHandler)System.Delegate.Remove(_dataBindingsUpdated, value); }
        }

        /// <summary>
        /// Gets or sets format
        /// </summary>
        [RefreshProperties(RefreshProperties.All), DefaultValue(TimeSpanEditorFormat.TimeSpanConverter), Category("Appearance")]
        public TimeSpanEditorFormat Format
        {
            get { return _enmFormat; }
            set
            {
                if (_enmFormat != value)
                {
                    _enmFormat = value;
                    // The standard format always uses the fixed pattern; the stored custom pattern
                    // is kept and only reapplied when Format returns to Custom.
                    if (_enmFormat == TimeSpanEditorFormat.TimeSpanConverter) _timepack.CustomFormat = "d.h:m:s";
                    else _timepack.CustomFormat = _customFormat;
                }
            }
        }

        /// <summary>
        /// Gets or sets custom format. Format is off course only applicable if 'Format' equals 'CustomFormat'
        /// </summary>
        [RefreshProperties(RefreshProperties.All), DefaultValue("d.h:m:s"), Category("Appearance")]
        public virtual string CustomFormat
        {
            get { return _customFormat; }
            set
            {
                // Compares with null on either side so that setting null over a non-null pattern
                // still counts as a change.
                if ((value != null && !value.Equals(_customFormat)) ||
                    (value == null && _customFormat != null))
                {
                    _customFormat = value;
                    // The pattern is stored even while Format is not Custom, and is only pushed to
                    // the pack in Custom mode.
                    if (_enmFormat == TimeSpanEditorFormat.Custom) _timepack.CustomFormat = _customFormat;
                }
            }
        }

        /// <summary>
        /// When this property is false (default), Value property is changed from field to field only
        /// plus or minus 1
        /// If true, Value property change following the fields. 
        /// Example : Field hour changes from 23 to 0 -> Value incremented or decremented
        /// This is valid for day, hour, minute and second fields.
        /// </summary>
        [Category("Behavior"), DefaultValue(false)]
        public bool ChangeValueAtFieldBounds
        {
            get { return _timepack.ChangeValueAtFieldBounds; }
            set { _timepack.ChangeValueAtFieldBounds = value; }
        }

        /// <summary>
        /// Enable/Disable delete key behavior
        /// </summary>
        [Category("Behavior"), DefaultValue(false)]
        public bool AcceptsDeleteKey
        {
            get { return _timepack.AcceptsDeleteKey; }
            set { _timepack.AcceptsDeleteKey = value; }
        }

        /// <summary>
        /// Enable/Disable back space key behavior
        /// </summary>
        [Category("Behavior"), DefaultValue(false)]
        public bool AcceptsBackSpaceKey
        {
            get { return _timepack.AcceptsBackSpaceKey; }
            set { _timepack.AcceptsBackSpaceKey = value; }
        }

        /// <summary>
        /// Gets or sets whether the combobox popup zone is visible or not
        /// This property is for internal use only. It has no effect - Please do not set it to true
        /// </summary>
        [Browsable(false)]
        public override bool ShowDropDown
        {
            // Always false, so the checkbox pack index computed in ShowCheckBox resolves through
            // ShowUpDown alone.
            get { return false; }
            set { }
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        [Bindable(true), DefaultValue(true), Category("Behavior")]
        public bool Checked
        {
            get
            {
                // When a checkbox pack is shown its field is the source of truth; _checked only
                // holds the state while no checkbox is displayed.
                FieldPack fpck = GetFieldPack(CheckBoxFieldPack.FieldPackName);
                if (fpck != null)
                {
                    CheckboxField chkbox = (CheckboxField)fpck.GetField(CheckboxField.CheckboxFieldName);
                    return chkbox.Checked;
                }
                return _checked;
            }
            set
            {
                // Compares against the effective state, not the field, so repeated sets raise no
                // events.
                if (Checked != value)
                {
                    _checked = value;

                    // In Nullify mode unchecking clears the value and checking restores the pack's
                    // previous value; the Value setter then re-enters Checked but finds it already
                    // equal.
                    if (CheckBoxMode == CheckBoxModes.Nullify)
                    {
                        if (_checked)
                            this.Value = _timepack.PreviousValue;
                        else
                            this.Value = null;
                    }

                    // The field is updated after the value so a displayed checkbox agrees with the
                    // state just stored.
                    FieldPack fpck = GetFieldPack(CheckBoxFieldPack.FieldPackName);
                    if (fpck != null)
                    {
                        CheckboxField chkbox = (CheckboxField)fpck.GetField(CheckboxField.CheckboxFieldName);
                        chkbox.Checked = value;
                    }

                    if (this._checkedChanged != null)
                        this._checkedChanged(this, EventArgs.Empty);

                    if (this._dataBindingsUpdated != null)
                        this._dataBindingsUpdated(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the behavior of CheckBox. Use this property only if you have check the property 'ShowCheckBox'
        /// The CheckBox function is supposed to be used to allow a user to enable or disable the capacity to fill
        /// a value in the control
        /// </summary>
        [Category("Behavior"), DefaultValue(FieldPackEditor.CheckBoxModes.Disable)]
        public FieldPackEditor.CheckBoxModes CheckBoxMode
        {
            get { return _checkboxModes; }
            set
            {
                if (_checkboxModes != value)
                {
                    _checkboxModes = value;

                    if (_checkboxModes == CheckBoxModes.Nullify)
                    {
                        if (Checked)
                        {
                            // Switching into Nullify brings value and check state into line:
                            // checked means a value, unchecked means null.
                            if (this.Value == null) Value = _timepack.PreviousValue;
                        }
                        else
                        {
                            if (this.Value != null) Value = null;
                        }
                    }

                    // The checkbox pack type depends on the mode (disabling or plain), so toggling
                    // visibility rebuilds it with the matching type; Begin/EndUpdate avoid drawing
                    // the intermediate layout.
                    if (ShowCheckBox) // Update the layout
                    {
                        BeginUpdate();
                        ShowCheckBox = false;
                        ShowCheckBox = true;
                        EndUpdate();
                    }

                }
            }
        }

        /// <summary>
        /// Gets or sets "checkbox" visibility. If checkbox is displayed, you can restrict value edition in checking
        /// or unchecking the checkbox
        /// </summary>
        [DefaultValue(false), Category("Appearance")]
        public override bool ShowCheckBox
        {
            get { return base.ShowCheckBox; }
            set
            {
                if (ShowCheckBox != value)
                {
                    // Handlers are detached before the pack is removed so the old pack no longer
                    // calls into this editor.
                    if (!value)
                    {
                        CheckBoxFieldPack checkpack = (CheckBoxFieldPack)GetFieldPack(CheckBoxFieldPack.FieldPackName);
                        checkpack.DataBindingsUpdated -= new EventHandler(checkpack_DataBindingsUpdated);
                        checkpack.CheckedChanged -= new EventHandler(pack_CheckedChanged);
                    }

                    if (value)
                    {
                        CheckBoxFieldPack pack;
                        if (CheckBoxMode == CheckBoxModes.Disable)
                            pack = new DisablingCheckBoxFieldPack();
                        else
                            pack = new CheckBoxFieldPack();
                        pack.DataBindingsUpdated += new EventHandler(checkpack_DataBindingsUpdated);
                        pack.CheckedChanged += new EventHandler(pack_CheckedChanged);
                        // The checkbox sits after the up-down pack when one is shown, otherwise
                        // first; removal below uses the same index, and the two must stay in step.
                        InsertFieldPack(pack, (ShowDropDown || ShowUpDown) ? 1 : 0);
                    }
                    else
                    {
                        RemoveFieldPack((ShowDropDown || ShowUpDown) ? 1 : 0);
                    }

                    base.ShowCheckBox = value;

                    // A newly created pack starts with its own check state; this reapplies the
                    // state kept in _checked so it survives the rebuild.
                    if (_checked != this.Checked)
                        this.Checked = _checked;
                }
            }
        }

        /// <summary>
        /// Gets or sets if field width are fixed to their maximum size of display or not.
	    /// !!! Not used for the moment
        /// </summary>
        [Browsable(false), DefaultValue(true), Category("Appearance")]
        public bool FixedWidth
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Gets or sets null string. This string representation will be used when timespan value is null
        /// </summary>
        [DefaultValue(""), Category("Appearance")]
        public string NullString
        {
            get { return _timepack.NullString; }
            set { _timepack.NullString = value; }
        }

        /// <summary>
        /// Gets or sets value in the current edition format. This property do not imply that
        /// timespan value will be converted to string !
        /// </summary>
        [RefreshProperties(RefreshProperties.All), Category("Data"), TypeConverter(typeof(SfpeTimeSpanConverter))]
        public object Value
        {
            get
            {
                if (_timepack == null)
                    return null;
                return _timepack.Value;
            }
            set
            {
                // Setting Value can re-enter through Checked and the pack's ValueChanged handler;
                // the flag drops those nested sets.
                if (this._valueSetReentrencyFlag) return;
                _valueSetReentrencyFlag = true;
                try
                {
                    object newValue = value;
                    // An empty string, the NullString text or DBNull all mean no value.
                    if ((value is string && (_timepack.NullString.Equals(value) || ((string)value).Length == 0)) ||
                        value == System.DBNull.Value)
                        newValue = null;
                    // Out-of-range TimeSpans and values of any other type are ignored without
                    // error, leaving the current value unchanged.
                    if ((newValue is TimeSpan && (TimeSpan)newValue >= this.MinDuration && (TimeSpan)newValue <= this.MaxDuration) ||
                        newValue == null || newValue == System.DBNull.Value)
                    {
                        // A reference comparison on boxed values, so an equal TimeSpan still gets
                        // assigned.
                        if (newValue != this._timepack.Value)
                        {
                            // If checkbox mode is nullify, the check box value accordingly modified
                            if (CheckBoxMode == CheckBoxModes.Nullify)
                            {
                                if (newValue == null && Checked) Checked = false;
                                else if (newValue != null)
                                {
                                    if (!Checked) Checked = true;
                                }
                            }

                            // Focus moves to the first editable field only when the value switches
                            // between null and non-null, since the field layout differs between
                            // those states.
                            bool wasNull = _timepack.IsNull;
                            _timepack.Value = newValue;
                            if ((wasNull == true && !_timepack.IsNull) || (wasNull == false && _timepack.IsNull))
                                this.SelectFirstEditableField();
                        }
                    }
                }
                finally
                {
                    _valueSetReentrencyFlag = false;
                }
            }
        }

        /// <summary>
        /// Text in the current edition format
        /// </summary>
        [Category("Data")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), RefreshProperties(RefreshProperties.All)]
        public override string Text
        {
            get
            {
                return this.GetText();
            }
            set
            {
                try
                {
                    // Parse errors are swallowed, so invalid text leaves the value unchanged;
                    // out-of-range results are dropped by the Value setter.
                    if (value == null || value.Length == 0 || value.Equals(this.NullString))
                    {
                        Value = null;
                    }
                    else
                        Value = _timepack.Parse(value);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Gets or sets minimum time duration
        /// </summary>
        [TypeConverter(typeof(SfpeTimeSpanConverter)), Category("Data")]
        public TimeSpan MinDuration
        {
            get { return (TimeSpan)_timepack.MinValue; }
            set
            {
                // The null check forces the first assignment from the constructor even when it
                // equals the default.
                if (_timepack.MinValue == null || value != MinDuration)
                {
                    _timepack.MinValue = value;
                    // Raising the minimum clamps a current value that falls below it.
                    if (Value != null)
                        if ((TimeSpan)Value < MinDuration) Value = MinDuration;

                    this.RecalcLayout();                    
                }
            }
        }

        /// <summary>
        /// Gets or sets maximum time duration
        /// </summary>
        [Category("Data"), TypeConverter(typeof(SfpeTimeSpanConverter))]
        public TimeSpan MaxDuration
        {
            get { return (TimeSpan)_timepack.MaxValue; }
            set
            {
                // Zero is taken as no upper limit, so a maximum of exactly zero cannot be set.
                if (value == TimeSpan.Zero) value = TimeSpan.MaxValue;
                if (_timepack.MaxValue == null || value != MaxDuration)
                {
                    _timepack.MaxValue = value;
                    if (Value != null)
                        if ((TimeSpan)Value > MaxDuration) Value = MaxDuration;
                    // Fields are rebuilt because the maximum decides the field layout; the minimum
                    // setter does not rebuild.
                    _timepack.RecreateFields();
                    this.RecalcLayout();
                }
            }
        }

        #endregion

        #region Virtual overrides

        #region Event handling

        /// <summary>
        /// OnValueChanged event. Raise the 'ValueChanged' event of this object
        /// </summary>
        /// <param name="fieldPack">source fieldPack</param>
        /// <param name="eventargs">event args</param>
        protected virtual void OnValueChanged(FieldPack fieldPack, EventArgs eventargs)
        {
            // The sender passed on is the source field pack, not this editor.
            if (this._valueChanged != null)
                this._valueChanged(fieldPack, eventargs);
        }

        #endregion

        #endregion

        #region Event handlers

        private void _timepack_ValueChanged(object sender, EventArgs e)
        {
            if (CheckBoxMode == CheckBoxModes.Nullify)
            {
                CheckBoxFieldPack pack = (CheckBoxFieldPack)GetFieldPack(CheckBoxFieldPack.FieldPackName);
                // The check-changed handler is detached while Checked is synced, so the pack's
                // event does not set Value again from inside a value change.
                if (pack != null) pack.CheckedChanged -= new EventHandler(pack_CheckedChanged);
                this.Checked = !_timepack.IsNull;
                if (pack != null) pack.CheckedChanged += new EventHandler(pack_CheckedChanged);
            }

            OnValueChanged((FieldPack)sender, e);
        }

        private void _timepack_CustomFormatChanged(object sender, EventArgs e)
        {
            // CreateGraphics needs a window handle; fields are repositioned because a new pattern
            // changes their number and widths.
            Graphics g = this.CreateGraphics();
            try
            {
                this.RepositionFields(g);
            }
            finally
            {
                if (g != null) g.Dispose();
            }
            this.SelectFirstEditableField();
            this.CalculateHorizontalOffset();
        }

        /// <summary>
        /// OnDataBindingsUpdated event. Raise the 'DataBindingsUpdated' event of this object
        /// </summary>
        /// <param name="fieldPack">source fieldPack</param>
        /// <param name="eventargs">event args</param>
        protected virtual void OnDataBindingsUpdated(FieldPack fieldPack, EventArgs eventargs)
        {
            if (_dataBindingsUpdated != null)
                _dataBindingsUpdated(fieldPack, eventargs);
        }

        void checkpack_DataBindingsUpdated(object sender, EventArgs e)
        {
            OnDataBindingsUpdated((FieldPack)sender, e);
        }

        void pack_CheckedChanged(object sender, EventArgs e)
        {
            // Pack events raised by user clicks update _checked directly; in Nullify mode they
            // then clear or restore the value.
            _checked = (bool)((CheckBoxFieldPack)sender).Value;
            if (CheckBoxMode == CheckBoxModes.Nullify)
            {
                if (_checked) this.Value = _timepack.PreviousValue;
                else this.Value = null;
            }
            if (_checkedChanged != null)
                _checkedChanged(sender, EventArgs.Empty);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets text in the current edition format
        /// </summary>
        /// <returns></returns>
        public override string GetText()
        {
            // A null value gives an empty string here, not NullString.
            if (Value == null) return "";

            return base.GetText();
        }

        #endregion

        #region Enumerations

        /// <summary>
        /// Current format
        /// </summary>
        public enum TimeSpanEditorFormat
        {
            /// <summary>
            /// Timespan converter equivalent format :
            /// d.hh:mm:ss
            /// </summary>
            TimeSpanConverter = 0, 

            /// <summary>
            /// Custom format
            /// </summary>
            Custom = 1
        };

        #endregion
    }

}
