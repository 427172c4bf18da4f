/*
 * Draws a one-month calendar as a custom Windows Forms control and lets the user pick a nullable
 * date with the mouse or the keyboard. SetPartsRects measures the header, the day-name row, a 6×7
 * grid of day cells and the optional footer buttons into cached rectangles. OnPaint and HitTest
 * both read those rectangles through ConvertRect, which mirrors them when RightToLeft is Yes.
 * Painting and the non-client border are handed to a CustomDrawManager, which this control owns
 * and disposes. Every change to the selection passes through the Value setter, which raises a
 * cancellable ValueChanging, clamps to MinDate/MaxDate, repaints and raises ValueChanged. Holding
 * a navigation button starts a timer that repeats the step faster and faster.
 */
namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Globalization;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using Microsoft.Win32;
  using Support;

  /// <summary>
  /// The cached rectangles are empty until SetPartsRects has run with a draw manager present. Any
  /// property that changes text, fonts, gaps, padding or buttons must rerun it, and then
  /// SizeAndMeasuresChanged, so that painting, hit testing and the control's size stay in step.
  /// </summary>
  public class MonthCalendar : Control
  {
    #region Enums

    #region HitArea

    /// <summary>
    /// HitTest returns these values. Nowhere means the point is on no active part. DayNumber is the
    /// only value that also carries a grid row, column and date.
    /// </summary>
    public enum HitArea
    {
      Nowhere,
      PrevMonthButton,
      NextMonthButton,
      PrevYearButton,
      NextYearButton,
      MonthName,
      Year,
      ClearButton,
      TodayButton,
      DayNumber,
    }

    #endregion

    #endregion

    #region Delegates

    /// <summary>
    /// A handler may set Cancel or put a different date (or null) in NewValue. The Value setter
    /// reads both after the event returns.
    /// </summary>
    public delegate void ValueChangingEventHandler(object sender, ValueChangingEventArgs e);

    #endregion

    #region Internal class

    #region HitTestInfo

    /// <summary>
    /// An immutable result of HitTest. MouseOverArea and MouseClickArea compare instances by
    /// reference, so each new result counts as a change and causes a repaint, even when it names
    /// the same area.
    /// </summary>
    public class HitTestInfo
    {
      #region Fields

      private HitArea hitArea;
      private int row;
      private int column;
      private DateTime dt;

      #endregion

      #region Constructors

      /// <summary>
      /// Row and column are set to -1 so that the day-cell hover and click tests in OnPaint, which
      /// compare Row and Column with grid indices 0 to 6, never match a non-day area.
      /// </summary>
      public HitTestInfo(HitArea hitArea)
      {
        this.hitArea = hitArea;
        this.row = -1;
        this.column = -1;
      }

      /// <summary>
      /// Row (0 to 5) and col (0 to 6) index daysRect. dt is the date shown in that cell, which may
      /// fall in the previous or the next month.
      /// </summary>
      public HitTestInfo(int row, int col, DateTime dt)
      {
        this.hitArea = MonthCalendar.HitArea.DayNumber;
        this.row = row;
        this.column = col;
        this.dt = dt;
      }

      #endregion

      #region Properties

      public HitArea Hitarea
      {
        get
        {
          return this.hitArea;
        }
      }

      public int Row
      {
        get
        {
          return this.row;
        }
      }

      public int Column
      {
        get
        {
          return this.column;
        }
      }

      public DateTime DateTime
      {
        get
        {
          return this.dt;
        }
      }

      #endregion
    }

    #endregion
    #endregion

    #region Constants

    /// <summary>
    /// Win32 values. WM_SETREDRAW is used by BeginUpdate/EndUpdate, WM_NCCALCSIZE and WM_NCPAINT
    /// are handled in WndProc, the SWP_ flags together make Windows recalculate the frame without
    /// moving, sizing or activating, and the DT_ flags go to DrawText.
    /// </summary>
    private const int WM_SETREDRAW = 0x000B;
    private const int WM_NCCALCSIZE = 0x0083;
    private const int WM_NCPAINT = 0x0085;
    private const int WS_BORDER = 0x00800000;
    private const int WS_EX_CLIENTEDGE = 0x00000200;
    private const int SWP_NOSIZE = 0x0001;
    private const int SWP_NOMOVE = 0x0002;
    private const int SWP_NOZORDER = 0x0004;
    private const int SWP_NOACTIVATE = 0x0010;
    private const int SWP_FRAMECHANGED = 0x0020;
    private const int DT_CENTER = 0x0001;
    private const int DT_RIGHT = 0x0002;
    private const int DT_VCENTER = 0x0004;
    private const int DT_SINGLELINE = 0x0020;
    private const int DT_RTLREADING = 0x00020000;

    #endregion

    #region Fields

    private BorderStyle borderStyle;
    /// <summary>
    /// A private copy of the current culture. Its Calendar bounds AbsoluteMinDate/AbsoluteMaxDate,
    /// and its DateTimeFormat supplies the month names, the day names and the first day of the
    /// week.
    /// </summary>
    private CultureInfo cultureInfo = (CultureInfo) CultureInfo.CurrentCulture.Clone();
    private CustomDrawManager drawManager;
    private EventHandler dateChangedEvent;
    /// <summary>
    /// Both areas start as Nowhere and are never null, because OnPaint and the mouse handlers read
    /// Hitarea, Row and Column without a null check.
    /// </summary>
    private HitTestInfo mouseOverArea = new HitTestInfo(HitArea.Nowhere);
    private HitTestInfo mouseClickArea = new HitTestInfo(HitArea.Nowhere);
    private int minColumnGap = 3;
    private int rowsGap = 0;
    /// <summary>
    /// The default captions come from the string table. Setting TodayLabel or ClearLabel
    /// re-measures the footer buttons.
    /// </summary>
    private string todayLabel = StringTable.GetString(4076);
    private string clearLabel = StringTable.GetString(4087);
    private bool showTodayButton = false;
    private bool showClearButton = false;
    private Color titleBkColor = SystemColors.ActiveCaption;
    private Color titleForeColor = SystemColors.ActiveCaptionText;
    private Color trailingForeColor = SystemColors.GrayText;
    private Color dayNamesForeColor = SystemColors.WindowText;
    private Color selectedDateBkColor = SystemColors.Highlight;
    private Color selectedDateForeColor = SystemColors.HighlightText;
    private Color todayRectColor = Color.Red;
    /// <summary>
    /// dayNamesRect holds seven columns in display order, starting at the culture's first day of
    /// the week. daysRect has 6 rows × 7 columns = 42 cells. With the first row always holding at
    /// least one day of the previous month, that is enough for any month plus its leading and
    /// trailing days.
    /// </summary>
    private Rectangle[] dayNamesRect = new Rectangle[7];
    private Rectangle[,] daysRect = new Rectangle[6,7];
    /// <summary>
    /// All the part rectangles are in left-to-right client coordinates. ConvertRect mirrors them
    /// for right-to-left display at the point of use.
    /// </summary>
    private Rectangle headerRect;
    private Rectangle dayNamesBaseRect;
    private Rectangle footerRect;
    private Rectangle prevMonthRect;
    private Rectangle monthNameRect;
    private Rectangle nextMonthRect;
    private Rectangle prevYearRect;
    private Rectangle yearRect;
    private Rectangle nextYearRect;
    private Rectangle todayRect;
    private Rectangle clearRect;
    /// <summary>
    /// The selection starts at today. Null means no date is selected, and the grid then shows
    /// today's month.
    /// </summary>
    private DateTime? selectionStart = DateTime.Today;
    /// <summary>
    /// The default limits are the WinForms DateTimePicker range. ShouldSerializeMinDate and
    /// ShouldSerializeMaxDate compare against the same values.
    /// </summary>
    private DateTime minimumDateTime = DateTimePicker.MinimumDateTime;
    private DateTime maximumDateTime = DateTimePicker.MaximumDateTime;
    /// <summary>
    /// The nesting depth of BeginUpdate/EndUpdate. Redraw is turned back on only when it returns to
    /// zero.
    /// </summary>
    private int updateCount;
    /// <summary>
    /// A timer exists only while a navigation button is held down. rate is its interval in
    /// milliseconds, and multiplyer scales the year step once the interval has reached its floor.
    /// </summary>
    private Timer continuousUpdatesTimer = null;
    private int rate;
    private double multiplyer = 1;

    #endregion Fields 

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MonthCalendar"/> class.
    /// </summary>
    public MonthCalendar()
    {
      // The draw manager is assigned first. Its setter links it back to this control, and
      // SetPartsRects returns early while no manager is set.
      this.DrawManager = new CustomDrawManager();
      this.BackColor = SystemColors.Window;
      // Double-buffered user painting in WM_PAINT only. Every pixel of the client area comes from
      // OnPaint through the draw manager.
      this.SetStyle(ControlStyles.UserPaint, true);
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlUtils.DoubleBufferStyle, true);
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      this.UpdateStyles();

      // SystemEvents is static and keeps this control reachable until Dispose removes the handler.
      SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(this.SystemEvents_UserPreferenceChanged);
      // Padding offsets every cached rectangle, so a padding change needs a new layout and a new
      // size.
      this.PaddingChanged+=new EventHandler(this.MonthCalendar_PaddingChanged);
    }

    #endregion Constructors 

    #region Events

    /// <summary>
    /// Handlers are stored in dateChangedEvent and raised by OnValueChanged after each accepted
    /// change to Value.
    /// </summary>
    public event EventHandler ValueChanged
    {
      add
      {
        this.dateChangedEvent += value;
      }
      remove
      {
        this.dateChangedEvent -= value;
      }
    }
    
    /// <summary>
    /// Raised before a change is stored. See the Value setter for how Cancel and NewValue are
    /// applied.
    /// </summary>
    public event ValueChangingEventHandler ValueChanging;

    /// <summary>
    /// Raised on mouse-up over the Clear button, after Date has already been set to null.
    /// </summary>
    public event EventHandler ClearButtonClicked;

    /// <summary>
    /// Raised on mouse-up over the Today button, after Date has been moved to today, but only when
    /// IsTodayEnabled is true.
    /// </summary>
    public event EventHandler TodayButtonClicked;

    #endregion Events 

    #region Properties

    /// <summary>
    /// The full-width strip behind the day names. After layout it is at least as wide as the
    /// header. DayNamesInternalRect spans only the first to the last name column.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Rectangle DayNamesRect
    {
      get
      {
        return this.dayNamesBaseRect;
      }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Rectangle DayNamesInternalRect
    {
      get
      {
        // The rectangle runs from the left edge of the first name column to the right edge of the
        // seventh, at the height of one column.
        return new Rectangle(this.dayNamesRect[0].Left,
        this.dayNamesRect[0].Top, this.dayNamesRect[6].Right - this.dayNamesRect[0].Left, this.dayNamesRect[0].Height);
      }
    }

    /// <summary>
    /// Gets a value indicating whether the Today button is enabled.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsTodayEnabled
    {
      get
      {
        // Today is compared at midnight. When MaxDate falls on today with a later time, or MinDate
        // is today at midnight, the button still counts as enabled.
        return DateTime.Today >= this.MinDate && DateTime.Today <= this.MaxDate;
      }
    }

    protected override Padding DefaultPadding
    {
      get
      {
        // 4 pixels on the left, right and bottom, with none at the top, so the header starts right
        // at the top of the client area.
        return new Padding(4, 0, 4, 4);
      }
    }

    [DefaultValue(typeof(Color), "Window")]
    public override Color BackColor
    {
      get
      {
        return base.BackColor;
      }
      set
      {
        base.BackColor = value;
      }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual bool IsDroppedDown
    {
      get
      {
        // Always false in this class. Being virtual, it can be overridden by a subclass that adds
        // a drop-down.
        return false;
      }
    }

    /// <summary>
    /// Gets or sets the value to which the calendar is set.
    /// </summary>
    [Description("Current date selected in the control, or null if none has been selected."),
    Browsable(false), Category("Data"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object Value
    {
      get
      {
        // Returns the selection boxed as an object: either null or a DateTime.
        return this.selectionStart;
      }
      set
      {
        // Nullable Equals with an object is true when both are null or both hold the same
        // DateTime, including its time of day. In that case no events are raised.
        if( !this.selectionStart.Equals(value) )
        {
          // Handlers see the proposed value and may cancel it or swap in another. The value after
          // the event is what gets clamped and stored.
          ValueChangingEventArgs e = new ValueChangingEventArgs(value);
          this.OnValueChanging(this, e);
          if( !e.Cancel )
          {
            value = e.NewValue;
            // The value must be null or a boxed DateTime, because the casts that follow unbox it.
            // A date one day before MinDate is stored as MinDate, and one after MaxDate as
            // MaxDate.
            if( value == null )
            {
              this.selectionStart = null;
            }
            else if( (DateTime)value < this.MinDate )
            {
              this.selectionStart = this.MinDate;
            }
            else if( (DateTime)value > this.MaxDate )
            {
              this.selectionStart = this.MaxDate;
            }
            else
            {
              this.selectionStart = (DateTime)value;
            }
            // The repaint is queued before ValueChanged is raised, so handlers that read Date
            // already see the stored, clamped value.
            this.Invalidate();
            this.OnValueChanged();
          }
        }
      }
    }

    [Editor("System.ComponentModel.Design.DateTimeEditor, System.Design", typeof (System.Drawing.Design.UITypeEditor)),
    Category("Data"), Description("Current date selected in the calendar, or null if none has been selected")]
    public DateTime? Date
    {
      get
      {
        return this.selectionStart;
      }
      set
      {
        // This goes through Value, so ValueChanging, clamping and ValueChanged all apply to
        // assignments to Date.
        this.Value = value;
      }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Represents the absolute minimum date that the control can display.")]
    public DateTime AbsoluteMinDate
    {
      get
      {
        // This depends on the culture's calendar, so changing CultureInfo can move the earliest
        // date the control can show.
        return this.cultureInfo.Calendar.MinSupportedDateTime;
      }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Represents the absolute maximum date that the control can display.")]
    public DateTime AbsoluteMaxDate
    {
      get
      {
        return this.cultureInfo.Calendar.MaxSupportedDateTime;
      }
    }

    [Category("Behavior"), Description("The minimum date that can be selected in the control."), TypeConverter(typeof(DateTimeConverter))]
    public DateTime MinDate
    {
      get
      {
        return this.minimumDateTime;
      }
      set
      {
        // A value that is not below MaxDate, or that falls before the calendar's earliest
        // supported date, is ignored without an error.
        if( this.minimumDateTime != value )
        {
          if( value < this.maximumDateTime )
          {
            if( value >= this.AbsoluteMinDate )
            {
              this.minimumDateTime = value;
              // If the current selection is now too early, it is moved to the new minimum through
              // Value, so the change events fire. A null selection stays null.
              DateTime? val = this.selectionStart;
              if( val.HasValue ? val.GetValueOrDefault() < this.minimumDateTime : false )
              {
                this.Value = this.minimumDateTime;
              }
              // The layout is rebuilt and repainted at once, because the limits decide which
              // navigation presses are allowed and which cells can be picked.
              this.SetPartsRects();
              this.Refresh();
            }
          }
        }
      }
    }

    [Category("Behavior"), Description("The maximum date that can be selected in the control."), TypeConverter(typeof(DateTimeConverter))]
    public DateTime MaxDate
    {
      get
      {
        return this.maximumDateTime;
      }
      set
      {
        // DateTime.MinValue, the default of an unset DateTime, is read as no upper limit. It
        // becomes the date part of the calendar's latest supported date.
        if( value == DateTime.MinValue )
        {
          value = this.AbsoluteMaxDate.Date;
        }
        if( this.maximumDateTime != value )
        {
          // A value that is not above MinDate, or that lies past the calendar's latest supported
          // date, is ignored. A selection later than the new maximum is pulled back through Value.
          if( value > this.minimumDateTime )
          {
            if( value <= this.AbsoluteMaxDate )
            {
              this.maximumDateTime = value;
              DateTime? val = this.selectionStart;
              if( val.HasValue ? val.GetValueOrDefault() > this.maximumDateTime : false )
              {
                this.Value = this.maximumDateTime;
              }
              // SetPartsRects sizes the year box from the number of digits in the maximum year, so
              // a new maximum can change the header width.
              this.SetPartsRects();
              this.Refresh();
            }
          }
        }
      }
    }

    protected override CreateParams CreateParams
    {
      [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
      get
      {
        // simpleBorder is true when visual styles apply. On the version 1 runtime a helper answers
        // this; otherwise a static bool property is read by reflection from a type in the Windows
        // Forms assembly, with names taken from the string table.
        CreateParams cp = base.CreateParams;
        bool simpleBorder;

        if (Environment.Version.Major == 1)
          simpleBorder = VisualStyleHelper.IsVisualStyleEnabled;
        else
          simpleBorder = (bool)(typeof(System.Windows.Forms.Form).Assembly.GetType(StringTable.GetString(1902)).GetProperty(StringTable.GetString(2009)).GetValue(null, null));

        // FixedSingle always uses a one-pixel WS_BORDER. Fixed3D uses the sunken client edge only
        // when simpleBorder is false, and falls back to WS_BORDER when it is true. None adds no
        // border flag.
        switch( this.borderStyle )
        {
          case BorderStyle.FixedSingle:
            cp.Style |= WS_BORDER;
            break;

          case BorderStyle.Fixed3D:
            if (simpleBorder)
              cp.Style |= WS_BORDER;
            else
              cp.ExStyle |= WS_EX_CLIENTEDGE;
            break;
        }

        return cp;
      }
    }

    [Browsable(false)]
    public int PreferredHeight
    {
      get
      {
        // For example, with a FontHeight of 13 and a system border height of 1, a bordered control
        // reports 13 + 1 × 4 + 3 = 20 pixels.
        int h = this.FontHeight;
        if( this.borderStyle != BorderStyle.None )
        {
          h += SystemInformation.BorderSize.Height * 4 + 3;
        }
        return h;
      }
    }

    protected override Size DefaultSize
    {
      get
      {
        // Computed from the cached rectangles, so it matches the real content only after
        // SetPartsRects has run.
        return this.GetCalendarSize();
      }
    }

    [Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new Size Size
    {
      get
      {
        return base.Size;
      }
      set
      {
        base.Size = value;
      }
    }

    [Category("Appearance"), Description("Border style that can be 3D (2 pixels), flat (1 pixel) or none."), DefaultValue(BorderStyle.FixedSingle)]
    public BorderStyle BorderStyle
    {
      get
      {
        return this.borderStyle;
      }
      set
      {
        // The window is recreated so that CreateParams applies the new border flags. The size is
        // then recomputed inside a BeginUpdate/EndUpdate pair, which holds redrawing off while the
        // control is visible.
        this.borderStyle = value;
        this.BeginUpdate();
        this.RecreateHandle();
        this.SizeAndMeasuresChanged();
        this.EndUpdate();
      }
    }

    /// <summary>
    /// Hidden from the designer and from IntelliSense, because OnPaint has the draw manager paint
    /// the whole client area.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public override Image BackgroundImage
    {
      get
      {
        return base.BackgroundImage;
      }
      set
      {
        base.BackgroundImage = value;
      }
    }

    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public override ImageLayout BackgroundImageLayout
    {
      get
      {
        return base.BackgroundImageLayout;
      }
      set
      {
        base.BackgroundImageLayout = value;
      }
    }

    [DefaultValue(3), Category("Layout"), Description("The minimum space in pixels left between each day of the week (columns).")]
    public int MinimumColumnGapWidth
    {
      get
      {
        return this.minColumnGap;
      }
      set
      {
        // Values that are negative or equal to the current one are ignored. Any other value
        // rebuilds the layout and resizes the control, because the gap decides column spacing and
        // cell width.
        if( this.minColumnGap != value )
        {
          if( value >= 0 )
          {
            this.minColumnGap = value;
            this.SetPartsRects();
            this.SizeAndMeasuresChanged();
          }
        }
      }
    }

    [DefaultValue(0), Category("Layout"), Description("Height in pixels added between each week (rows).")]
    public int RowGapHeight
    {
      get
      {
        return this.rowsGap;
      }
      set
      {
        // Values that are negative or equal to the current one are ignored. The gap is added after
        // each week row, and half of it again above the first row.
        if( this.rowsGap != value )
        {
          if( value >= 0 )
          {
            this.rowsGap = value;
            this.SetPartsRects();
            this.SizeAndMeasuresChanged();
          }
        }
      }
    }

    [Description("The culture assigned to this calendar so that days and months labels can be localized."), TypeConverter(typeof(CultureInfoConverter)), Category("Appearance")]
    public virtual CultureInfo CultureInfo
    {
      get
      {
        return this.cultureInfo;
      }
      set
      {
        // Null, the same instance and neutral cultures are ignored. cultureInfo is assigned before
        // the limits are checked, so AbsoluteMinDate/AbsoluteMaxDate already reflect the new
        // calendar, and MinDate/MaxDate are pulled into its range through their setters.
        if( value != null )
        {
          if( this.cultureInfo != value )
          {
            if( !value.IsNeutralCulture )
            {
              this.cultureInfo = value;
              if( this.MinDate < this.AbsoluteMinDate )
                this.MinDate = this.AbsoluteMinDate;
              if( this.MaxDate > this.AbsoluteMaxDate )
                this.MaxDate = this.AbsoluteMaxDate;
              // Month and day names differ between cultures, so the header and day columns are
              // re-measured and the control is resized.
              this.SetPartsRects();
              this.SizeAndMeasuresChanged();
              this.Refresh();
            }
          }
        }
      }
    }

    [DefaultValue(false), Description("Value indicating if the Today button is visible or not."), Category("Appearance")]
    public bool ShowTodayButton
    {
      get
      {
        return this.showTodayButton;
      }
      set
      {
        // Turning a button on or off adds or removes the footer, which changes the height that
        // GetCalendarSize reports.
        if( value != this.showTodayButton )
        {
          this.showTodayButton = value;
          this.SetPartsRects();
          this.SizeAndMeasuresChanged();
        }
      }
    }

    [DefaultValue(false), Description("Value indicating if the Clear button is visible or not."), Category("Appearance")]
    public bool ShowClearButton
    {
      get
      {
        return this.showClearButton;
      }
      set
      {
        if( value != this.showClearButton )
        {
          // Turning a button on or off adds or removes the footer, which changes the height that
          // GetCalendarSize reports.
          this.showClearButton = value;
          this.SetPartsRects();
          this.SizeAndMeasuresChanged();
        }
      }
    }

    [Description("The string displayed inside the Clear button when ShowClearLabel is set to true."), Category("Appearance"), DefaultValue("Clear")]
    public string ClearLabel
    {
      get
      {
        return this.clearLabel;
      }
      set
      {
        // The button width is the text width plus one font height, so a new caption moves both
        // footer buttons.
        if( value != this.clearLabel )
        {
          this.clearLabel = value;
          this.SetPartsRects();
          this.SizeAndMeasuresChanged();
        }
      }
    }

    [Description("The string displayed inside the Today button when ShowTodayButton is set to true."), DefaultValue("Today"), Category("Appearance")]
    public string TodayLabel
    {
      get
      {
        return this.todayLabel;
      }
      set
      {
        // The button width is the text width plus one font height, so a new caption moves both
        // footer buttons.
        if( value != this.todayLabel )
        {
          this.todayLabel = value;
          this.SetPartsRects();
          this.SizeAndMeasuresChanged();
        }
      }
    }

    [DefaultValue(typeof(Color), "ActiveCaption"), Description("The color used to paint the background of the calendar's header."), Category("Appearance")]
    public Color TitleBackColor
    {
      get
      {
        return this.titleBkColor;
      }
      set
      {
        // Changing a colour only repaints. No cached rectangle depends on colours.
        if( this.titleBkColor != value )
        {
          this.titleBkColor = value;
          this.Refresh();
        }
      }
    }

    [Description("The color used to display the month and year strings in the calendar's header."), DefaultValue(typeof(Color), "ActiveCaptionText"), Category("Appearance")]
    public Color TitleForeColor
    {
      get
      {
        return this.titleForeColor;
      }
      set
      {
        if( this.titleForeColor != value )
        {
          this.titleForeColor = value;
          this.Refresh();
        }
      }
    }

    [Description("The color used to display the day numbers (of the previous and next months)."), DefaultValue(typeof(Color), "GrayText"), Category("Appearance")]
    public Color TrailingForeColor
    {
      get
      {
        return this.trailingForeColor;
      }
      set
      {
        if( this.trailingForeColor != value )
        {
          this.trailingForeColor = value;
          this.Refresh();
        }
      }
    }

    [Description("The color used to display the days of the week labels."), Category("Appearance"), DefaultValue(typeof(Color), "WindowText")]
    public Color DayNamesForeColor
    {
      get
      {
        return this.dayNamesForeColor;
      }
      set
      {
        if( this.dayNamesForeColor != value )
        {
          this.dayNamesForeColor = value;
          this.Refresh();
        }
      }
    }

    [Category("Appearance"), Description("The color used to paint the background of the selected date."), DefaultValue(typeof(Color), "Highlight")]
    public Color SelectedDateBackColor
    {
      get
      {
        return this.selectedDateBkColor;
      }
      set
      {
        if( this.selectedDateBkColor != value )
        {
          this.selectedDateBkColor = value;
          this.Refresh();
        }
      }
    }

    [Description("The color used to paint the text of the selected date."), DefaultValue(typeof(Color), "HighlightText"), Category("Appearance")]
    public Color SelectedDateForeColor
    {
      get
      {
        return this.selectedDateForeColor;
      }
      set
      {
        if( this.selectedDateForeColor != value )
        {
          this.selectedDateForeColor = value;
          this.Refresh();
        }
      }
    }

    [Description("The color used to paint the rectangle around the today date."), DefaultValue(typeof(Color), "Red"), Category("Appearance")]
    public Color TodayRectColor
    {
      get
      {
        return this.todayRectColor;
      }
      set
      {
        if( this.todayRectColor != value )
        {
          this.todayRectColor = value;
          this.Refresh();
        }
      }
    }
    
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public CustomDrawManager DrawManager
    {
      get
      {
        return this.drawManager;
      }
      set
      {
        // The manager gets a back reference to this control and can ask for a new size.
        // SWP_FRAMECHANGED makes Windows send WM_NCCALCSIZE again, so the new manager's border is
        // applied. The previous manager, owned by this control as Dispose shows, is detached and
        // disposed.
        if (this.drawManager != null)
        {
          this.drawManager.NonClientAreaMustBeResized -= new EventHandler(this.OnNonClientAreaMustBeResized);
          // Reassigning the same manager only re-subscribes the handler. It is disposed only when
          // it is replaced by a different object.
          if (this.drawManager != value)
            this.drawManager.Dispose();
        }
        // The new manager must not be null, because the next lines dereference it immediately.
        this.drawManager = value;
        this.drawManager.Calendar = this;
        this.drawManager.NonClientAreaMustBeResized += new EventHandler(this.OnNonClientAreaMustBeResized);
        if (this.IsHandleCreated)
          Win32Calls.SetWindowPos(this.Handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED);
        this.Refresh();
      }
    }

    /// <summary>
    /// The draw manager raises this event when its border thickness changes, so the window size,
    /// which includes the border, is recomputed.
    /// </summary>
    private void OnNonClientAreaMustBeResized(object sender, EventArgs e)
    {
      this.SizeAndMeasuresChanged();
    }

    public HitTestInfo MouseOverArea
    {
      get
      {
        return this.mouseOverArea;
      }
      private set
      {
        // The comparison is by reference, so any new HitTestInfo triggers an Invalidate.
        // OnMouseMove assigns a new one on every move.
        if (this.mouseOverArea != value)
        {
          this.mouseOverArea = value;
          this.Invalidate();
        }
      }
    }
    
    public HitTestInfo MouseClickArea
    {
      get
      {
        return this.mouseClickArea;
      }
      private set
      {
        // The comparison is by reference. OnMouseUp always assigns a fresh Nowhere result, which
        // repaints so the pressed look is cleared.
        if (this.mouseClickArea != value)
        {
          this.mouseClickArea = value;
          this.Invalidate();
        }
      }
    }

    #endregion Properties 

    #region Methods

    protected override void OnHandleCreated(EventArgs e)
    {
      // SetPartsRects measures text with CreateGraphics. Here it runs after a handle exists and
      // before base raises HandleCreated, so HandleCreated handlers already see a measured layout.
      this.SetPartsRects();
      base.OnHandleCreated(e);
    }

    protected override void OnHandleDestroyed(EventArgs e)
    {
      base.OnHandleDestroyed(e);
    }

    protected override void Dispose(bool disposing)
    {
      // The static SystemEvents subscription is removed, and the draw manager, which this control
      // owns, is disposed.
      if( disposing )
      {
        // detach event handlers
        SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(this.SystemEvents_UserPreferenceChanged);

        this.drawManager.Dispose();
      }
      base.Dispose(disposing);
    }

    private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
      // Only a visual-style change matters here. Cached style state is reset, and the window is
      // recreated so that CreateParams re-evaluates the border flags.
      if( e.Category == UserPreferenceCategory.VisualStyle )
      {
        VisualStyleHelper.ResetState();
        this.RecreateHandle();
      }
    }

    private bool ShouldSerializeCulture()
    {
      return (!this.CultureInfo.Equals(CultureInfo.CurrentCulture));
    }

    /// <summary>
    /// This follows the designer's ShouldSerialize convention: the property is written to generated
    /// code only when it differs from the default.
    /// </summary>
    private bool ShouldSerializeBackColor()
    {
      return (this.BackColor != SystemColors.Window);
    }

    private bool ShouldSerializeBorderStyle()
    {
      return !(this.BorderStyle == System.Windows.Forms.BorderStyle.FixedSingle);
    }

    public void BeginUpdate()
    {
      // Calls made while the control is hidden are not counted. Only the first call of a nested
      // series sends WM_SETREDRAW with 0 to stop repainting.
      if (this.Visible)
      {
        if (this.updateCount == 0)
        {
          Win32Calls.SendMessage(this.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }
        this.updateCount++;
      }
    }

    public void EndUpdate()
    {
      if (this.Visible)
      {
        // Surplus calls are ignored. When the outermost pair closes, WM_SETREDRAW with 1 turns
        // drawing back on, and Invalidate repaints whatever changed in the meantime.
        if (this.updateCount > 0)
        {
          this.updateCount--;
          if (this.updateCount == 0)
          {
            Win32Calls.SendMessage(this.Handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
            this.Invalidate();
          }
        }
      }
    }

    /// <summary>
    /// Lays out the header from left to right: previous-month arrow, month name, next-month arrow,
    /// previous-year arrow, year, next-year arrow, each separated by 5 pixels. Below it come the
    /// day-name row, the 6×7 grid and the footer, after which the header and the grid are centred
    /// against each other.
    /// </summary>
    private void SetPartsRects()
    {
      if (this.drawManager == null)
        return;

      using (Graphics g = this.CreateGraphics())
      {
        const int gap = 5;
        int maxWidth;
        int headerHeight = this.drawManager.GetCalendarHeaderHeight();

        using (Font boldFont = new Font(this.Font, FontStyle.Bold))
        {
          this.prevMonthRect = new Rectangle(
            this.Padding.Left,
            this.Padding.Top + (headerHeight - SystemInformation.HorizontalScrollBarHeight) / 2,
            SystemInformation.HorizontalScrollBarArrowWidth,
            SystemInformation.HorizontalScrollBarHeight);

          // The month box is as wide as the widest bold month name of the culture plus one pixel,
          // for example 61 pixels when the widest name measures 60, so switching months never
          // shifts the arrows.
          maxWidth = 0;
          string[] monthNames = this.cultureInfo.DateTimeFormat.MonthNames;
          foreach (string name in monthNames)
          {
            int w = Win32Calls.GetTextExtent(g, name, boldFont).Width;
            if (maxWidth < w)
              maxWidth = w;
          }
          this.monthNameRect = new Rectangle(
              this.prevMonthRect.Right + gap,
              this.Padding.Top + (headerHeight - this.Font.Height) / 2,
              ++maxWidth, this.Font.Height);

          this.nextMonthRect = new Rectangle(
            this.monthNameRect.Right + gap,
            this.Padding.Top + (headerHeight - SystemInformation.HorizontalScrollBarHeight) / 2,
            SystemInformation.HorizontalScrollBarArrowWidth,
            SystemInformation.HorizontalScrollBarHeight);

          this.prevYearRect = new Rectangle(
            this.nextMonthRect.Right + gap,
            this.Padding.Top + (headerHeight - SystemInformation.HorizontalScrollBarHeight) / 2,
            SystemInformation.HorizontalScrollBarArrowWidth,
            SystemInformation.HorizontalScrollBarHeight);

          this.yearRect = new Rectangle(
              this.prevYearRect.Right + gap,
              this.Padding.Top + (headerHeight - this.Font.Height) / 2,
              Win32Calls.GetTextExtent(g, (new String('0', this.maximumDateTime.Year.ToString().Length)),
              boldFont).Width,
              this.Font.Height);

          this.nextYearRect = new Rectangle(
            this.yearRect.Right + gap,
            this.Padding.Top + (headerHeight - SystemInformation.HorizontalScrollBarHeight) / 2,
            SystemInformation.HorizontalScrollBarArrowWidth,
            SystemInformation.HorizontalScrollBarHeight);

          int headerWidth = this.nextYearRect.Right + this.Padding.Right;

          this.headerRect = new Rectangle(0, this.Padding.Top, headerWidth, headerHeight);

          string[] abbrevDays = this.cultureInfo.DateTimeFormat.AbbreviatedDayNames;
          int firstDayOfWeek = ((int)this.cultureInfo.DateTimeFormat.FirstDayOfWeek);
          maxWidth = 0;
          int dayNameLeft = this.Padding.Left;
          // Each day-name column is at least as wide as a reference text from the string table, so
          // very short abbreviations still give usable cells.
          int minDayNameWidth = Win32Calls.GetTextExtent(g, StringTable.GetString(3953), this.Font).Width;
          for (int i = 0; i < 7; i++)
          {
            // abbrevDays is indexed from Sunday. Adding the first day of the week and taking the
            // result modulo 7 rotates the order, so with Monday as the first day column 0 shows
            // index 1 and column 6 wraps round to index 0.
            string name = abbrevDays[(i + firstDayOfWeek) % 7];
            int w = System.Math.Max(Win32Calls.GetTextExtent(g, name, this.Font).Width, minDayNameWidth);
            if (maxWidth < w)
              maxWidth = w;
          }
          int minGap = this.MinimumColumnGapWidth;
          // When seven columns at the minimum gap plus the padding are narrower than the header,
          // the gap is widened to spread the columns out. With a header of 200, columns of 20,
          // padding of 8 and a gap of 3: 140 + 18 + 8 = 166 < 200, so the gap becomes (200 − 140 −
          // 8) / 6 = 8.
          if (maxWidth * 7 + 6 * minGap + this.Padding.Size.Width < this.headerRect.Width)
          {
            minGap = (this.headerRect.Width - maxWidth * 7 - this.Padding.Size.Width) / 6;
          }

          int overallDaysWidth = 0;
          for (int i = 0; i < 7; i++)
          {
            this.dayNamesRect[i] = new Rectangle(dayNameLeft, this.headerRect.Bottom + this.Font.Height / 3, maxWidth, this.Font.Height);
            overallDaysWidth += this.dayNamesRect[i].Width;
            dayNameLeft += this.dayNamesRect[i].Width + minGap;
          }
          // The total counts seven columns, six gaps, one extra pixel and the horizontal padding.
          // With the figures above that is 140 + 48 + 1 + 8 = 197.
          overallDaysWidth += 6 * minGap + 1 + (this.Padding.Size.Width);

          this.dayNamesBaseRect = new Rectangle(0, this.headerRect.Bottom + this.Font.Height / 3, overallDaysWidth, this.Font.Height);

          int dayRowTop = this.dayNamesBaseRect.Bottom + this.Font.Height / 2 + this.RowGapHeight / 2;
          for (int i = 0; i < 6; i++)
          {
            for (int j = 0; j < 7; j++)
            {
              // Each cell is centred on its name column and extends by half a gap on each side, so
              // neighbouring cells meet without gaps or overlap. It is also one pixel taller above
              // and below the text.
              this.daysRect[i, j] = new Rectangle(
                this.dayNamesRect[j].Left - minGap / 2,
                dayRowTop - 1,
                this.dayNamesRect[j].Width + minGap,
                this.Font.Height + 2);
            }
            // The rows are spaced one text height plus 2 pixels plus RowGapHeight apart. The first
            // row starts half a font height below the names, plus half the row gap.
            dayRowTop += this.Font.Height + 2 + this.RowGapHeight;
          }

          // If the days are wider than the header, the header grows and its parts shift right by
          // half the excess, which keeps them centred.
          if (overallDaysWidth > this.headerRect.Width)
          {
            int diff = (overallDaysWidth - this.headerRect.Width) / 2;
            this.headerRect.Width = overallDaysWidth;
            this.prevMonthRect.Offset(diff, 0);
            this.monthNameRect.Offset(diff, 0);
            this.nextMonthRect.Offset(diff, 0);
            this.prevYearRect.Offset(diff, 0);
            this.yearRect.Offset(diff, 0);
            this.nextYearRect.Offset(diff, 0);
          }
          else
          {
            // Otherwise the names and cells shift right by half the spare width, and the name
            // strip is stretched to the header width. With 200 against 197 the shift is 1 pixel.
            int diff = (this.headerRect.Width - overallDaysWidth) / 2;
            this.dayNamesBaseRect.Width = this.headerRect.Width;
            for (int i = 0; i < 7; i++)
            {
              this.dayNamesRect[i].Offset(diff, 0);
            }
            for (int i = 0; i < 6; i++)
            {
              for (int j = 0; j < 7; j++)
              {
                this.daysRect[i, j].Offset(diff, 0);
              }
            }
          }

          int footerHeight = this.Font.Height + 4;
          // The footer starts a third of a font height below the last row. It is laid out even
          // when neither button is shown, although only the button rectangles are then used for
          // size and hits.
          this.footerRect = new Rectangle(0, this.daysRect[5, 0].Bottom + this.FontHeight / 3, this.headerRect.Width, footerHeight);
          if (this.ShowTodayButton)
          {
            int tw = Win32Calls.GetTextExtent(g, this.TodayLabel, this.Font).Width;
            int tbw = tw + this.Font.Height;
            // Each button is its text width plus one font height wide, centred in the header
            // width. A button that is hidden keeps its old rectangle, which HitTest skips.
            this.todayRect = new Rectangle((this.headerRect.Width - tbw) / 2,
              this.daysRect[5, 0].Bottom + this.FontHeight / 3,
              tbw,
              footerHeight);
          }
          if (this.ShowClearButton)
          {
            int cw = Win32Calls.GetTextExtent(g, this.ClearLabel, this.Font).Width;
            int cbw = cw + this.Font.Height;
            this.clearRect = new Rectangle((this.headerRect.Width - cbw) / 2,
              this.daysRect[5, 0].Bottom + this.FontHeight / 3,
              cbw,
              footerHeight);
          }
          if (this.ShowTodayButton && this.ShowClearButton)
          {
            // When both buttons are shown they sit side by side with a gap of one font height, and
            // the pair is centred. With a header of 200, buttons of 50 and 40 and a font height of
            // 13: Today at (200 − 103) / 2 = 48, Clear at 98 + 13 = 111.
            this.todayRect.X = (this.headerRect.Width - (this.todayRect.Width + this.clearRect.Width + this.Font.Height)) / 2;
            this.clearRect.X = this.todayRect.Right + this.Font.Height;
          }
        }
      }
    }

    private void MonthCalendar_PaddingChanged(object sender, EventArgs e)
    {
      // Padding offsets every part, so the layout is rebuilt and the control resized.
      this.SetPartsRects();
      this.SizeAndMeasuresChanged();
    }

    /// <summary>
    /// The result is the client size only. The bottom is taken from the Today button, then the
    /// Clear button, then the last grid row, plus Padding.Bottom. Both buttons share one top, so
    /// either gives the same bottom when both are shown. SizeAndMeasuresChanged adds the border.
    /// </summary>
    protected virtual Size GetCalendarSize()
    {
      if (this.ShowTodayButton)
      {
        return new Size(this.headerRect.Width, this.todayRect.Bottom + this.Padding.Bottom);
      }
      else if (this.ShowClearButton)
      {
        return new Size(this.headerRect.Width, this.clearRect.Bottom + this.Padding.Bottom);
      }
      return new Size(this.headerRect.Width, this.daysRect[5, 0].Bottom + this.Padding.Bottom);
    }

    /// <summary>
    /// Converts hue, saturation and lightness, each from 0 to 1, into an opaque RGB colour. Zero
    /// saturation gives grey. Otherwise each channel samples a piecewise curve at the hue shifted
    /// by +1/3, 0 and −1/3. For h 0, s 1, l 0.5: temp2 is 1 and temp1 is 0, and red at 1/3 gives 1,
    /// green at 0 gives 0, blue at 2/3 gives 0, so the result is 255, 0, 0.
    /// </summary>
    private static Color ColorFromHSL(double h , double s , double l )
    {

		double R,G,B;

		double temp1,temp2;

		if (s == 0)	
        {		    
		   R = G = B = l;
        }
		else
		{
			if(l <= 0.5)
            {  
			    temp2 = l * ( 1 + s );
            }
			else
            {
			    temp2 = ( l + s ) - ( l * s );
            }

			temp1 = 2 * l - temp2;

			R = GetColorComponent(temp1 , temp2 , h + 1.0/3.0 );
			G = GetColorComponent(temp1 , temp2 , h );
			B = GetColorComponent(temp1 , temp2 , h - 1.0/3.0 );
		}
        return Color.FromArgb( (int)Math.Round(R*255) , (int)Math.Round(G*255) , (int)Math.Round(B*255));
    }

    /// <summary>
    /// The inverse of ColorFromHSL; alpha is ignored. Lightness is the midpoint of the largest and
    /// smallest channel. The hue sector depends on which channel is largest, and is divided by 6
    /// and wrapped into the range 0 to 1. Pure red yields l 0.5, s 1 / (2 − 1) = 1 and h 0. Any
    /// grey returns at once with h and s set to 0.
    /// </summary>
    private static void Color2HSL( Color c,out double h,out double s, out double l)
    {
      double r  = c.R / 255.0;
      double g  = c.G / 255.0;
      double b = c.B / 255.0;

			double v;
			double m;
			double vm;

			v = Math.Max(r, Math.Max(g, b));
			m = Math.Min(r, Math.Min(g, b));

			l = (v + m) / 2.0;

			if(v == m)
            {
                s = 0;
                h = 0;
                return;
            }

			vm = v - m;

			if(l < 0.5)
            {
                s = vm / (v + m);
            }
            else
            {
                s = vm / (2.0 - v - m);
            }

			if(r == v)
            {
                h = (g - b) / vm;
            }
			else if( g == v )
			{
			    h = 2.0 + (b - r) / vm;
			}
			else
            {
                h = 4.0 + (r - g) / vm;
            }
			h /= 6.0;
            if (h < 0)
                h = h + 1.0;
    }

    /// <summary>
    /// temp3 is first wrapped once into the range 0 to 1. The curve rises from temp1 to temp2 over
    /// the first sixth, stays at temp2 up to one half, falls back to temp1 by two thirds, and stays
    /// at temp1 after that.
    /// </summary>
    private static double GetColorComponent( double temp1 , double temp2, double temp3)
    {
		if(temp3 < 0.0)
            temp3 += 1.0;
		if(temp3 > 1.0)
            temp3 -= 1.0;

        if (6.0*temp3 < 1.0)
        {
			return( temp1 + (temp2 - temp1) * temp3 * 6.0 );
        }
        if (2.0*temp3 < 1.0)
		{
			return(temp2);
		}
		if(3.0*temp3 < 2.0)
        {
			return( temp1 + (temp2 - temp1) * ((2.0 / 3.0) - temp3 ) * 6.0);
        }
		return temp1;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      if (this.drawManager == null)
        return;

      // Draw background.
      this.drawManager.DrawCalendarControlBackground(e.Graphics, this.ConvertRect(this.ClientRectangle));

      // Draw CalendarHeader
      this.drawManager.DrawCalendarHeaderBackground(e.Graphics, this.ConvertRect(this.headerRect));

      // Draw nav buttons
      this.drawManager.DrawCalendarLeftNavButton(e.Graphics, this.ConvertRect(this.prevMonthRect),
        this.MouseClickArea.Hitarea == HitArea.PrevMonthButton, this.MouseOverArea.Hitarea == HitArea.PrevMonthButton);

      // The page shown is always the month of Date, or of today when nothing is selected. The
      // navigation buttons and keys work by changing Date, so the grid follows it.
      DateTime dt = this.Date ?? DateTime.Today;

      // Text is drawn on one line, centred both ways. In right-to-left mode reading order is
      // reversed as well.
      int textFlags = DT_SINGLELINE | DT_VCENTER | DT_CENTER | (this.RightToLeft == RightToLeft.Yes ? DT_RTLREADING | DT_RIGHT : 0);

      using(Font boldFont = this.drawManager.GetCalendarHeaderFont())
      {
        // Draw calendar month
        Rectangle rect = this.ConvertRect(this.monthNameRect);
        // The month caption is dt formatted with a format string from the string table and the
        // control's culture.
        Win32Calls.DrawText(e.Graphics, dt.ToString(StringTable.GetString(3292), this.cultureInfo), ref rect, boldFont,
          this.drawManager.GetCalendarTitleForeColor(), textFlags);

        this.drawManager.DrawCalendarRightNavButton(e.Graphics, this.ConvertRect(this.nextMonthRect),
          this.MouseClickArea.Hitarea == HitArea.NextMonthButton, this.MouseOverArea.Hitarea == HitArea.NextMonthButton);

        this.drawManager.DrawCalendarLeftNavButton(e.Graphics, this.ConvertRect(this.prevYearRect),
          this.MouseClickArea.Hitarea == HitArea.PrevYearButton, this.MouseOverArea.Hitarea == HitArea.PrevYearButton);

        // Draw calendar year
        rect = this.ConvertRect(this.yearRect);
        Win32Calls.DrawText(e.Graphics, dt.Year.ToString(), ref rect, boldFont,
          this.drawManager.GetCalendarTitleForeColor(), textFlags);
      }
      this.drawManager.DrawCalendarRightNavButton(e.Graphics, this.ConvertRect(this.nextYearRect),
        this.MouseClickArea.Hitarea == HitArea.NextYearButton, this.MouseOverArea.Hitarea == HitArea.NextYearButton);

      // Draw week days names
      Rectangle dayNamesInternalRect = new Rectangle(this.dayNamesRect[0].Left,
        this.dayNamesRect[0].Top, this.dayNamesRect[6].Right - this.dayNamesRect[0].Left, this.dayNamesRect[0].Height);
      this.drawManager.DrawCalendarDayNamesBackground(e.Graphics,
        this.ConvertRect(this.dayNamesBaseRect), this.ConvertRect(dayNamesInternalRect));

      int firstDayInWeek = ((int)this.cultureInfo.DateTimeFormat.FirstDayOfWeek);
      string[] abbrevDays = this.cultureInfo.DateTimeFormat.AbbreviatedDayNames;

      for (int i = 0; i < 7; i++)
      {
        string name = abbrevDays[(i + firstDayInWeek) % 7];
        Rectangle r = this.ConvertRect(this.dayNamesRect[i]);

        this.drawManager.DrawCalendarDayName(e.Graphics, name, r);
      }
      double h,s,l;
      Color2HSL(SystemColors.Highlight,out h ,out s,out l);
      Color c = ColorFromHSL( h, s, l + (1  - l)*2.0/3.0 );

      //  Draw days number
      DateTime firstDay = new DateTime(dt.Year, dt.Month, 1);
     
      // The number of cells before the 1st. For example, a month starting on Wednesday (3) with
      // Monday (1) as the first day of the week gets two leading cells. A negative difference
      // wraps by 7.
      int emptyDaysBeforeFirst = ((int)firstDay.DayOfWeek) - ((int)this.cultureInfo.DateTimeFormat.FirstDayOfWeek);
      if (emptyDaysBeforeFirst < 0)
      {
          emptyDaysBeforeFirst += 7;
      }
      // A month that starts exactly on the first day of the week gets a full row of the previous
      // month instead of none, so the 1st always lands in row 0 or row 1.
      int avoidedDaysCount = emptyDaysBeforeFirst == 0 ? 7 : emptyDaysBeforeFirst;

      int col = 0;

      DateTime today = DateTime.Today;

      // Leading cells are drawn forward from avoidedDaysCount days before the 1st. Near the
      // earliest DateTime, AddDays throws; col is then set as if the row had been drawn, so the
      // month's own days keep their columns and the leading cells stay blank.
      try
      {
        DateTime dy = firstDay.AddDays(-avoidedDaysCount);
        for (col = 0; col < avoidedDaysCount; col++)
        {
          this.drawManager.DrawCalendarDayNumber(e.Graphics, this.ConvertRect(this.daysRect[0, col]), dy,
            this.MouseOverArea.Row == 0 && this.MouseOverArea.Column == col, false, today.Equals(dy));
          dy = dy.AddDays(1);
        }
      }
      catch
      {
        col = avoidedDaysCount;
      }

      int row = 0;
      // A full leading row means the month starts at column 0 of row 1.
      if (col == 7)
      {
        col = 0;
        row += 1;
      }
      DateTime lastDay = new DateTime(dt.Year, dt.Month, DateTime.DaysInMonth(dt.Year, dt.Month));

      // The time of day is stripped so that the midnight dates built for each cell can match the
      // selected day.
      DateTime? actualDate = this.Date == null ? null : new DateTime?(new DateTime(this.Date.Value.Year, this.Date.Value.Month, this.Date.Value.Day));

      // The month's own days are placed from the current cell onwards, moving to the next row
      // after column 6.
      for (int i = 1; i <= lastDay.Day; i++)
      {
        DateTime dy = new DateTime(dt.Year, dt.Month, i);
        this.drawManager.DrawCalendarDayNumber(e.Graphics, this.ConvertRect(this.daysRect[row, col]), dy,
          this.MouseOverArea.Row == row && this.MouseOverArea.Column == col, this.Date != null && dy.Equals(actualDate), today.Equals(dy));
        col = (col + 1) % 7;
        if (col == 0) row += 1;
      }

      try
      {
        DateTime dy = lastDay.AddDays(1);
        // The trailing cells fill the rest of the 42. With two leading cells in a 31-day month,
        // the 1st to the 31st take cells 2 to 32, leaving 42 − 4 × 7 − 5 = 9 cells. Past the last
        // DateTime, AddDays throws and the remaining cells stay blank.
        int remainingCells = 42 - row * 7 - col;
        for (int i = 0; i < remainingCells; i++)
        {
          this.drawManager.DrawCalendarDayNumber(e.Graphics, this.ConvertRect(this.daysRect[row, col]), dy,
            this.MouseOverArea.Row == row && this.MouseOverArea.Column == col, false, today.Equals(dy));
          dy = dy.AddDays(1);
          col = (col + 1) % 7;
          if (col == 0) ++row;
        }
      }
      catch { }

      // The pressed cell gets an extra focus mark while the mouse button is down, drawn over the
      // numbers.
      if (this.MouseClickArea.Hitarea == HitArea.DayNumber)
      {
        this.drawManager.DrawCalendarFocusOnClickedDayNumber(e.Graphics, this.ConvertRect(this.daysRect[this.MouseClickArea.Row, this.MouseClickArea.Column]),
          this.MouseClickArea.DateTime);
      }

      // Draw Footer
      this.drawManager.DrawCalendarFooterBackground(e.Graphics, this.footerRect);

      if (this.ShowTodayButton)
      {
        this.drawManager.DrawCalendarButton(e.Graphics, this.ConvertRect(this.todayRect), this.TodayLabel,
          this.MouseClickArea.Hitarea == HitArea.TodayButton, this.MouseOverArea.Hitarea == HitArea.TodayButton);        
      }

      if (this.ShowClearButton)
      {
        this.drawManager.DrawCalendarButton(e.Graphics, this.ConvertRect(this.clearRect), this.ClearLabel,
          this.MouseClickArea.Hitarea == HitArea.ClearButton, this.MouseOverArea.Hitarea == HitArea.ClearButton); 
      }
    }

    public HitTestInfo HitTest(Point point)
    {
      return this.HitTest(point.X, point.Y);
    }

    /// <summary>
    /// Checks run in a fixed order: header arrows and captions first, then the footer buttons (only
    /// when shown, since hidden ones keep old rectangles), then the 42 day cells. The first
    /// rectangle containing the point wins. Points are compared against mirrored rectangles, just
    /// as OnPaint draws them.
    /// </summary>
    public HitTestInfo HitTest(int x, int y)
    {
      Rectangle rect = this.ConvertRect(this.prevMonthRect);
      if (rect.Contains(x, y))
      {
        return new HitTestInfo(HitArea.PrevMonthButton);
      }

      rect = this.ConvertRect(this.nextMonthRect);
      if (rect.Contains(x, y))
      {
        return new HitTestInfo(HitArea.NextMonthButton);
      }

      rect = this.ConvertRect(this.prevYearRect);
      if (rect.Contains(x, y))
      {
        return new HitTestInfo(HitArea.PrevYearButton);
      }

      rect = this.ConvertRect(this.nextYearRect);
      if (rect.Contains(x, y))
      {
        return new HitTestInfo(HitArea.NextYearButton);
      }

      rect = this.ConvertRect(this.monthNameRect);
      if (rect.Contains(x, y))
      {
        return new HitTestInfo(HitArea.MonthName);
      }

      rect = this.ConvertRect(this.yearRect);
      if (rect.Contains(x, y))
      {
        return new HitTestInfo(HitArea.Year);
      }

      if (this.ShowTodayButton)
      {
        rect = this.ConvertRect(this.todayRect);
        if (rect.Contains(x, y))
        {
          return new HitTestInfo(HitArea.TodayButton);
        }
      }

      if (this.ShowClearButton)
      {
        rect = this.ConvertRect(this.clearRect);
        if (rect.Contains(x, y))
        {
          return new HitTestInfo(HitArea.ClearButton);
        }
      }

      // Cell dates are worked out relative to the same month that OnPaint displays: the selected
      // date's month, or today's.
      DateTime dt = this.Date == null ? DateTime.Today : this.Date.Value;

      for (int row = 0; row < 6; ++row )
      {
        for (int col = 0; col < 7; ++col)
        {
          rect = this.ConvertRect(this.daysRect[row, col]);
          if (rect.Contains(x, y))
          {
            // The selected day sits at cell index avoidedDaysCount + Day − 1, so the offset to the
            // hit cell is its index minus that. With two leading cells and the 10th selected, cell
            // 0 gives 0 − 11 = −11 days, which is two days before the 1st. The result keeps the
            // selected date's time of day.
            int emptyDaysBeforeFirst = ((int)(new DateTime(dt.Year, dt.Month, 1)).DayOfWeek) - ((int)this.cultureInfo.DateTimeFormat.FirstDayOfWeek);
            if (emptyDaysBeforeFirst < 0)
            {
              emptyDaysBeforeFirst += 7;
            }
            int avoidedDaysCount = emptyDaysBeforeFirst == 0 ? 7 : emptyDaysBeforeFirst;
            int diff = (row * 7 + col) - (avoidedDaysCount + dt.Day - 1);
            // If the offset leaves the DateTime range, AddDays throws. The point then matches
            // nothing and Nowhere is returned.
            try
            {
              DateTime newDate = dt.AddDays(diff);
              return new HitTestInfo(row, col, newDate);
            }
            catch
            {
              // We went outside of DateTime limits
            }
          }
        }
      }
     
      return new HitTestInfo(HitArea.Nowhere);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      // The hover area is replaced on every move, which repaints through the MouseOverArea setter.
      HitTestInfo hit = this.HitTest(e.Location);
      this.MouseOverArea = hit;

      // While a navigation arrow is held, moving off it pauses the auto-repeat, and moving back on
      // restarts it. A restart starts again at a 500 ms interval and a step of one year.
      if ((this.MouseClickArea.Hitarea == HitArea.PrevMonthButton ||
          this.MouseClickArea.Hitarea == HitArea.NextMonthButton ||
          this.MouseClickArea.Hitarea == HitArea.PrevYearButton ||
          this.MouseClickArea.Hitarea == HitArea.NextYearButton ))
      {
        if (hit.Hitarea != this.MouseClickArea.Hitarea)
          this.StopContinuousUpdates();
        else
          this.InitContinuousUpdates();
      }
      base.OnMouseMove(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      if (this.Enabled)
      {
        // Focus is taken so that the arrow and page keys handled in OnKeyDown reach this control.
        // Capture keeps mouse-up events coming even when the button is released outside.
        this.Focus();

        HitTestInfo hti = this.HitTest(e.Location);
        this.MouseClickArea = hti;
        this.Capture = true;
        if (this.MouseClickArea.Hitarea == HitArea.PrevMonthButton || this.MouseClickArea.Hitarea == HitArea.PrevYearButton ||
          this.MouseClickArea.Hitarea == HitArea.NextMonthButton || this.MouseClickArea.Hitarea == HitArea.NextYearButton)
        {
          bool ok = true;
          // A backward step is refused when MinDate is on or after the 1st of the displayed month,
          // and a forward step when MaxDate is on or before its last day. For example, a MinDate
          // on the 15th of the shown month disables both backward arrows.
          DateTime dt = this.Date ?? DateTime.Today;
          DateTime firstDayOfMonth = new DateTime(dt.Year, dt.Month, 1);
          DateTime lastDayOfMonth = new DateTime(dt.Year, dt.Month, DateTime.DaysInMonth(dt.Year, dt.Month));

          if (this.MouseClickArea.Hitarea == HitArea.PrevMonthButton || this.MouseClickArea.Hitarea == HitArea.PrevYearButton)
          {
            if (this.MinDate >= firstDayOfMonth)
            {
              ok = false;
            }
          }
          if (this.MouseClickArea.Hitarea == HitArea.NextMonthButton || this.MouseClickArea.Hitarea == HitArea.NextYearButton)
          {
            if (this.MaxDate <= lastDayOfMonth)
            {
              ok = false;
            }
          }
          if (ok)
          {
            // One step happens straight away on the press. The timer then repeats it while the
            // button stays down.
            this.TreatNavigationClick();
            this.InitContinuousUpdates();
          }
        }
      }

      base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      // The repeat timer is stopped before capture is released, so no further tick can navigate.
      this.StopContinuousUpdates();
      this.Capture = false;

      HitTestInfo hit = this.HitTest(e.Location);
      // An action takes place only if the release is over the same area as the press. For day
      // cells the row and the column must also match, so dragging from one day to another selects
      // nothing.
      if (hit.Hitarea == this.MouseClickArea.Hitarea)
      {
        if (this.MouseClickArea.Hitarea == HitArea.DayNumber)
        {
          if (hit.Row == this.MouseClickArea.Row)
          {
            if (hit.Column == this.MouseClickArea.Column)
            {
              // A cell date outside MinDate/MaxDate is not selected, even though the cell is still
              // painted.
              if (hit.DateTime >= this.MinDate )
              {
                if (hit.DateTime <= this.MaxDate )
                {
                  this.Date = hit.DateTime;
                }
              }
            }
          }
        }
        else if (this.MouseClickArea.Hitarea == HitArea.TodayButton)
        {
          if (this.IsTodayEnabled)
          {
            // Today keeps the time of day of the current selection. A selection at 14:30 becomes
            // today at 14:30. With no selection, today's midnight is used.
            DateTime dt = (this.Value == null ? DateTime.Today : DateTime.Today + this.Date.Value.TimeOfDay );
            this.Date = dt;
            this.OnTodayButtonClicked();
          }
        }
        else if (this.MouseClickArea.Hitarea == HitArea.ClearButton)
        {
          this.Date = null;
          this.OnClearButtonClicked();
        }
      }

      // MouseClickArea is reset only after base.OnMouseUp, so MouseUp handlers can still read
      // which area was pressed.
      base.OnMouseUp(e);

      // Reinitialize.
      this.MouseClickArea = new HitTestInfo(HitArea.Nowhere);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      // The hover is cleared so that no part stays highlighted once the pointer has left.
      this.MouseOverArea = new HitTestInfo(HitArea.Nowhere);

      base.OnMouseLeave(e);
    }

    private bool ShouldSerializeMinDate()
    {
      return this.MinDate != DateTimePicker.MinimumDateTime;
    }

    private bool ShouldSerializeMaxDate()
    {
      return this.MaxDate != DateTimePicker.MaximumDateTime;
    }

    private bool ShouldSerializeValue()
    {
      // Null is written out explicitly, because a fresh control starts with today selected. Any
      // date other than today is written as well.
      if( this.selectionStart == null )
      {
        return true;
      }
      return !this.selectionStart.Equals(DateTime.Today);
    }

    protected virtual void OnValueChanged()
    {
        if( this.dateChangedEvent != null )
        {
          this.dateChangedEvent(this, EventArgs.Empty);
        }
    }

    protected virtual void OnValueChanging(object sender, ValueChangingEventArgs e)
    {
        if( this.ValueChanging != null )
        {
          this.ValueChanging(sender, e);
        }
    }

    protected virtual void OnClearButtonClicked()
    {
        if( this.ClearButtonClicked != null )
        {
          this.ClearButtonClicked(this, EventArgs.Empty);
        }
    }

    protected virtual void OnTodayButtonClicked()
    {
        if( this.TodayButtonClicked != null )
        {
          this.TodayButtonClicked(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// New fonts change every text measurement, so the layout and the size are rebuilt before base
    /// raises FontChanged.
    /// </summary>
    protected override void OnFontChanged(EventArgs e)
    {
      this.SetPartsRects();
      this.SizeAndMeasuresChanged();
      base.OnFontChanged(e);
    }

    /// <summary>
    /// The window size is the content size plus the draw manager's border size. SWP_FRAMECHANGED
    /// then makes Windows send WM_NCCALCSIZE, so the manager can inset the client area to match.
    /// This expects a draw manager to be set.
    /// </summary>
    private void SizeAndMeasuresChanged()
    {
      Size nonClientSize = this.drawManager.ControlBorderSize.Size;
      this.Size = this.GetCalendarSize() + nonClientSize;
      Win32Calls.SetWindowPos(this.Handle, IntPtr.Zero, 0, 0, 0, 0,
            SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED);
      this.Invalidate();
    }

    protected override void WndProc(ref Message m)
    {
      if (m.Msg == WM_NCPAINT)
      {
        // The border is painted through the window DC, whose origin is the top-left corner of the
        // window, so ncRect starts at 0,0.
        IntPtr wdc = Win32Calls.GetWindowDC(m.HWnd);
        Graphics g = Graphics.FromHdc(wdc);
        Win32Calls.RECT rc = new Win32Calls.RECT();
        Win32Calls.GetWindowRect(m.HWnd, ref rc);
        Rectangle ncRect = new Rectangle(0, 0, rc.Right - rc.Left, rc.Bottom - rc.Top);
        Rectangle r = ncRect;
        g.SetClip(r);
        // The border width is taken as half the difference between the window and client widths.
        // For example, 200 against 196 gives 2. The clip is then the window minus the client, so
        // only the frame ring can be painted.
        int brd = (ncRect.Width - this.ClientRectangle.Width) / 2;
        r.Inflate(-brd, -brd);
        g.SetClip(r, CombineMode.Exclude);
        // The manager returns true if it painted the frame. Default processing is then skipped;
        // otherwise Windows draws the standard border. The Graphics and the DC are released in
        // both cases.
        bool handled=this.drawManager.DrawNonClientArea(this, g, ncRect);
        g.ResetClip();
        g.Dispose();
        Win32Calls.ReleaseDC(m.HWnd, wdc);
        if (handled)
            return;
      }
      else if (m.Msg == WM_NCCALCSIZE )
      {
        // The first rectangle comes in as the window rectangle; the draw manager shrinks it to the
        // client area, and it is written back before default processing. Only that rectangle is
        // read and written: with wParam FALSE, lParam points to a single RECT.
        Win32Calls.RECT rgrc0 = (Win32Calls.RECT)Marshal.PtrToStructure( m.LParam, typeof( Win32Calls.RECT ) );
        Rectangle r = new Rectangle(rgrc0.Left, rgrc0.Top, rgrc0.Right - rgrc0.Left, rgrc0.Bottom - rgrc0.Top);
        this.drawManager.NcCalcSize(ref r);
        rgrc0.Left = r.X;
        rgrc0.Right = r.X + r.Width;
        rgrc0.Top = r.Y;
        rgrc0.Bottom = r.Y + r.Height;
        Marshal.StructureToPtr(rgrc0, m.LParam, false);
      }
      base.WndProc(ref m);
    }

    protected override bool IsInputKey(Keys keyData)
    {
      // These keys count as input keys, so that OnKeyDown receives them instead of the form using
      // them for dialog navigation. Prior and Next are the same values as PageUp and PageDown, and
      // Tab qualifies with any modifier.
      if( keyData == Keys.Up ||
          keyData == Keys.Down ||
          keyData == Keys.Left ||
          keyData == Keys.Right ||
          ((keyData & Keys.KeyCode) == Keys.Tab) ||
          (keyData == Keys.Prior) ||
          (keyData == Keys.Next) ||
          (keyData == Keys.Home) ||
          (keyData == Keys.End) )
      {
        return true;
      }
      return base.IsInputKey(keyData);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // With no selection, keyboard moves start from today.
      DateTime currentDate = this.Date == null ? DateTime.Today : (DateTime)this.Date;

      if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Up || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.Home )
      {
        try
        {
          // Backward keys do nothing when the selection is exactly MinDate, time of day included.
          // Left moves back 1 day, Up 7 days, PageUp 1 month (with Ctrl alone, 1 year), and Home
          // goes to the 1st: from the 10th, −10 + 1 = −9 days.
          if (this.Date != null && (DateTime)this.Date == this.MinDate )
          {
            return;
          }
          if (e.KeyCode == Keys.Left )
          {
            this.Date = currentDate.AddDays(-1);
          }
          else if( e.KeyCode == Keys.Up)
          {
            this.Date = currentDate.AddDays(-7);
          }
          else if( e.KeyCode == Keys.PageUp )
          {
            if( e.Modifiers == Keys.Control )
            {
              this.Date = currentDate.AddYears(-1);
            }
            else
            {
              this.Date = currentDate.AddMonths(-1);
            }
          }
          else if( e.KeyCode == Keys.Home )
          {
            this.Date = currentDate.AddDays(-currentDate.Day + 1);
          }
        }
        catch(ArgumentOutOfRangeException)
        {
          this.Date = this.MinDate;
        }
      }
      else if( e.KeyCode == Keys.Right || e.KeyCode == Keys.Down || e.KeyCode == Keys.Next || e.KeyCode == Keys.End )
      {        
        try
        {
          // Forward keys do nothing when the selection is exactly MaxDate. Right moves 1 day, Down
          // 7 days, PageDown 1 month (with Ctrl alone, 1 year), and End goes to the last day: from
          // the 10th of a 30-day month, +20 days.
          if (this.Date != null && (DateTime)this.Date == this.MaxDate)
          {
            return;
          }
          if( e.KeyCode == Keys.Right )
          {
            this.Date = currentDate.AddDays(1);
          }
          else if( e.KeyCode == Keys.Down )
          {
            this.Date = currentDate.AddDays(7);
          }
          else if( e.KeyCode == Keys.Next )
          {
            if( e.Modifiers == Keys.Control )
            {
              this.Date = currentDate.AddYears(1);
            }
            else
            {
              this.Date = currentDate.AddMonths(1);
            }
          }
          else if( e.KeyCode == Keys.End )
          {
            this.Date = currentDate.AddDays(DateTime.DaysInMonth(currentDate.Year, currentDate.Month) - currentDate.Day);
          }
        }
        catch(ArgumentOutOfRangeException)
        {
          this.Date = this.MaxDate;
        }
        
      }

      base.OnKeyDown(e);
    }

    /// <summary>
    /// Applies one step for the pressed arrow, following the same rules as the keyboard. The month
    /// arrows always move by one month. The year arrows move by multiplyer truncated to an integer,
    /// which stays 1 until the timer has grown it.
    /// </summary>
    private void TreatNavigationClick()
    {
      DateTime newDt = this.Value == null ? DateTime.Today : (DateTime)this.Value;
      if (this.MouseClickArea.Hitarea == HitArea.PrevMonthButton || this.MouseClickArea.Hitarea == HitArea.PrevYearButton)
      {
        try
        {
          if (this.Date != null && (DateTime)this.Date == this.MinDate)
          {
            return;
          }
          if (this.MouseClickArea.Hitarea == HitArea.PrevMonthButton)
          {
            this.Date = newDt.AddMonths(-1);
          }
          else if (this.MouseClickArea.Hitarea == HitArea.PrevYearButton)
          {
            this.Date = newDt.AddYears(-(int)multiplyer);
          }
        }
        catch (ArgumentOutOfRangeException)
        {
          this.Date = this.MinDate;
        }
      }
      else if (this.MouseClickArea.Hitarea == HitArea.NextMonthButton || this.MouseClickArea.Hitarea == HitArea.NextYearButton)
      {
        try
        {
          if (this.Date != null && (DateTime)this.Date == this.MaxDate)
          {
            return;
          }
          if (this.MouseClickArea.Hitarea == HitArea.NextMonthButton)
          {
            this.Date = newDt.AddMonths(1);
          }
          else if (this.MouseClickArea.Hitarea == HitArea.NextYearButton)
          {
            this.Date = newDt.AddYears(+(int)multiplyer);
          }
        }
        catch (ArgumentOutOfRangeException)
        {
          this.Date = this.MaxDate;
        }
      }
    }

    private void InitContinuousUpdates()
    {
      // Only one timer exists at a time. Later calls while it is running have no effect, so the
      // interval and step keep accelerating. The first repeat comes 500 ms after the press.
      if (this.continuousUpdatesTimer == null)
      {
        this.continuousUpdatesTimer = new Timer();
        this.continuousUpdatesTimer.Tick += new EventHandler(this.ContinuousUpdatesTimerTick);
        this.rate = 500;
        this.continuousUpdatesTimer.Interval = this.rate;
        this.multiplyer = 1;
        this.continuousUpdatesTimer.Start();
      }
    }

    private void StopContinuousUpdates()
    {
      // Does nothing when no timer is running. Otherwise the timer is disposed and the year step
      // goes back to 1.
      if (this.continuousUpdatesTimer != null)
      {
        this.continuousUpdatesTimer.Stop();
        this.continuousUpdatesTimer.Dispose();
        this.continuousUpdatesTimer = null;
        this.multiplyer = 1;
      }
    }

    private void ContinuousUpdatesTimerTick(object sender, EventArgs e)
    {
      // Repeats only while the mouse is captured, that is, between the press and OnMouseUp.
      if (this.Capture)
      {
        this.TreatNavigationClick();
        // The timer is checked again because the step above raises ValueChanging and ValueChanged
        // before this point.
        if (this.continuousUpdatesTimer != null)
        {
          // Each tick cuts the interval to 7/10: 500, 350, 245, 171, 119, 83, 58, 40, 28, 19, 13,
          // 9, 6, 4, 2, 1. From then on it stays at 1, and the year step grows by 1 % per tick.
          // Cast to an integer, it reaches 2 after about 70 such ticks.
          this.rate *= 7;
          this.rate /= 10;
          if (this.rate < 1)
          {
            this.rate = 1;
            this.multiplyer *= 1.01;
          }
          this.continuousUpdatesTimer.Interval = this.rate;
        }
      }
    }

    private Rectangle ConvertRect(Rectangle r)
    {
      return this.ConvertRect(r.Left, r.Top, r.Width, r.Height);
    }

    /// <summary>
    /// In right-to-left mode rectangles are mirrored about the client width: x becomes ClientWidth
    /// − (x + w). With a width of 200, a rectangle at x 10, 20 wide moves to x 170. Painting and
    /// HitTest both use this, so the hit areas match what is drawn.
    /// </summary>
    private Rectangle ConvertRect(int x, int y, int w, int h)
    {
      if (this.RightToLeft == RightToLeft.No)
      {
        return new Rectangle(x, y, w, h);
      }
      return new Rectangle(this.ClientSize.Width - (x + w), y, w, h);
    }

    private Point ConvertPoint(Point p)
    {
      return this.ConvertPoint(p.X, p.Y);
    }

    /// <summary>
    /// Points are mirrored to the last pixel column, ClientWidth − x − 1, so with a width of 200, x
    /// 0 becomes 199.
    /// </summary>
    private Point ConvertPoint(int x, int y)
    {
      if (this.RightToLeft == RightToLeft.No)
      {
        return new Point(x, y);
      }
      return new Point(this.ClientSize.Width - x - 1, y);
    }
    #endregion Methods
  }

}
