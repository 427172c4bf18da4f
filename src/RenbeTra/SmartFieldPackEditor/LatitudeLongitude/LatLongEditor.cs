/*
 * Edits a latitude and a longitude as separate field packs inside one FieldPackEditor, with either
 * or both shown. Every setting and both values are kept in private fields. Setters forward them to
 * a live pack when one exists, and FixPropertiesInit rebuilds the packs from those fields whenever
 * a visibility changes or initialization ends, except between BeginInit and EndInit, where
 * rebuilding is put off. Edits come back through each pack's ValueChanged handler, which stores
 * the value, refreshes Text and raises LatitudeChanged or LongitudeChanged. Values set from code
 * pass through the Latitude and Longitude setters, which normalise them first.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
namespace RenbeTra.SmartFieldPackEditor.LatitudeLongitude
{
    [LicenseProvider(typeof(Support.DataGridViewDateTimePickerLicenseProvider))]
    public class LatLongEditor : FieldPackEditor, System.ComponentModel.ISupportInitialize
    {
        private LatitudeFieldPack mLatFP;
        private LongitudeFieldPack mLongFP;
        /// <summary>
        /// Set while the matching Latitude or Longitude setter runs; any assignment to that
        /// property made before the setter returns is dropped.
        /// </summary>
        private Boolean mLockLatitudeRecursion;
        private Boolean mLockLongitudeRecursion;
        public LatLongEditor()
        {
        }
        public event EventHandler LatitudeChanged;
        public event EventHandler LongitudeChanged;
        #region ISupportInitialize Members
        public override void BeginInit()
        {
            // While this flag is set, FixPropertiesInit returns at once, so visibility changes
            // during initialization build nothing. EndInit clears the flag before calling
            // FixPropertiesInit, because the other order would skip the rebuild.
            mWaitInitialising = true;
            base.BeginInit();
        }
        public override void EndInit()
        {
            mWaitInitialising = false;
            FixPropertiesInit();
            base.EndInit();
        }
        #endregion
        #region Latitude
        [Category("Appearance"), DefaultValue(false)]        
        public Boolean LatitudeVisibility
        {
            get { return mLatitudeVisibility; }
            set
            {
                // Returns early when the request matches whether a pack exists now, not the stored
                // flag, so hiding with no pack or showing with a pack does nothing. During
                // initialization no pack exists, so showing is stored and applied at EndInit.
                if ((mLatFP == null && value == false) || (mLatFP != null && value != false))
                    return;
                mLatitudeVisibility = value;
                FixPropertiesInit();                
                Latitude = mLatitude;
            }
        }
        [Category("Appearance"), DefaultValue("")]        
        public String LatitudeNullString
        {
            get { return mLatituteNullString; }
            set            
            {
                // Refresh repaints at once, since a changed null string can alter what a null pack
                // displays.
                if (mLatFP != null)                
                    mLatFP.NullString = value;
                mLatituteNullString = value;                
                Refresh();
            }
        }
        [Category("Behavior"), DefaultValue(false)]
        public Boolean LatitudeAcceptsDeleteKey
        {
            get
            {
                return mLatitudeAcceptsDeleteKey;
            }
            set
            {
                // Stored first and copied to the pack only if one exists; FixPropertiesInit
                // applies it to any pack built later.
                mLatitudeAcceptsDeleteKey = value;
                if (mLatFP != null)
                    mLatFP.AcceptsDeleteKey = mLatitudeAcceptsDeleteKey;
            }
        }
        [Category("Behavior"), DefaultValue(false)]
        public Boolean LatitudeAcceptsBackSpaceKey
        {
            get
            {
                return mLatitudeAcceptsBackspaceKey;
            }
            set
            {
                mLatitudeAcceptsBackspaceKey = value;
                if (mLatFP != null)
                    mLatFP.AcceptsBackSpaceKey = mLatitudeAcceptsBackspaceKey;
            }
        }
        [Category("Appearance"), DefaultValue(0)]        
        public Int32 LatitudePrecision
        {
            get { return mLatitudePrecision; }
            set            
            {
                // Accepts 0 to 4 inclusive; 5 or -1 throws before anything is stored.
                if (value > 4 || value < 0)
                    throw new System.ArgumentException(RenbeTra.SmartFieldPackEditor.Resources.MaxOrMinValue);
                mLatitudePrecision = value;
                if (mLatFP != null)
                    mLatFP.Precision = mLatitudePrecision;
            }
        }        
        #endregion Latitude
        #region Longitude
        [Category("Appearance"), DefaultValue(false)]
        public Boolean LongitudeVisibility
        {
            get { return mLongitudeVisibility; }
            set
            {
                // Same early return as LatitudeVisibility, tested against the longitude pack.
                if ((mLongFP == null && value == false) || (mLongFP != null && value != false))
                    return; 
                mLongitudeVisibility = value;
                FixPropertiesInit();
                Longitude = mLongitude;
            }
        }        
        [Category("Appearance"), DefaultValue("")]
        public String LongitudeNullString
        {
            get { return mLongitudeNullString; }
            set
            {
                if (mLongFP != null)
                    mLongFP.NullString = value;
                mLongitudeNullString = value;
                Refresh();
            }
        }
        [Category("Behavior"), DefaultValue(false)]
        public Boolean LongitudeAcceptsDeleteKey
        {
            get
            {
                return mLongitudeAcceptsDeleteKey;
            }
            set
            {
                mLongitudeAcceptsDeleteKey = value;
                if (mLongFP != null)
                    mLongFP.AcceptsDeleteKey = mLongitudeAcceptsDeleteKey;
            }
        }
        [Category("Behavior"), DefaultValue(false)]
        public Boolean LongitudeAcceptsBackSpaceKey
        {
            get
            {
                return mLongitudeAcceptsBackspaceKey;
            }
            set
            {
                mLongitudeAcceptsBackspaceKey = value;
                if (mLongFP != null)
                    mLongFP.AcceptsBackSpaceKey = mLongitudeAcceptsBackspaceKey;
            }
        }
        [Category("Appearance"), DefaultValue(0)]
        public Int32 LongitudePrecision
        {
            get { return mLongitudePrecision; }
            set
            {
                // Same 0 to 4 range as LatitudePrecision.
                if (value > 4 || value < 0)
                    throw new System.ArgumentException(RenbeTra.SmartFieldPackEditor.Resources.MaxOrMinValue);                
                mLongitudePrecision = value;
                if (mLongFP != null)
                    mLongFP.Precision = mLongitudePrecision;
            }
        }
        #endregion Longitude
        public enum VisibleFieldsMode { DegMinSec, DegMin, Deg };
        [Category("Appearance"), DefaultValue(VisibleFieldsMode.DegMinSec)]
        public VisibleFieldsMode VisibleFields
        {
            get { return mVisibleFields; }
            set
            {
                // Only a change is applied, and both packs get the same mode; the packs are not
                // rebuilt.
                if (mVisibleFields != value)
                {
                    mVisibleFields = value;
                    if (mLongFP != null)
                        mLongFP.VisibleFields = mVisibleFields;
                    if (mLatFP != null)
                        mLatFP.VisibleFields = mVisibleFields;

                }
            }
        }
        private Boolean mLatitudeVisibility;
        private Boolean mLongitudeVisibility;
        private Boolean mWaitInitialising;        
        private void FixPropertiesInit()
        {
            if (mWaitInitialising)
                return;
            // With ShowUpDown, the pack at index 0 is kept and every later one is removed; a Count
            // of 4 removes index 1 three times.
            Int32 StartIndex = ( this.ShowUpDown ? 1 : 0);
            while (this.Count > StartIndex)
                this.RemoveFieldPack(StartIndex);            
            // Cleared so the property setters stop forwarding into removed packs when the matching
            // visibility is off.
            mLatFP = null;
            mLongFP = null;                    
            if (mLatitudeVisibility)
            {
                // The new pack gets the stored precision, value, null string and key settings, so
                // properties set while it was absent still apply.
                mLatFP = new LatitudeFieldPack(mVisibleFields, mLatitudePrecision);
                this.AddFieldPack(mLatFP);
                mLatFP.ValueChanged += new EventHandler(mLatFP_ValueChanged);
                mLatFP.FixedWidth = false;
                mLatFP.Value = mLatitude;
                mLatFP.NullString = this.LatitudeNullString;
                mLatFP.AcceptsDeleteKey = mLatitudeAcceptsDeleteKey;
                mLatFP.AcceptsBackSpaceKey = mLatitudeAcceptsBackspaceKey;
                mLatFP.SeparatorWidth = 0;
            }
            if (mLongitudeVisibility)
            {
                // When both are shown, a value-less pack holding one static space sits between
                // them, giving the order latitude, space, longitude.
                if (mLatitudeVisibility)
                {
                    FieldPack fp = new FieldPack();
                    base.AddFieldPack(fp);
                    fp.IsValued = false;
                    fp.IsNull = false;
                    fp.AddField(new StaticField(" "));
                    fp.SeparatorWidth = 0;
                    fp.FieldSeparatorWidth = 0;
                }
                mLongFP = new LongitudeFieldPack(mVisibleFields, mLongitudePrecision);
                this.AddFieldPack(mLongFP);
                mLongFP.ValueChanged += new EventHandler(mLongFP_ValueChanged);
                mLongFP.FixedWidth = false;
                mLongFP.Value = mLongitude;
                mLongFP.NullString = this.LongitudeNullString;
                mLongFP.AcceptsDeleteKey = mLongitudeAcceptsDeleteKey;
                mLongFP.AcceptsBackSpaceKey = mLongitudeAcceptsBackspaceKey;
            }
        }
        void mLongFP_ValueChanged(object sender, EventArgs e)
        {
            // The value is read from the sending pack and stored, so it survives a later rebuild
            // or hiding of the pack.
            mLongitude = ((FieldPack)sender).Value;
            OnLongitudeChanged((FieldPack)sender, e);
        }
        protected virtual void OnLongitudeChanged(FieldPack fieldPack,  EventArgs eventargs)
        {
            // Text is rebuilt before the event is raised, so handlers read the current text. The
            // event's sender is the field pack, not the editor.
            base.Text = this.GetText();
            if (LongitudeChanged != null)
                LongitudeChanged(fieldPack, eventargs);
        }
        void mLatFP_ValueChanged(object sender, EventArgs e)
        {
            // Same steps as the longitude handler, for the latitude pack.
            mLatitude = ((FieldPack)sender).Value;
            OnLatitudeChanged( (FieldPack)sender, e);
        }
        protected virtual void OnLatitudeChanged(FieldPack fieldPack, EventArgs eventargs)
        {
            base.Text = this.GetText();
            if (LatitudeChanged != null)
                LatitudeChanged(fieldPack, eventargs);
        }
        /// <summary>
        /// Shown read-only and not serialized by the designer, since the change handlers rebuild it
        /// from GetText.
        /// </summary>
        [Category("Data")]
        [RefreshProperties(RefreshProperties.All)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [ReadOnly(true)]
        public override String Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }
        /// <summary>
        /// Boxed decimal zero, matching the DefaultValue attributes; typed as object so it can also
        /// hold null or a converted value.
        /// </summary>
        private object mLatitude = (Decimal)0;
        private object mLongitude = (Decimal)0;
        private String mLatituteNullString = "";
        private String mLongitudeNullString = "";
        
        private Boolean mLatitudeAcceptsDeleteKey;
        private Boolean mLatitudeAcceptsBackspaceKey;
        private Int32 mLatitudePrecision;
        private Boolean mLongitudeAcceptsDeleteKey;
        private Boolean mLongitudeAcceptsBackspaceKey;
        private Int32 mLongitudePrecision;
        private VisibleFieldsMode mVisibleFields;

        [DefaultValue(typeof(decimal), "0")]        
        [Category("Data")]
        [TypeConverter(typeof(LatLongConverter))]
        public object Latitude
        {
            get
            {                
                return mLatFP == null ? mLatitude : mLatFP.Value;
            }
            set
            {
                if (mLockLatitudeRecursion)
                    return;
                mLockLatitudeRecursion = true;
                try
                {
                    {
                        Object newValue = value;
                        // Values that are not IConvertible are turned into Decimal when their type
                        // converter allows it; otherwise they pass through unchanged.
                        if (newValue != null && !(newValue is IConvertible))
                        {
                            TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(newValue);
                            if (tc.CanConvertTo(typeof(Decimal)))
                                newValue = tc.ConvertTo(newValue, typeof(Decimal));
                        }
                        // An empty string and DBNull always become null. A string equal to the
                        // pack's NullString does too, but only while the pack exists; with
                        // NullString "N/A", assigning "N/A" stores null.
                        if ((newValue is String && ((mLatFP != null && mLatFP.NullString.Equals(newValue)) || (newValue as String).Length == 0)) || newValue == System.DBNull.Value)
                            newValue = null;
                        // Stored before the pack check so the value is kept even when no pack
                        // exists.
                        mLatitude = newValue;
                        // The pack is written only when nullness differs or Equals fails. Equals
                        // also compares boxed types, so a boxed int 5 is written again over a pack
                        // holding decimal 5.
                        if (mLatFP != null &&
                            ((newValue == null && !mLatFP.IsNull) ||
                            (newValue != null && mLatFP.IsNull) ||
                            (newValue != null && !newValue.Equals(mLatFP.Value))))
                        {
                            Boolean wasNull = mLatFP.IsNull;
                            mLatFP.Value = newValue;
                            // When the pack switches between null and not null, the first editable
                            // field gets the selection.
                            if (wasNull && !mLatFP.IsNull || !wasNull && mLatFP.IsNull)
                                SelectFirstEditableField();
                        }
                    }
                }
                finally
                {
                    // Released in finally so an exception from the pack does not leave later
                    // assignments ignored.
                    mLockLatitudeRecursion = false;
                }
            }
        }        
        
        [DefaultValue(typeof(decimal), "0")]
        [Category("Data")]
        [TypeConverter(typeof(LatLongConverter))]
        public object Longitude
        {
            get
            {
                return mLongFP == null ? mLongitude : mLongFP.Value;
            }
            set
            {
                // Same steps as the Latitude setter: drop nested assignments, convert values that
                // are not IConvertible, map empty strings, NullString and DBNull to null, store,
                // and then write the pack only when its nullness or value differs.
                if (mLockLongitudeRecursion)
                    return;
                mLockLongitudeRecursion = true;
                try
                {
                    {                        
                        Object newValue = value;
                        if (newValue != null && !(newValue is IConvertible))
                        {
                            TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(newValue);
                            if (tc.CanConvertTo(typeof(Decimal)))
                                newValue = tc.ConvertTo(newValue, typeof(Decimal));
                        }
                        if ((newValue is String && ((mLongFP != null && mLongFP.NullString.Equals(newValue)) || (newValue as String).Length == 0)) || newValue == System.DBNull.Value)
                            newValue = null;
                        mLongitude = newValue;
                        if (mLongFP != null &&
                            ((newValue == null && !mLongFP.IsNull) ||
                            (newValue != null && mLongFP.IsNull) ||
                            (newValue != null && !newValue.Equals(mLongFP.Value))))
                        {
                            Boolean wasNull = mLongFP.IsNull;
                            mLongFP.Value = newValue;
                            if (wasNull && !mLongFP.IsNull || !wasNull && mLongFP.IsNull)
                                SelectFirstEditableField();
                        }
                    }
                }
                finally
                {
                    mLockLongitudeRecursion = false;
                }
            }
        }        
    }
}
