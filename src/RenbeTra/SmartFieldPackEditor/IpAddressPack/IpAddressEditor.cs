using System;
using System.Text;
using System.ComponentModel;
using System.Text.RegularExpressions;
using RenbeTra.SmartFieldPackEditor.IpAddress;
using System.Reflection;
using Support;

namespace RenbeTra.SmartFieldPackEditor.IpAddressPack
{
    /// <summary>
    /// Provides a FieldPack, the IpAddrSegment, which enables the user to enter an IP address.
    /// By default the address looks like '0.0.0.0' (only when the address is null no punctuation is visible).
    /// The complete address can be set or read by using the Value property (uint-type).
    /// Only the currently active field can be set or read by using the FieldValue property or setting the Text property.
    /// Formatting of the numeric values can be changed by using the NumericFormat property.
    /// Navigation through the different segments of the IP address can be changed by using the dot ('.') key and arrow keys.
    /// For users who are familiar with requesting the IP address in hexadecimal format, it is possible to change this by setting
    /// the NumericFormat property. When switching from one format to the other, this doesn't mean that the numeric address is
    /// beeing displayed in that format.
    /// By implementing the FieldChanged, FieldFinished and InvalidReceived and an associated event handler it is also possible
    /// to implement address checking.
    /// </summary>
    [LicenseProvider(typeof(DataGridViewDateTimePickerLicenseProvider))]
    public class IpAddressEditor : FieldPackEditor
    {
        private IpAddrSegmentFieldPack ipAddressPack;
        private bool textWasSet = false;
        private bool isSettingValue = false;
        private bool isSettingText = false;
        /// <summary>
        /// Constructs an instance of type IpAddressEditor
        /// </summary>
        public IpAddressEditor()
        {
            this.ipAddressPack = new IpAddrSegmentFieldPack();
            this.AddFieldPack(this.ipAddressPack);
            // Subscribing before the initial assignment lets the change handler run for it, so
            // Text is in step from the start.
            this.ipAddressPack.ValueChanged += new EventHandler(OnIpAddressPackValueChanged);
            this.Value = 0;
        }

        /// <summary>
        /// When this property is set to true, the segment ranges are given and can't be changed. Therefore every
        /// segment has an 'unchangeable' width. Example: Unknown fields will be displayed by their format character set, if the
        /// MinValue property is set to '1' and the MaxValue property is set to '11111', then the underscore character has to be
        /// replaced 5 times. When this property is set to false, the underscore characters will be displayed and will be replaced
        /// until a character is entered.
        /// </summary>
        [DefaultValue(true), Category("Appearance")]
        public bool FixedWidth
        {
            get { return this.ipAddressPack.FixedWidth; }
            set { this.ipAddressPack.FixedWidth = value; }
        }

        private string nullString = "";
        /// <summary>
        /// Will return or set the null-string. Is a string that will be displayed when the value is null.
        /// </summary>
        [Category("Appearance"), DefaultValue("")]
        public string NullString
        {
            get { return nullString; }
            // The pack keeps its own copy because the Value setter compares incoming strings
            // against the pack's NullString.
            set { nullString = value; this.ipAddressPack.NullString = nullString; }
        }

        /// <summary>
        /// Indicates if the delete key has to be accepted when hit. When set to false, the delete key is rejected.
        /// </summary>
        [DefaultValue(false), Category("Behavior")]
        public bool AcceptsDeleteKey
        {
            get { return ipAddressPack.AcceptsDeleteKey; }
            set { ipAddressPack.AcceptsDeleteKey = value; }
        }

        /// <summary>
        /// Indicates if the backspace key has to be accepted when hit. When set to false, the backspace key is rejected.
        /// </summary>
        [DefaultValue(false), Category("Behavior")]
        public bool AcceptsBackSpaceKey
        {
            get { return ipAddressPack.AcceptsBackSpaceKey; }
            set { ipAddressPack.AcceptsBackSpaceKey = value; }
        }

        /// <summary>
        /// The value of the IP address; null when no address is set.
        /// </summary>
        [RefreshProperties(RefreshProperties.All), Category("Data")]
        [TypeConverter(typeof(IpAddressValueConverter))]
        public object Value
        {
            get { return ipAddressPack.Value; }
            set
            {
                // Setting the pack value raises ValueChanged and refreshes Text; this guard stops
                // a nested set of Value from running again mid-assignment.
                if (this.isSettingValue)
                    return;
                this.isSettingValue = true;
                try
                {
                    object newValue = value;
                    // An empty string, the null-string or DBNull all mean "no address" and are
                    // stored as null.
                    if (value is string) {
                        if (this.ipAddressPack.NullString.Equals(value) || (value as string).Length == 0)
                            newValue = null;
                    }
                    else if (value == System.DBNull.Value)
                        newValue = null;

                    // The pack is only assigned when nullness flips or the value differs, so an
                    // unchanged value raises no change events.
                    if ((null == newValue && !ipAddressPack.IsNull) ||
                        (null != newValue && ipAddressPack.IsNull) ||
                        (null != newValue && !newValue.Equals(ipAddressPack.Value)))
                    {
                        bool wasNull = ipAddressPack.IsNull;
                        ipAddressPack.Value = newValue;
                        // Only a switch between null and non-null moves the caret back to the
                        // first editable field; ordinary edits keep the current field.
                        if ((wasNull && !ipAddressPack.IsNull) ||
                            (!wasNull && ipAddressPack.IsNull))
                            this.SelectFirstEditableField();
                    }
                }
                finally
                {
                    this.isSettingValue = false;
                }
            }
        }

        /// <summary>
        /// Value is never written by the designer; Text is persisted instead, and only after it has
        /// been set explicitly.
        /// </summary>
        private bool ShouldSerializeValue()
        {
            return false;
        }

        private bool ShouldSerializeText()
        {
            return this.textWasSet;
        }

        private System.EventHandler valueChanged;
        /// <summary>
        /// Called when the value changed, either by the Text property or the Value property.
        /// </summary>
        public event System.EventHandler ValueChanged
        {
            add { this.valueChanged += value; }
            remove { this.valueChanged -= value; }
        }

        /// <summary>
        /// Will return the text representation of the active field
        /// </summary>
        /// <returns>The text representation of the active field.</returns>
        public override string GetText()
        {
            // A null address yields an empty string instead of the field texts.
            if (Value == null)
                return "";
            return base.GetText();
        }

        /// <summary>
        /// Determines if this event may be handled. If so the event is passed to a coupled event handler
        /// </summary>
        /// <param name="fieldPack">The fieldpack involved in the event.</param>
        /// <param name="eventargs">The event arguments.</param>
        protected virtual void OnValueChanged(FieldPack fieldPack, System.EventArgs eventargs)
        {
            // base.Text is used so the overridden setter does not parse the text again, and it is
            // set before handlers run so they see the new text.
            base.Text = this.GetText();
            if (this.valueChanged != null)
                this.valueChanged(fieldPack, eventargs);
        }

        private void OnIpAddressPackValueChanged(object sender, EventArgs e)
        {
            this.OnValueChanged((FieldPack)sender, e);
        }

        [Category("Data"), RefreshProperties(RefreshProperties.All)]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                if (this.isSettingText)
                    return;
                this.isSettingText = true;
                try
                {
                    // An empty string or the null-string clears the address.
                    if (value.Length == 0 || value.Equals(this.NullString)) {
                        Value = null;
                        base.Text = value;
                        if (!this.isSettingValue)
                            this.textWasSet = true;
                    }
                    Regex addressRegex = new Regex(StringTable.GetString(0x892));
                    System.Text.RegularExpressions.MatchCollection matches = addressRegex.Matches(value);
                    // Anything other than exactly one match clears the address.
                    if (matches.Count == 1)
                    {
                        // Groups 1 to 4 each fill one byte, with group 1 as the most significant,
                        // so groups 10, 0, 0, 1 give 0x0A000001. Convert.ToUInt32 throws on a
                        // group that is not a valid number.
                        uint address = 0;
                        address += Convert.ToUInt32(matches[0].Groups[1].Value) << 24;
                        address += Convert.ToUInt32(matches[0].Groups[2].Value) << 16;
                        address += Convert.ToUInt32(matches[0].Groups[3].Value) << 8;
                        address += Convert.ToUInt32(matches[0].Groups[4].Value);
                        this.Value = address;
                        base.Text = value;
                    }
                    else Value = null;
                    // textWasSet is only raised for text set directly, not for text written while
                    // Value is being assigned.
                    if (!this.isSettingValue)
                        this.textWasSet = true;
                }
                finally
                {
                    this.isSettingText = false;
                }
            }
        }

        /// <summary>
        /// Sets the range of a segment, the fieldNumber represents the segment's location, (so fieldNumber = 0 refers to the first segment).
        /// </summary>
        /// <param name="fieldNumber">The location of the segment</param>
        /// <param name="minValue">The minimum value in the specified range.</param>
        /// <param name="maxValue">The maximum value in the specified range.</param>
        [CLSCompliant(false)]
        public void SetFieldRange(int fieldNumber, uint minValue, uint maxValue)
        {
            // Field names are 1-based, so fieldNumber 0 maps to SegmentPrefix + "1". An
            // out-of-range fieldNumber finds no such field.
            NumericField field = (NumericField)this.ipAddressPack.GetField(FieldNames.SegmentPrefix + (fieldNumber + 1));
            uint fieldValue = Convert.ToUInt32(field.Value);
            // The range is only applied when the field's current value lies inside it; otherwise
            // the call changes nothing and reports nothing.
            if (fieldValue >= minValue && fieldValue <= maxValue)
            {
                field.MinValue = (int)minValue;
                field.MaxValue = (int)maxValue;
            }
        }

        /// <summary>
        /// Sets the IP address, field by field. So the field0 refers to the first segment and field 3 refers to the third segment of the IP address.
        /// </summary>
        /// <param name="field0">The value of the first field.</param>
        /// <param name="field1">The value of the second field.</param>
        /// <param name="field2">The value of the third field.</param>
        /// <param name="field3">The value of the fourth field</param>
        public void SetAddress(byte field0, byte field1, byte field2, byte field3)
        {
            // Each byte is shifted into place, with field0 as the most significant, so 192, 168,
            // 0, 1 give 0xC0A80001.
            uint address = 0;
            address += (uint)field0 << 24;
            address += (uint)field1 << 16;
            address += (uint)field2 << 8;
            address += (uint)field3;
            this.SetAddress(address);
        }

        /// <summary>
        /// Will set the address to the value given. When the address is '255.255.255.255' the given value must be 0xFFFFFFFF (as UInt32).
        /// </summary>
        /// <param name="value">The value of the complete address (type UInt32).</param>
        [CLSCompliant(false)]
        public void SetAddress(uint value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Will get the address as UInt32 value.
        /// </summary>
        /// <returns>Returns the current address, 0 when no address is set.</returns>
        [CLSCompliant(false)]
        public uint GetAddress()
        {
            return Convert.ToUInt32(this.Value);
        }

        /// <summary>
        /// Will retreive the address (32-bit depth) and will place a n 8-bit IP field (e.g. '255' into the four parameters passed).
        /// </summary>
        /// <param name="field0">Reference to the first (8-bit) segment of the address.</param>
        /// <param name="field1">Reference to the second (8-bit) segment of the address.</param>
        /// <param name="field2">Reference to the third (8-bit) segment of the address.</param>
        /// <param name="field3">Reference to the fourth (8-bit) segment of the address.</param>
        public void GetAddress(out byte field0, out byte field1, out byte field2, out byte field3)
        {
            uint address = this.GetAddress();
            // Each byte is masked out and shifted down, so 0xC0A80001 gives 192, 168, 0, 1.
            field0 = (byte)((address & 0xFF000000) >> 24);
            field1 = (byte)((address & 0x00FF0000) >> 16);
            field2 = (byte)((address & 0x0000FF00) >> 8);
            field3 = (byte)((address & 0x000000FF));
        }

        /// <summary>
        /// This method is not supported, because it isn't possible to clear an IP address fields. Use SetAddress method to set all fields to '0'
        /// </summary>
        public void ClearAddress()
        {
            throw new NotSupportedException();
        }
    }
}
