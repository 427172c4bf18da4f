/*
 * A Windows Forms date editor built on FieldPackEditor, in which one DateTimeFieldPack holds the
 * date, its allowed range, its format string and its null display. Value, Text, MinDate, MaxDate,
 * Format and CustomFormat all read and write through that pack. The Value setter turns null-like
 * input into null, rejects dates outside the range, and keeps an optional checkbox field pack in
 * step when CheckBoxMode is Nullify. Changes made inside the pack come back through
 * OnDateTimeFieldPackValueChanged, which syncs Checked and rebuilds base.Text before ValueChanged
 * is raised. The calendar appearance settings are only stored here and are copied onto the
 * dropdown MonthCalendar in InitDropDownContent.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using System.Reflection;
using Support;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	/// <summary>
	/// Functions exactly like the Microsoft DateTimePicker control.
	/// </summary>
	[LicenseProvider(typeof(DataGridViewDateTimePickerLicenseProvider))]
	public class DateTimePicker : FieldPackEditor
	{
    #region Fields, Event

    /// <summary>
    /// The single field pack that owns the date, MinValue/MaxValue, the active format string and
    /// the null string; most properties below simply delegate to it, so it must exist before any of
    /// them is used.
    /// </summary>
    private DateTimeFieldPack dateTimeFieldPack;
    /// <summary>
    /// Re-entrancy guard for the Value setter. While a value is being applied, any nested Value
    /// assignment returns at once. Such assignments come from Checked, from the checkbox handler in
    /// Nullify mode, or from field pack events.
    /// </summary>
    private bool settingValue;
    /// <summary>
    /// Backing field for CheckBoxMode. Nullify ties the checkbox to a null Value, and Disable makes
    /// ShowCheckBox create a DisablingCheckBoxFieldPack instead of a plain CheckBoxFieldPack.
    /// </summary>
    private FieldPackEditor.CheckBoxModes cb_mode;
    private bool showCalendarTodayButton;
    private bool showCalendarClearButton;
    /// <summary>
    /// True between OnDropDown and OnCloseUp; it is exposed read-only as IsDroppedDown.
    /// </summary>
    private bool droppedDown;

    // MonthCalendar props
    private System.Drawing.Font calendarFont = null;
    /// <summary>
    /// The calendar settings from here down are not applied to this control; InitDropDownContent
    /// copies them onto the MonthCalendar dropdown content.
    /// </summary>
    private Color calendarForeColor = DefaultForeColor;
    private Color calendarMonthBackground = SystemColors.Window;
    private Color calendarTitleBackColor = SystemColors.ActiveCaption;
    private Color calendarTitleForeColor = SystemColors.ActiveCaptionText;
    private Color calendarTrailingForeColor = SystemColors.GrayText;
    private Color calendarTextColor = SystemColors.HighlightText;
    private Color calendarHighLightColor = SystemColors.Highlight;
    private Color calendarTodayRectColor = Color.Red;
    private Color calendarDayNamesForeColor = SystemColors.WindowText;
    /// <summary>
    /// Set whenever the Value setter accepts a value. That includes the clamping done by MinDate
    /// and MaxDate. ShouldSerializeValue returns this flag, so the designer writes Value only after
    /// such an assignment.
    /// </summary>
    private bool _isValueSet = false;
    /// <summary>
    /// Remembered checked state. Checked falls back to it when no checkbox field pack is present,
    /// and ShowCheckBox reapplies it to a newly created pack.
    /// </summary>
    private bool _checked = true;

    /// <summary>
    /// The text the Value and Text setters accept as meaning null; it is also pushed into the field
    /// pack for display.
    /// </summary>
    private string nullString = "";

    private DateTimePickerFormat format = DateTimePickerFormat.Long;

    /// <summary>
    /// Used only while Format is Custom; otherwise it is kept here until Format switches to Custom.
    /// </summary>
    private string customFormat = "D";

    private string todayLabel = "Today";
    private string clearLabel = "Clear";

    public delegate void CalendarValueChangingEventHandler(object sender, ValueChangingEventArgs e);    
    
		#endregion

    #region Constructors

    public DateTimePicker()
      : base()
		{
			// Create and add a field pack
			
			// Date Time field
      dateTimeFieldPack = new DateTimeFieldPack(CustomFormat);
			// The date pack is added first, so a checkbox pack inserted later lands at a position
			// counted from it and from the dropdown part.
			this.AddFieldPack(dateTimeFieldPack);
			dateTimeFieldPack.FieldSeparatorWidth = 0;
			// Value changes, data binding updates and format changes inside the pack are all
			// routed back to this control.
			dateTimeFieldPack.ValueChanged += new EventHandler(OnDateTimeFieldPackValueChanged);
      dateTimeFieldPack.DataBindingsUpdated+=new EventHandler(OnFieldPackDataBindingsUpdated);
			dateTimeFieldPack.CustomFormatChanged+=new EventHandler(dateTimeFieldPack_CustomFormatChanged);
			
			// Uses the standard WinForms DateTimePicker limits. ShouldSerializeMinDate and
			// ShouldSerializeMaxDate compare against the same limits, so these defaults are not
			// written by the designer.
			this.MinDate = System.Windows.Forms.DateTimePicker.MinimumDateTime;
			this.MaxDate = System.Windows.Forms.DateTimePicker.MaximumDateTime;

			// The initial value comes from the field pack directly rather than through Value, so
			// _isValueSet stays false and this default is not serialized.
			dateTimeFieldPack.Value=DateTime.Now;

			// Cleared explicitly because the MinDate and MaxDate setters above may assign Value to
			// clamp it, and that assignment sets this flag.
			this._isValueSet = false;
			// Set before any checkbox is shown, because ShowCheckBox picks the checkbox pack's
			// index from ShowDropDown and ShowUpDown.
			this.ShowDropDown=true;
		}
    #endregion

    #region Appearance

    #region Properties

    /// <summary>
    /// The font used for the dropdown Calendar.
    /// </summary>
    [Localizable(true)]
    [AmbientValue(null)]
    [Category("Appearance")]
    [Description("Font used by the dropdown calendar.")]
    public Font CalendarFont
    {
      // Falls back to the control's Font until a calendar font is assigned.
      // ShouldSerializeCalendarFont checks the field rather than this getter, so the fallback is
      // never serialized.
      get
      {
        if (this.calendarFont == null)
        {
          return this.Font;
        }
        return this.calendarFont;
      }
      set
      {
        // Assigning null clears the override, and assigning an equal font leaves the field
        // untouched.
        if (((value == null) && (this.calendarFont != null)) || ((value != null) && !value.Equals(this.calendarFont)))
        {
          this.calendarFont = value;
        }
      }
    }

    /// <summary>
    /// The color used to display the day numbers in the dropdown Calendar.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(typeof(Color), "ControlText")]
    [Description("Color used to display the day numbers in the dropdown month calendar.")]
    public Color CalendarForeColor
    {
      get
      {
        return this.calendarForeColor;
      }
      set
      {
        // Color.Empty is rejected with ArgumentException, as in every calendar color setter here;
        // an equal color leaves the field unchanged.
        if (value.IsEmpty)
        {
          throw new ArgumentException("Invalid value: Empty");
        }
        if (!value.Equals(this.calendarForeColor))
        {
          this.calendarForeColor = value;
        }
      }
    }

    /// <summary>
    /// The color displayed in the dropdown Calendar between the week rows.
    /// </summary>
    [Category("Appearance")]
    [Description("The background color displayed withing the dropdown month calendar.")]
    [DefaultValue(typeof(Color), "Window")]
    public Color CalendarMonthBackground
    {
      get
      {
        return this.calendarMonthBackground;
      }
      set
      {
        if (value.IsEmpty)
        {
          throw new ArgumentException("Invalid value: Empty");
        }
        if (!value.Equals(this.calendarMonthBackground))
        {
          this.calendarMonthBackground = value;
        }
      }
    }

    /// <summary>
    /// The color used to paint the background of the Calendar header.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(typeof(Color), "ActiveCaption")]
    [Description("The color used to paint the background of the dropdown month calendar's header.")]
    public Color CalendarTitleBackColor
    {
      get
      {
        return this.calendarTitleBackColor;
      }
      set
      {
        if (value.IsEmpty)
        {
          throw new ArgumentException("Invalid value: Empty");
        }
        if (!value.Equals(this.calendarTitleBackColor))
        {
          this.calendarTitleBackColor = value;
        }
      }
    }

    /// <summary>
    /// The color used to display the text in the Calendar header.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(typeof(Color), "ActiveCaptionText")]
    [Description("The color used to display the month and year strings in the dropdown month calendar's header.")]
    public Color CalendarTitleForeColor
    {
      get
      {
        return this.calendarTitleForeColor;
      }
      set
      {
        if (value.IsEmpty)
        {
          throw new ArgumentException("Invalid value: Empty");
        }
        if (!value.Equals(this.calendarTitleForeColor))
        {
          this.calendarTitleForeColor = value;
        }
      }
    }

    /// <summary>
    ///  The color used to display the days of the week labels in the dropdown Calendar.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(typeof(Color), "WindowText")]
    [Description("The Color used to display the days of the week labels in the dropdown month calendar.")]
    public Color CalendarDayNamesForeColor
    {
      get
      {
        return calendarDayNamesForeColor;
      }
      set
      {
        if (value.IsEmpty)
        {
          throw new ArgumentException("Invalid value: Empty");
        }
        if (!value.Equals(this.calendarDayNamesForeColor))
        {
          calendarDayNamesForeColor = value;
        }
      }
    }

    /// <summary>
    /// The color used to paint the Calendar text for days not in the current month.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(typeof(Color), "GrayText")]
    [Description("The color used to display the day numbers (of the previous and next months) in the dropdown month calendar.")]
    public Color CalendarTrailingForeColor
    {
      get
      {
        return this.calendarTrailingForeColor;
      }
      set
      {
        if (value.IsEmpty)
        {
          throw new ArgumentException("Invalid value: Empty");
        }
        if (!value.Equals(this.calendarTrailingForeColor))
        {
          this.calendarTrailingForeColor = value;
        }
      }
    }

    /// <summary>
    /// The color used to paint the background of the currently selected dates in the Calendar.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(typeof(Color), "Highlight")]
    [Description("The color used to paint the background of the selected date in the dropdown month calendar.")]
    public Color CalendarSelectedDateBackColor
    {
      get
      {
        return this.calendarHighLightColor;
      }
      set
      {
        if (value.IsEmpty)
        {
          throw new ArgumentException("Invalid value: Empty");
        }
        // This property is backed by calendarHighLightColor and is given to the calendar as
        // SelectedDateBackColor.
        if (!value.Equals(this.calendarHighLightColor))
        {
          this.calendarHighLightColor = value;
        }
      }
    }

    /// <summary>
    /// The color used to paint the text the currently selected dates in the Calendar.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(typeof(Color), "HighlightText")]
    [Description("The color used to paint the text of the selected date in the dropdown month calendar.")]
    public Color CalendarSelectedDateForeColor
    {
      get
      {
        return this.calendarTextColor;
      }
      set
      {
        if (value.IsEmpty)
        {
          throw new ArgumentException("Invalid value: Empty");
        }
        // This property is backed by calendarTextColor and is given to the calendar as
        // SelectedDateForeColor.
        if (!value.Equals(this.calendarTextColor))
        {
          this.calendarTextColor = value;
        }
      }
    }

    /// <summary>
    /// The color of the rectangle around the today date in the Calendar.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(typeof(Color), "Red")]
    [Description("The color used to paint the rectangle around the today date in the dropdown month calendar.")]
    public Color CalendarTodayRectColor
    {
      get
      {
        return this.calendarTodayRectColor;
      }
      set
      {
        if (value.IsEmpty)
        {
          throw new ArgumentException("Invalid value: Empty");
        }
        if (!value.Equals(this.calendarTodayRectColor))
        {
          this.calendarTodayRectColor = value;
        }
      }
    }

    /// <summary>
    /// When the state changes, the setter stores it, and in Nullify mode restores PreviousValue or
    /// clears Value. It then mirrors the state into the checkbox field if one exists and raises
    /// CheckedChanged and then DataBindingsUpdated. The getter prefers the checkbox field over
    /// _checked.
    /// </summary>
    [Category("Behavior")]
    [DefaultValue(true)]
    [Bindable(true)]
    public bool Checked
    {
      set
      {
        // The comparison goes through the getter, which reads the checkbox field when one is
        // shown. _checked can therefore differ from what is compared here.
        if (this.Checked != value)
        {
          this._checked = value;
          if (this.CheckBoxMode == FieldPackEditor.CheckBoxModes.Nullify)
          {
            if (_checked)
            {
              // If this runs from inside the Value setter, the guard makes this assignment a
              // no-op, and the outer setter's value wins.
              this.Value = dateTimeFieldPack.PreviousValue;
            }
            else
            {
              this.Value = null;
            }
          }
          // Writing into the checkbox field keeps the getter, which reads that field, in agreement
          // with the new state.
          FieldPack fp = GetFieldPack(CheckBoxFieldPack.FieldPackName);
          if (fp != null)
          {
            CheckboxField field = fp.GetField(CheckboxField.CheckboxFieldName) as CheckboxField;
            field.Checked = value;
          }
          if (CheckedChanged != null)
            CheckedChanged(this, System.EventArgs.Empty);

          if (DataBindingsUpdated != null)
            DataBindingsUpdated(this, System.EventArgs.Empty);
        }
      }
      get
      {
        FieldPack fp = GetFieldPack(CheckBoxFieldPack.FieldPackName);
        if (fp != null)
        {
          CheckboxField field = fp.GetField(CheckboxField.CheckboxFieldName) as CheckboxField;
          return field.Checked;
        }
        else
        {
          return this._checked;
        }
      }
    }

    [Category("Behavior")]
    [DefaultValue(FieldPackEditor.CheckBoxModes.Disable)]
    public FieldPackEditor.CheckBoxModes CheckBoxMode
    {
      // A mode change first brings Value into line with the current check state. It then rebuilds
      // a visible checkbox so the pack type matches the new mode.
      set
      {
        if (this.cb_mode != value)
        {
          this.cb_mode = value;
          // In Nullify mode a checked box must have a date and an unchecked one must be null. So a
          // null Value is replaced with PreviousValue, and a non-null Value under an unchecked box
          // is cleared.
          if (this.CheckBoxMode == FieldPackEditor.CheckBoxModes.Nullify)
          {
            if (this.Checked)
            {
              if (this.Value == null)
              {
                // Trick the set property
                this.Value = dateTimeFieldPack.PreviousValue;
              }
            }
            else
            {
              if (this.Value != null)
              {
                this.Value = null;
              }
            }
          }
          // Hiding and reshowing the checkbox discards the old pack and creates one of the type
          // the new mode selects. BeginUpdate and EndUpdate bracket the two steps.
          if (this.ShowCheckBox)
          {
            // update
            this.BeginUpdate();

            this.ShowCheckBox = false;
            this.ShowCheckBox = true;

            this.EndUpdate();
          }
        }
      }
      get
      {
        return this.cb_mode;
      }
    }

    [DefaultValue(false)]
    [Category("Appearance")]
    public override bool ShowCheckBox
    {
      set
      {
        if (this.ShowCheckBox != value)
        {
          // When hiding, the handlers are detached from the existing pack before it is removed.
          // Removing a freshly created delegate works because delegates compare equal by target
          // and method.
          if (!value)
          {
            // Remove the CheckboxField
            CheckBoxFieldPack fp = GetFieldPack(CheckBoxFieldPack.FieldPackName) as CheckBoxFieldPack;
            fp.DataBindingsUpdated -= new EventHandler(OnFieldPackDataBindingsUpdated);
            fp.CheckedChanged -= new EventHandler(OnCheckedFieldPackCheckedChanged);
          }
          if (value)
          {
            CheckBoxFieldPack fp = null;
            // Disable mode uses DisablingCheckBoxFieldPack; every other mode uses the plain
            // CheckBoxFieldPack.
            if (this.CheckBoxMode == CheckBoxModes.Disable)
            {
              fp = new DisablingCheckBoxFieldPack();
            }
            else
            {
              fp = new CheckBoxFieldPack();
            }
            fp.DataBindingsUpdated += new EventHandler(OnFieldPackDataBindingsUpdated);
            
            // The pack is inserted at index 1 when ShowDropDown or ShowUpDown is set and at 0
            // otherwise. The removal branch below uses the same rule, so the two must change
            // together.
            fp.CheckedChanged += new EventHandler(OnCheckedFieldPackCheckedChanged);
            // Add CheckboxField
            this.InsertFieldPack(fp, ((this.ShowDropDown || this.ShowUpDown)) ? 1 : 0);
          }
          else
          {
            // Must compute the same index the insertion used, or a different pack would be
            // removed.
            this.RemoveFieldPack((this.ShowDropDown || this.ShowUpDown)?1:0);
          }
          // The base flag is updated only after the pack list changes, so the Checked getter below
          // already sees the new or removed pack.
          base.ShowCheckBox = value;

          // A new pack may not reflect the remembered state. Reassigning through the setter pushes
          // _checked into its field and, in Nullify mode, reapplies the null rule.
          if (this._checked != Checked)
          {
            Checked = this._checked;
          }
        }
      }
      get
      {
        return base.ShowCheckBox;
      }
    }

    /// <summary>
    /// Determines whether the field pack will display the dropdown part.
    /// </summary>
    [DefaultValue(true)]
    public override bool ShowDropDown
    {
      // Passes through to the base; the override carries DefaultValue(true), which matches what
      // the constructor sets.
      get
      {
        return base.ShowDropDown;
      }
      set
      {
        base.ShowDropDown=value;
      }
    }

    /// <summary>
    /// Determines whether the Today button of the Calendar is visible.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(false)]
    public bool ShowCalendarTodayButton
    {
      set
      {
        this.showCalendarTodayButton = value;
      }
      get
      {
        return this.showCalendarTodayButton;
      }
    }
    /// <summary>
    /// The text used on the today button in the Calendar.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue("Today")]
    [Description("Label of the Today button in the dropdown calendar.")]
    public string CalendarTodayLabel
    {
      set
      {
        this.todayLabel = value;
      }
      get
      {
        return this.todayLabel;
      }
    }

    /// <summary>
    /// Determines whether the Clear button of the Calendar is visible.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(false)]
    public bool ShowCalendarClearButton
    {
      set
      {
        this.showCalendarClearButton = value;
      }
      get
      {
        return this.showCalendarClearButton;
      }
    }

    /// <summary>
    /// The text used on the Clear button in the Calendar.
    /// </summary>
    [Description("Label of the Clear button in the dropdown calendar.")]
    [Category("Appearance")]
    [DefaultValue("Clear")]
    public string CalendarClearLabel
    {
      set
      {
        this.clearLabel = value;
      }
      get
      {
        return this.clearLabel;
      }
    }

    [Category("Appearance")]
    [DefaultValue(true)]
    public bool FixedWidth
    {
      set
      {
        this.dateTimeFieldPack.FixedWidth = value;
      }
      get
      {
        return (this.dateTimeFieldPack.FixedWidth);
      }
    }

    [Category("Appearance"), DefaultValue("")]
    public string NullString
    {
      set
      {
        // Kept both here and in the field pack; the pack shows it for a null value, and the Value
        // and Text setters compare against this copy.
        this.nullString = value;
        dateTimeFieldPack.NullString = this.nullString;
      }
      get
      {
        return this.nullString;
      }
    }

    [Category("Behavior")]
    [DefaultValue(false)]
    public bool AcceptsDeleteKey
    {
      set
      {
        // Stored only in the field pack, which decides how the Delete key is handled.
        this.dateTimeFieldPack.AcceptsDeleteKey = value;
      }
      get
      {
        return this.dateTimeFieldPack.AcceptsDeleteKey;
      }
    }

    [Category("Behavior")]
    [DefaultValue(false)]
    public bool AcceptsBackSpaceKey
    {
      set
      {
        this.dateTimeFieldPack.AcceptsBackSpaceKey = value;
      }
      get
      {
        return this.dateTimeFieldPack.AcceptsBackSpaceKey;
      }
    }

    #endregion

    #region Default Value

    protected override System.Drawing.Size DefaultSize
		{
			get
			{
				// The width is fixed at 200 and the height follows PreferredHeight.
				return new Size(200, this.PreferredHeight);
			}
		}
    #endregion

    #endregion

    #region Behavior

    #region Properties


    /// <summary>
    /// The value selected in the control.
    /// </summary>
    [Category("Data")]
		[TypeConverter(typeof(DateTimeValueConverter))]
		[Editor("System.ComponentModel.Design.DateTimeEditor, System.Design", typeof(UITypeEditor))]
		[RefreshProperties(System.ComponentModel.RefreshProperties.All)]
		[Bindable(true)]
		public object Value
		{
			// Returns the field pack's value object unchanged; after the normalization in the
			// setter, null means no date.
			get
			{
        return this.dateTimeFieldPack.Value;
			}

			set
			{
				// Nested assignments made while a value is being applied are dropped here.
				if (this.settingValue)
					return;
				
				this.settingValue=true;
				try
				{
					object val=value;

					// Null-like inputs become null: a string equal to NullString or empty,
					// DateTime.MinValue (zero ticks, so both tests match the same value), and
					// DBNull. A non-empty string of any other kind is left as a string, fails the
					// DateTime test below and is ignored; Text does the parsing instead.
					if (value is String && (this.NullString.Equals(value) || ((String)value).Length == 0))
            val = null;
					else if (value is DateTime && (DateTime.MinValue.Equals(value) || ((DateTime)val).Ticks == 0))
            val = null;
          else if (value == System.DBNull.Value)
						val=null;
					
          // Only null or a DateTime within MinDate to MaxDate, bounds included, is accepted.
          // Anything else, including a date just outside either bound, is dropped silently and
          // leaves Value unchanged.
          if ((((val is DateTime) && ((DateTime)val >= this.MinDate && (DateTime)val <= this.MaxDate)) 
             || (val == null) || (val == System.DBNull.Value)) 
             && (val != this.dateTimeFieldPack.Value))
          {
              this._isValueSet = true;
              // In Nullify mode Checked is synced first. Its own Value assignment hits the guard
              // and returns, so the value stored below is the one this call asked for.
              if (this.CheckBoxMode == CheckBoxModes.Nullify)
              {
                if (val == null)
                {
                  if (this.Checked)
                    this.Checked = false;
                }
                else
                {
                  if (!this.Checked)
                    this.Checked = true;
                }
              }

					  // Switching between null and a date changes which fields are editable, since
					  // a null value is shown as NullString. Selection is therefore reset to the
					  // first editable field only on such a transition.
					  bool wasNull=this.dateTimeFieldPack.IsNull;
					  this.dateTimeFieldPack.Value=val;
					  if ((wasNull && !this.dateTimeFieldPack.IsNull) ||
						  (!wasNull && this.dateTimeFieldPack.IsNull))
						SelectFirstEditableField();
				  }
				}
				finally
				{
					this.settingValue=false;
				}
			}
		}

    /// <summary>
    /// See <see cref="Control.Text"/>.
    /// </summary>
    [Category("Data")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[RefreshProperties( System.ComponentModel.RefreshProperties.All)]
		public override String Text
		{
			get
			{
				return base.Text;
			}

			// Text is parsed first with the active format and culture. If that fails, a general
			// culture-aware parse is tried. Either way Text is rebuilt from the resulting value, so
			// a date the Value setter ignores leaves Text as it was. If both fail, the input is
			// discarded and nothing changes.
			set
			{
				try
				{
					// ParseExact uses the pack's current format string, which Format sets to D, d,
					// T or the custom string, together with the pack's culture. Empty input or
					// NullString maps to null without parsing.
					this.Value=(value == null || value.Length == 0 || value.Equals(this.NullString))?null:
						(object)DateTime.ParseExact(value, this.dateTimeFieldPack.CustomFormat, dateTimeFieldPack.CultureInfo);
					// Text is rebuilt from GetText rather than taken from the input. It ends up as
					// the formatted value, or empty for null.
					base.Text=this.GetText();
				}
				catch (Exception)
				{
					try
					{
						// Fallback for input that does not match the exact format. Parse still
						// uses the pack's culture, but accepts any layout that culture recognizes.
						this.Value=DateTime.Parse(value, dateTimeFieldPack.CultureInfo);
						base.Text=this.GetText();
					}
					catch
					{}
				} 
			}
		}

    /// <summary>
    /// The earliest valid date for the DateTimePicker.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DateTime AbsoluteMinDate
    {
      get
      {
        // Taken from the culture's calendar. The MinDate setter refuses anything earlier, and
        // AbsoluteMaxDate bounds MaxDate the same way.
        return this.CultureInfo.Calendar.MinSupportedDateTime;
      }
    }

    /// <summary>
    /// The latest valid date for the DateTimePicker.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public DateTime AbsoluteMaxDate
    {
      get
      {
        return this.CultureInfo.Calendar.MaxSupportedDateTime;
      }
    }

    /// <summary>
    /// The default MinDate and MaxDate limits, those DateTimeFieldPack holds.
    /// </summary>
    public static DateTime MinimumDateTime => DateTimeFieldPack.MinimumDateTime;

    /// <summary>
    /// Static pass-through to the limit DateTimeFieldPack holds; the constructor and
    /// ShouldSerialize methods use the WinForms DateTimePicker limits instead.
    /// </summary>
    public static DateTime MaximumDateTime => DateTimeFieldPack.MaximumDateTime;

    /// <summary>
    /// The earliest valid date for the DateTimePicker.
    /// </summary>
    [Category("Behavior")]
		[TypeConverter(typeof(DateTimeValueConverter))]
		public DateTime MinDate
		{
			get
			{
				return (DateTime)this.dateTimeFieldPack.MinValue;
			}

			set
			{
				// A new minimum is accepted only if it differs from the current one, is strictly
				// below MaxDate and is not before AbsoluteMinDate; otherwise the assignment is
				// ignored without error. A Value left below the new minimum is raised to it
				// through the Value setter, which also marks Value as set.
				if (value!=this.MinDate && value < this.MaxDate &&
		            value >= this.AbsoluteMinDate)
				{
					this.dateTimeFieldPack.MinValue=value;

					// If the value is outside of the new valid date range, move it so that it is 
					// the same as the nearest valid date.
					if (this.Value!=null && (DateTime)this.Value < this.MinDate)
						this.Value = this.MinDate;
				}
			}
		}

		/// <summary>
    /// The latest valid date for the DateTimePicker.
    /// </summary>
    [TypeConverter(typeof(DateTimeValueConverter))]
		[Category("Behavior")]
		public DateTime MaxDate
		{
			get
			{
				return (DateTime)this.dateTimeFieldPack.MaxValue;
			}

			set
			{
				// Mirror of MinDate: a new maximum must be strictly above MinDate and not after
				// AbsoluteMaxDate. A Value left above it is lowered to the new maximum.
				if (value!=this.MaxDate && value > this.MinDate && 
					value <= this.AbsoluteMaxDate)
				{
					this.dateTimeFieldPack.MaxValue=value;

					// If the value is outside of the new valid date range, move it to the edge
					// of the valid range.
					if (this.Value!=null && (DateTime)this.Value > this.MaxDate)
						this.Value = this.MaxDate;
				}
			}
		}

    #endregion

    #region Value format

    /// <summary>
    /// Determines the format of the Text displayed in the control.
    /// </summary>
    [Category("Appearance")]
    [RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [DefaultValue(DateTimePickerFormat.Long)]
    public DateTimePickerFormat Format
		{
			set
			{
				// Only a change of format does anything. The predefined formats map to fixed .NET
				// format strings, Custom takes customFormat, and base.Text is refreshed so it uses
				// the new pattern.
				if (this.format != value)
				{
					this.format = value;

					// Get CustomString for predefined Format
					switch (this.format)
					{
						// D, d and T are the .NET standard long date, short date and long time
						// patterns, resolved against the pack's culture.
						case DateTimePickerFormat.Long:
							this.dateTimeFieldPack.CustomFormat = "D";
							break;
						case DateTimePickerFormat.Short:
							this.dateTimeFieldPack.CustomFormat = "d";
							break;
                        case DateTimePickerFormat.Time:
                            this.dateTimeFieldPack.CustomFormat = "T";
							break;
						default:
							this.dateTimeFieldPack.CustomFormat = this.customFormat;
							break;
					}

					// Update
					base.Text = GetText();
				}
			}
			get
			{
				return this.format;
			}
		}
		
		/// <summary>
		/// Determines the format of the Text displayed in the control, when Format is Custom.
		/// </summary>
		/// <remarks>Uses System.DateTime formatting rules. See <see cref="System.DateTime"/> for allowed values.
		/// Defaults to "D".</remarks>
		[Category("Appearance")]
		[TypeConverter(typeof(LookupStringConverter))]
		[RefreshProperties(System.ComponentModel.RefreshProperties.All)]
		[DefaultValue("D")]
		public virtual String CustomFormat
		{
			set
			{
				// The change test treats null as a value, so a switch from text to null or from
				// null to text both count as changes.
				if ((value != null && !value.Equals(this.customFormat)) || (value == null && this.customFormat != null))
				{
					this.customFormat = value;
					// Outside Custom format the string is only remembered; the Format setter
					// applies it later. Text is refreshed in either case.
					if (this.format == System.Windows.Forms.DateTimePickerFormat.Custom)
						this.dateTimeFieldPack.CustomFormat = this.customFormat;

					// Update
					base.Text = GetText();
				}
			}
			get
			{
				return this.customFormat;
			}
		}
		
		/// <summary>
		/// A null Value yields an empty string, whatever NullString is, so Text is empty whenever
		/// there is no date.
		/// </summary>
		public override String GetText()
		{
			if (this.Value == null)
				return "";
			else
				return base.GetText();
		}

    #endregion

    #region Events

    public event EventHandler CheckedChanged;
    public event EventHandler ValueChanged;
    public event CalendarValueChangingEventHandler ValueChanging;
    public event EventHandler DataBindingsUpdated;

    /// <summary>
    /// Raises the <see cref="ValueChanged"/> event of the control.
    /// </summary>
    /// <param name="fieldPack">The <see cref="FieldPack"/> class that the event is associated with.</param>
    /// <param name="eventargs">An <see cref="EventArgs"/> that contains the event data.</param>
    protected virtual void OnValueChanged(FieldPack fieldPack, EventArgs eventargs)
		{
			// Text is refreshed before subscribers run, so handlers reading Text see the new
			// value. The sender passed on is the field pack, not this control.
			base.Text = GetText();
			
      if (ValueChanged != null)
      {
        ValueChanged(fieldPack, eventargs);
      }
    }

    /// <summary>
    /// Raises the <see cref="ValueChanging"/> event of the control.
    /// </summary>
    protected internal virtual void OnValueChanging(object sender, ValueChangingEventArgs eventargs)
		{
      if (ValueChanging != null)
      {
        ValueChanging(sender, eventargs);
      }
    }

		/// <summary>
		/// In Nullify mode the checkbox follows the date pack's null state. The checkbox pack's
		/// CheckedChanged handler is detached while Checked is set, so
		/// OnCheckedFieldPackCheckedChanged cannot react by reassigning Value, and it is reattached
		/// afterwards. ValueChanged is raised in either mode.
		/// </summary>
		private void OnDateTimeFieldPackValueChanged(object sender, EventArgs e)
		{
			if (CheckBoxMode == CheckBoxModes.Nullify)
      {
        CheckBoxFieldPack fp = GetFieldPack(CheckBoxFieldPack.FieldPackName) as CheckBoxFieldPack;
        if (fp != null)
          fp.CheckedChanged -= new EventHandler(OnCheckedFieldPackCheckedChanged);

        if (dateTimeFieldPack.IsNull)
				this.Checked = false;
			else
				this.Checked = true;

        if (fp != null)
          fp.CheckedChanged += new EventHandler(OnCheckedFieldPackCheckedChanged);
      }

      this.OnValueChanged((FieldPack)sender, e);
		}

    protected virtual void OnDataBindingsUpdated(FieldPack fieldPack, EventArgs eventargs)
    {
      if (DataBindingsUpdated != null)
      {
        DataBindingsUpdated(fieldPack, eventargs);
      }
    }

    /// <summary>
    /// Forwards data binding updates from the date pack and the checkbox pack; the sender stays the
    /// originating pack.
    /// </summary>
    private void OnFieldPackDataBindingsUpdated(object sender, EventArgs e)
    {
      this.OnDataBindingsUpdated((FieldPack)sender, e);
    }

    public bool IsDroppedDown
    {
      get
      {
        return this.droppedDown;
      }
    }

    /// <summary>
    /// Cleared before the base runs its close-up handling.
    /// </summary>
    protected override void OnCloseUp(DropDownEventArgs eventargs)
    {
      this.droppedDown = false;
      base.OnCloseUp(eventargs);
    }


    protected override void OnDropDown(DropDownEventArgs eventargs)
    {
      // The content is treated as a MonthCalendarDropDown. Only RightToLeft.Yes carries over;
      // Inherit and No both set the calendar to No.
      IDropDownContent content = eventargs.DropDownContainer.DropDownContent;
      if (this.RightToLeft == RightToLeft.Yes)
      {
        (content as MonthCalendarDropDown).RightToLeft = RightToLeft.Yes;
      }
      else
      {
        (content as MonthCalendarDropDown).RightToLeft = RightToLeft.No;
      }
      this.droppedDown = true;
      base.OnDropDown(eventargs);
    }
    
    #endregion
    
    #region Should serialize methods

    /// <summary>
    /// Found by the designer through the ShouldSerialize naming convention; the font is written
    /// only when one was explicitly assigned.
    /// </summary>
    private bool ShouldSerializeCalendarFont()
    {
      return this.calendarFont != null;
    }

    private bool ShouldSerializeCalendarForeColor()
    {
      // Compares against DefaultForeColor, the same value the field starts with.
      return this.calendarForeColor != DefaultForeColor;
    }

    #endregion
    #region CheckBox Methods

    /// <summary>
    /// Handles clicks on the checkbox pack by reading its Value as a Boolean. It then applies the
    /// same Nullify rule as the Checked setter. Unlike that setter, it does not write back into the
    /// checkbox field or raise DataBindingsUpdated, and CheckedChanged is raised with the checkbox
    /// pack as sender.
    /// </summary>
    private void OnCheckedFieldPackCheckedChanged(object sender, EventArgs e)
    {
      this._checked = (Boolean)((CheckBoxFieldPack)sender).Value;
      if (this.CheckBoxMode == CheckBoxModes.Nullify)
      {
        if (this._checked)
        {
          this.Value = dateTimeFieldPack.PreviousValue;
        }
        else
        {
          this.Value = null;
        }
      }

      if (CheckedChanged != null)
      {
        CheckedChanged(sender, System.EventArgs.Empty);
      } 
    }
    #endregion

    #region Calendar Methods

    /// <summary>
    /// Copies every calendar setting, the culture and both button labels and visibilities onto the
    /// dropdown, but only when the content is a MonthCalendar. The calendar receives
    /// DrawManager.Clone(), cast to CustomDrawManager, rather than the control's own DrawManager.
    /// </summary>
    public override void InitDropDownContent(IDropDownContent content)
    {
      MonthCalendar calendar = content as MonthCalendar;
      if (calendar != null)
      {
        calendar.Font = this.CalendarFont;
        calendar.ForeColor = this.CalendarForeColor;
        calendar.BackColor=this.CalendarMonthBackground;
        calendar.TitleBackColor = this.CalendarTitleBackColor;
        calendar.TitleForeColor = this.CalendarTitleForeColor;
        calendar.TrailingForeColor = this.CalendarTrailingForeColor;
        calendar.DayNamesForeColor = this.CalendarDayNamesForeColor;
        calendar.SelectedDateBackColor = this.CalendarSelectedDateBackColor;
        calendar.SelectedDateForeColor = this.CalendarSelectedDateForeColor;
        calendar.TodayRectColor = this.CalendarTodayRectColor;
        calendar.CultureInfo = this.CultureInfo;
        calendar.TodayLabel=this.CalendarTodayLabel;
        calendar.ClearLabel=this.CalendarClearLabel;
        calendar.ShowTodayButton = this.ShowCalendarTodayButton;
        calendar.ShowClearButton = this.ShowCalendarClearButton;
        calendar.DrawManager = (CustomDrawManager)DrawManager.Clone();
      }
    }

    /// <summary>
    /// Uses the same WinForms limit the constructor sets, so only a changed range is serialized.
    /// </summary>
    private bool ShouldSerializeMinDate()
    {
      return this.MinDate != System.Windows.Forms.DateTimePicker.MinimumDateTime;
    }

    private bool ShouldSerializeMaxDate()
    {
      return this.MaxDate != System.Windows.Forms.DateTimePicker.MaximumDateTime;
    }

    /// <summary>
    /// Value is serialized only after the Value setter has accepted an assignment; the
    /// construction-time default is not.
    /// </summary>
    private bool ShouldSerializeValue()
		{
			return this._isValueSet;
		}

		/// <summary>
		/// Runs when the pack's format string changes. Fields are re-laid out with a temporary
		/// Graphics that is disposed in the finally block. Selection is then reset and the
		/// horizontal offset recalculated for the new layout.
		/// </summary>
		private void dateTimeFieldPack_CustomFormatChanged(object sender, EventArgs e)
		{
			Graphics g = this.CreateGraphics();
      try
      {
				this.RepositionFields(g);
			}
      finally
      {
				g.Dispose();
			}
      this.SelectFirstEditableField();
			this.CalculateHorizontalOffset();
		}
		#endregion
    #endregion
	}
}
