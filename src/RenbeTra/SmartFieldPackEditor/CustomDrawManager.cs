/*
 * Paints the parts of the field editor and month calendar controls: borders, push, spin, check and
 * drop-down buttons, calendar navigation arrows, header and footer fills, day names and day
 * numbers. Each drawing method takes the caller's Graphics and rectangle and picks one of three
 * paths: themed parts when VisualStyleHelper reports visual styles on, a horizontally mirrored
 * bitmap for right-to-left classic drawing, or a plain ControlPaint call otherwise. Colors and
 * state come from whichever of Editor or Calendar has been attached, so the matching property must
 * be set before its methods are called. The HSL helpers derive lighter hover and disabled colors
 * for day numbers from the calendar's own colors.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using Support;
using RenbeTra.SmartFieldPackEditor;
using RenbeTra.SmartFieldPackEditor.DateTimePack;

namespace RenbeTra.SmartFieldPackEditor
{
    /// <summary>
    /// Every public drawing and measuring member is virtual, so a derived class can restyle any
    /// single part and keep the rest. The base Clone returns a fresh instance with neither Editor
    /// nor Calendar set.
    /// </summary>
    public class CustomDrawManager : ICloneable, IDisposable
    {
        /// <summary>
        /// Set through the Editor property. Either field may stay null; OwnerControl prefers this
        /// one when both are set.
        /// </summary>
        private FieldPackEditor _Editor;
        private DateTimePack.MonthCalendar _Calendar;

        public event EventHandler NonClientAreaMustBeResized;
        /// <summary>
        /// The null check covers the case with no subscribers, where invoking the delegate would
        /// throw. Derived classes call this to ask the owner to recompute its non-client area.
        /// </summary>
        protected void OnNonClientAreaMustBeResized()
        {
            if (NonClientAreaMustBeResized != null)
                NonClientAreaMustBeResized(this, EventArgs.Empty);
        }

        #region Protected functions for calculations
        /// <summary>
        /// H, S and L are all fractions from 0 to 1. Example: H=0, S=1, L=0.5 gives m2=1 and m1=0;
        /// red samples hue 1/3 and returns 1, green samples 0 and returns 0, blue samples -1/3
        /// wrapped to 2/3 and returns 0, giving (255,0,0).
        /// </summary>
        protected static Color HSLtoRGB(double H, double S, double L)
        {
            double r, g, b;

            // With zero saturation every channel equals the lightness, giving a gray.
            if (S == 0)
            {
                r = L;
                g = L;
                b = L;
            }
            else
            {
                double m1, m2;
                // m2 is the top of the channel range and m1 its mirror below L, so the channels
                // spread evenly around the lightness.
                if (L <= 0.5)
                    m2 = L * (1 + S);
                else
                    m2 = L + S - L * S;

                m1 = 2 * L - m2;

                // The three channels sample the same hue curve a third of a turn apart.
                r = HueToRGB(m1, m2, H + 1.0 / 3);
                g = HueToRGB(m1, m2, H);
                b = HueToRGB(m1, m2, H - 1.0 / 3);
            }

            // Inputs in range 0 to 1 keep each channel from 0 to 255; the alpha channel comes out
            // fully opaque.
            return Color.FromArgb((int)Math.Round(r * 255), (int)Math.Round(g * 255), (int)Math.Round(b * 255));
        }

        /// <summary>
        /// Inverse of HSLtoRGB; alpha is ignored. Example: (255,0,0) gives max 1, min 0, L=0.5,
        /// d=1; L is not below 0.5 so S=1/(2-1)=1, and red is max so H=(0-0)/1=0.
        /// </summary>
        protected static void RGBtoHSL(Color rgb, out double H, out double S, out double L)
        {
            double r = rgb.R / 255.0;
            double g = rgb.G / 255.0;
            double b = rgb.B / 255.0;

            // max is the largest channel and min the smallest. Lightness is their midpoint.
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));

            L = (max + min) / 2;
            // Equal channels mean a gray, with no saturation and no defined hue, so both are set
            // to 0.
            if (max == min)
            {
                S = H = 0;
            }
            else
            {
                double d = max - min;
                // The divisor switches at half lightness so that S stays within 0 to 1 on both
                // sides.
                if (L < 0.5)
                    S = d / (max + min);
                else
                    S = d / (2 - max - min);
                // The hue sector, 0 to 6, is chosen by which channel is largest; dividing by 6
                // then maps it to 0 to 1, and a negative result from the red sector wraps by
                // adding a full turn.
                if (r == max)
                    H = (g - b) / d;
                else if (g == max)
                    H = 2 + (b - r) / d;
                else
                    H = 4 + (r - g) / d;

                H /= 6.0;
                if (H < 0)
                    H += 1.0;
            }
        }

        /// <summary>
        /// Piecewise linear curve over one turn of hue: rising from m1 to m2 in the first sixth,
        /// flat at m2 up to one half, falling back to m1 by two thirds, then flat at m1. The first
        /// two checks wrap h by one turn so offsets of plus or minus a third land in range.
        /// </summary>
        protected static double HueToRGB(double m1, double m2, double h)
        {
            if (h < 0)
                h = h + 1;

            if (h > 1)
                h = h - 1;

            if (6 * h < 1)
                return (m1 + (m2 - m1) * h * 6);

            if (2 * h < 1)
                return m2;

            if (3 * h < 2)
                return m1 + (m2 - m1) * (0.6666666666666666 - h) * 6;

            return m1;

        }
        #endregion

        #region Properties
        /// <summary>
        /// Setting this forces the editor's border to Fixed3D; assigning null throws because the
        /// setter dereferences the value.
        /// </summary>
        public virtual FieldPackEditor Editor
        {
            get
            {
                return _Editor;
            }

            set
            {
                _Editor = value;

                _Editor.BorderStyle = BorderStyle.Fixed3D;
            }
        }

        /// <summary>
        /// Setting this forces the calendar's border to FixedSingle; assigning null throws for the
        /// same reason as Editor.
        /// </summary>
        public virtual DateTimePack.MonthCalendar Calendar
        {
            get
            {
                return _Calendar;
            }

            set
            {
                _Calendar = value;

                _Calendar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        /// <summary>
        /// Returns Editor when set, otherwise Calendar, which may also be null.
        /// </summary>
        protected Control OwnerControl
        {
            get
            {
                if (this.Editor != null)
                    return Editor;
                else
                    return Calendar;
            }
        }
        #endregion

        #region ICloneable members
        public virtual object Clone()
        {
            return new CustomDrawManager();
        }
        #endregion

        #region IDisposable members
        public virtual void Dispose()
        {
        }
        #endregion


        #region Public functions (to implement in classes that will inherit this one)
        /// <summary>
        /// Returns true when it painted the border, false when nothing was drawn. With visual
        /// styles, the parent background is painted first so the themed part's transparent edges
        /// blend in. Without them, a 3D border is drawn only for a right-to-left owner whose style
        /// is Fixed3D; the Editor test comes first, and if it does not draw, the Calendar test
        /// still runs.
        /// </summary>
        public virtual bool DrawNonClientArea(Control control, Graphics graphics, Rectangle rect)
        {
            if (VisualStyleHelper.IsVisualStyleEnabled)
            {
                VisualStyleHelper.DrawParentBackground(control, new PaintEventArgs(graphics, rect));
                VisualStyleHelper renderer = TrayCommands.Command2;
                // The device context must be released before the Graphics is used again, which the
                // ReleaseHdc call after the branch does.
                IntPtr hDC = graphics.GetHdc();

                // Major version below 6 selects the TextBoxParts.Edit renderer with part 1 and
                // state 1 in every case; newer versions keep the TrayCommands renderer.
                if (Environment.OSVersion.Version.Major < 6)
                {
                    // Under XP, always draw sunken border
                    renderer = TextBoxParts.Edit;
                    renderer.PartId = 1;
                    renderer.DrawBackground(hDC, 1, rect, rect, EdgeStyle.Sunken);
                }
                else
                {
                    DateTimePack.DateTimePicker dtPicker = control as DateTimePack.DateTimePicker;
                    // State 3 is used when the control has focus or is a DateTimePicker whose
                    // drop-down is open, state 1 otherwise.
                    renderer.DrawBackground(hDC, (control.Focused || (dtPicker != null && dtPicker.IsDroppedDown)) ? 3 : 1, rect, rect, EdgeStyle.Sunken);
                }

                graphics.ReleaseHdc(hDC);
                return true;
            }
            else if (Editor != null)
                if (Editor.BorderStyle == BorderStyle.Fixed3D)
                    if (Editor.IsRightToLeft)
                    {
                        ControlUtils.DrawThreeDBorder(graphics, rect);
                        return true;
                    }
            if (Calendar != null)
                if (Calendar.BorderStyle == BorderStyle.Fixed3D)
                    if (Calendar.RightToLeft == RightToLeft.Yes)
                    {
                        ControlUtils.DrawThreeDBorder(graphics, rect);
                        return true;
                    }

            return false;
        }

        /// <summary>
        /// Delegates to the editor, so Editor must be set.
        /// </summary>
        public virtual Color GetEditorBackColor()
        {
            return Editor.GetBackColor();
        }

        public virtual Color GetButtonTextColor(bool enabled)
        {
            if (!enabled)
                return SystemColors.GrayText;

            return Color.Black;
        }

        /// <summary>
        /// The base version leaves the rectangle unchanged; derived classes can shrink it to
        /// reserve a border.
        /// </summary>
        public virtual void NcCalcSize(ref Rectangle rect)
        {
        }
        #endregion

        #region Color button
        /// <summary>
        /// Themed state IDs follow this mapping: pressed with hover 3, pressed or hover alone 2,
        /// otherwise 1 when enabled and 4 when disabled. The classic path uses Flat only when both
        /// pressed and hovered.
        /// </summary>
        public virtual void DrawButton(Graphics graphics, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, bool enabled, bool clickable)
        {
            if (VisualStyleHelper.IsVisualStyleEnabled)
            {
                int stateID = (drawPressed ? (drawHoverEffect ? 3 : 2) : (drawHoverEffect ? 2 : enabled ? 1 : 4));
                ButtonParts.PushButton.DrawBackground(graphics, stateID, buttonRect);
            }
            else if ((Editor != null && Editor.IsRightToLeft) || (Calendar != null && Calendar.RightToLeft == RightToLeft.Yes))
            {
                // Right-to-left classic drawing renders the button at the origin of a bitmap the
                // size of the target, flips it horizontally, and blits it at the target position
                // so its shading is mirrored. The same pattern recurs in the other drawing
                // methods.
                using (Bitmap b = new Bitmap(buttonRect.Width, buttonRect.Height))
                {
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        ControlPaint.DrawButton(g, new Rectangle(0, 0, buttonRect.Width, buttonRect.Height), (drawPressed && drawHoverEffect) ? ButtonState.Flat : enabled ? ButtonState.Normal : ButtonState.Inactive);
                    }
                    b.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    graphics.DrawImage(b, buttonRect.X, buttonRect.Y);
                }
            }
            else
                ControlPaint.DrawButton(graphics, buttonRect, ((drawPressed && drawHoverEffect) ? ButtonState.Flat : enabled ? ButtonState.Normal : ButtonState.Inactive));
        }
        #endregion

        #region Up/Down button
        /// <summary>
        /// Splits buttonRect into an up half at the top and a down half at the bottom, each the
        /// vertical scroll bar width wide. The classic path reads Editor.IsRightToLeft, so it needs
        /// Editor set.
        /// </summary>
        public virtual void DrawUpDownButton(Graphics graphics, Rectangle buttonRect, UpDownButtonField.ButtonID pushedButton, UpDownButtonField.ButtonID overButton, bool enabled, bool clickable)
        {
            int width = SystemInformation.VerticalScrollBarWidth;
            // Math.Round rounds halves to even. Height 21 gives Round(10.5)=10 plus 1 for the odd
            // height, so 11; height 23 gives 12 plus 1, so 13. Both halves use this height, so
            // they meet or overlap in the middle.
            int heightDown = ((int)Math.Round(buttonRect.Height / 2.0)) + buttonRect.Height % 2;
            int stateID;

            if (VisualStyleHelper.IsVisualStyleEnabled)
            {
                // A pushed button wins over hover, which wins over the enabled test; pushed gives
                // 3, hovered 2, enabled and clickable 1, else 4. Each half is tested against its
                // own ButtonID.
                stateID = (pushedButton == UpDownButtonField.ButtonID.Down ? 3 : (overButton == UpDownButtonField.ButtonID.Down ? 2 : (enabled && clickable ? 1 : 4)));
                SpinParts.DownHorizontal.DrawBackground(graphics, stateID, new Rectangle(buttonRect.Left, buttonRect.Bottom - heightDown, width, heightDown));

                stateID = (pushedButton == UpDownButtonField.ButtonID.Up ? 3 : (overButton == UpDownButtonField.ButtonID.Up ? 2 : (enabled && clickable ? 1 : 4)));
                SpinParts.UpHorizontal.DrawBackground(graphics, stateID, new Rectangle(buttonRect.Left, 0, width, heightDown));
            }
            else
            {
                if (Editor.IsRightToLeft)
                {
                    using (Bitmap b = new Bitmap(buttonRect.Width, buttonRect.Height))
                    {
                        using (Graphics g = Graphics.FromImage(b))
                        {
                            // Inside the bitmap the rectangles start at x 0; the flip and
                            // DrawImage then place the pair at buttonRect.
                            ControlPaint.DrawScrollButton(g, new Rectangle(0, buttonRect.Bottom - heightDown, width, heightDown), ScrollButton.Down, pushedButton == UpDownButtonField.ButtonID.Down ? ButtonState.Flat : enabled && clickable ? ButtonState.Normal : ButtonState.Inactive);
                            ControlPaint.DrawScrollButton(g, new Rectangle(0, 0, width, heightDown), ScrollButton.Up, pushedButton == UpDownButtonField.ButtonID.Up ? ButtonState.Flat : enabled && clickable ? ButtonState.Normal : ButtonState.Inactive);
                        }
                        b.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        graphics.DrawImage(b, buttonRect.X, buttonRect.Y);
                    }
                }
                else
                {
                    ControlPaint.DrawScrollButton(graphics, new Rectangle(buttonRect.Left, buttonRect.Bottom - heightDown, width, heightDown), ScrollButton.Down, pushedButton == UpDownButtonField.ButtonID.Down ? ButtonState.Flat : enabled && clickable ? ButtonState.Normal : ButtonState.Inactive);
                    ControlPaint.DrawScrollButton(graphics, new Rectangle(buttonRect.Left, 0, width, heightDown), ScrollButton.Up, pushedButton == UpDownButtonField.ButtonID.Up ? ButtonState.Flat : enabled && clickable ? ButtonState.Normal : ButtonState.Inactive);
                }
            }
        }
        #endregion

        #region Checkbox
        /// <summary>
        /// Reads Editor.Enabled on both paths, so Editor must be set. Themed example: not pressed,
        /// no hover, enabled, not selected gives 5 if checked and 1 if not; a disabled editor gives
        /// 8 or 4.
        /// </summary>
        public virtual void DrawCheckbox(Graphics graphics, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, bool selected, bool isChecked)
        {
            if (VisualStyleHelper.IsVisualStyleEnabled)
            {
                int stateID = (drawPressed ? (drawHoverEffect ? (isChecked ? 7 : 3) : (isChecked ? 6 : 2)) : (drawHoverEffect ? (isChecked ? 6 : 2) : (Editor.Enabled ? (selected ? (isChecked ? 6 : 2) : (isChecked ? 5 : 1)) : (isChecked ? 8 : 4))));
                ButtonParts.CheckBox.DrawBackground(graphics, stateID, buttonRect);
            }
            else
            {
                // ButtonState.Normal is zero, so each Normal term adds nothing and only Checked,
                // Pushed and Inactive flags combine.
                ControlPaint.DrawCheckBox(graphics, buttonRect, ButtonState.Normal | (isChecked ? ButtonState.Checked : ButtonState.Normal) | ((drawPressed && drawHoverEffect) ? ButtonState.Pushed : ButtonState.Normal) | (Editor.Enabled ? ButtonState.Normal : ButtonState.Inactive));
                if (selected)
                {
                    // The classic focus cue is a dotted line under the box.
                    Pen focusRectPen = new Pen(SystemColors.ControlText);
                    focusRectPen.DashStyle = DashStyle.Dot;
                    graphics.DrawLine(focusRectPen, buttonRect.Left, buttonRect.Bottom, buttonRect.Right, buttonRect.Bottom);
                    focusRectPen.Dispose();
                }
            }
        }
        #endregion

        #region Drop down button
        /// <summary>
        /// Themed state IDs match DrawButton, except that hover-free idle state needs both enabled
        /// and clickable to get 1. The classic right-to-left test reads Editor.IsRightToLeft, so
        /// Editor must be set.
        /// </summary>
        public virtual void DrawDropDownButton(Graphics graphics, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, bool enabled, bool clickable)
        {
            if (VisualStyleHelper.IsVisualStyleEnabled)
            {
                int stateID = (drawPressed ? (drawHoverEffect ? 3 : 2) : (drawHoverEffect ? 2 : (enabled && clickable ? 1 : 4)));
                ComboBoxParts.DropDownButton.DrawBackground(graphics, stateID, buttonRect);
            }
            else if (Editor.IsRightToLeft)
            {
                using (Bitmap b = new Bitmap(buttonRect.Width, buttonRect.Height))
                {
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        ControlPaint.DrawComboButton(g, new Rectangle(0, 0, buttonRect.Width, buttonRect.Height), (drawPressed && drawHoverEffect) ? ButtonState.Flat : enabled && clickable ? ButtonState.Normal : ButtonState.Inactive);
                    }
                    b.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    graphics.DrawImage(b, buttonRect.X, buttonRect.Y);
                }
            }
            else
                ControlPaint.DrawComboButton(graphics, buttonRect, (drawPressed && drawHoverEffect) ? ButtonState.Flat : enabled && clickable ? ButtonState.Normal : ButtonState.Inactive);
        }
        #endregion

        #region Calendar control
        /// <summary>
        /// The calendar methods below all read Calendar, so it must be set before any of them is
        /// called.
        /// </summary>
        public virtual Color GetCalendarBackColor()
        {
            return this.Calendar.BackColor;
        }

        public virtual Color GetCalendarHeaderBackColor()
        {
            return this.Calendar.TitleBackColor;
        }

        public virtual Color GetCalendarFooterBackColor()
        {
            // The footer shares the calendar body's back color rather than the title color.
            return this.Calendar.BackColor;
        }

        /// <summary>
        /// A disabled calendar always shows its title in GrayText, whatever TitleForeColor holds.
        /// </summary>
        public virtual Color GetCalendarTitleForeColor()
        {
            if (Calendar.Enabled)
                return Calendar.TitleForeColor;
            else
                return SystemColors.GrayText;
        }

        /// <summary>
        /// Themed state IDs run from 13 to 16: pressed with hover 15, pressed or hover alone 14,
        /// idle 13 when enabled and 16 when disabled. The classic path shows Pushed and Flat only
        /// when both pressed and hovered.
        /// </summary>
        public virtual void DrawCalendarRightNavButton(Graphics graphics, Rectangle rect, bool drawPressed, bool drawHoverEffect)
        {
            if (VisualStyleHelper.IsVisualStyleEnabled)
            {
                int stateID = (drawPressed ? (drawHoverEffect ? 15 : 14) : (drawHoverEffect ? 14 : Calendar.Enabled ? 13 : 16));
                ScrollBarParts.ArrowButton.DrawBackground(graphics, stateID, rect);
            }
            else
            {
                if (Calendar.RightToLeft == RightToLeft.Yes)
                {
                    using (Bitmap b = new Bitmap(rect.Width, rect.Height))
                    {
                        using (Graphics g = Graphics.FromImage(b))
                        {
                            ControlPaint.DrawScrollButton(g,
                                                  new Rectangle(0, 0, rect.Width, rect.Height),
                                                  ScrollButton.Right,
                                                  (drawPressed && drawHoverEffect) ? ButtonState.Pushed | ButtonState.Flat : Calendar.Enabled ? ButtonState.Normal : ButtonState.Inactive);
                        }
                        b.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        graphics.DrawImage(b, rect.X, rect.Y);
                    }
                }
                else
                    ControlPaint.DrawScrollButton(graphics,
                                                  rect,
                                                  ScrollButton.Right,
                                                  (drawPressed && drawHoverEffect) ? ButtonState.Pushed | ButtonState.Flat : Calendar.Enabled ? ButtonState.Normal : ButtonState.Inactive);
            }
        }

        /// <summary>
        /// Mirror of DrawCalendarRightNavButton using the left arrow and themed state IDs 9 to 12
        /// in the same order.
        /// </summary>
        public virtual void DrawCalendarLeftNavButton(Graphics graphics, Rectangle rect, bool drawPressed, bool drawHoverEffect)
        {
            if (VisualStyleHelper.IsVisualStyleEnabled)
            {
                int stateID = (drawPressed ? (drawHoverEffect ? 11 : 10) : (drawHoverEffect ? 10 : Calendar.Enabled ? 9 : 12));
                ScrollBarParts.ArrowButton.DrawBackground(graphics, stateID, rect);
            }
            else
            {
                if (Calendar.RightToLeft == RightToLeft.Yes)
                {
                    using (Bitmap b = new Bitmap(rect.Width, rect.Height))
                    {
                        using (Graphics g = Graphics.FromImage(b))
                        {
                            ControlPaint.DrawScrollButton(g,
                                                      new Rectangle(0, 0, rect.Width, rect.Height),
                                                      ScrollButton.Left,
                                                      (drawPressed && drawHoverEffect) ? ButtonState.Pushed | ButtonState.Flat : Calendar.Enabled ? ButtonState.Normal : ButtonState.Inactive);
                        }
                        b.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        graphics.DrawImage(b, rect.X, rect.Y);
                    }
                }
                else
                    ControlPaint.DrawScrollButton(graphics,
                                                  rect,
                                                  ScrollButton.Left,
                                                  (drawPressed && drawHoverEffect) ? ButtonState.Pushed | ButtonState.Flat : Calendar.Enabled ? ButtonState.Normal : ButtonState.Inactive);
            }
        }

        /// <summary>
        /// The three background methods fill the whole rectangle with the color from their Get
        /// method, so overriding that method alone recolors the area.
        /// </summary>
        public virtual void DrawCalendarHeaderBackground(Graphics graphics, Rectangle rect)
        {
            using (Brush brush = new SolidBrush(GetCalendarHeaderBackColor()))
            {
                graphics.FillRectangle(brush, rect);
            }
        }

        public virtual void DrawCalendarFooterBackground(Graphics graphics, Rectangle rect)
        {
            using (Brush brush = new SolidBrush(GetCalendarFooterBackColor()))
            {
                graphics.FillRectangle(brush, rect);
            }
        }

        public virtual void DrawCalendarControlBackground(Graphics graphics, Rectangle rect)
        {
            using (Brush brush = new SolidBrush(GetCalendarBackColor()))
            {
                graphics.FillRectangle(brush, rect);
            }
        }

        /// <summary>
        /// Draws only a separator line along the bottom edge of dayNamesRect, spanning the inner
        /// rectangle's width; Right minus 1 keeps the line inside, since Right is one past the last
        /// pixel.
        /// </summary>
        public virtual void DrawCalendarDayNamesBackground(Graphics graphics, Rectangle dayNamesRect, Rectangle dayNamesInternalRect)
        {
            int height = dayNamesRect.Bottom;

            using (Pen pen = new Pen(Calendar.DayNamesForeColor))
            {
                graphics.DrawLine(pen,
                                  dayNamesInternalRect.Left,
                                  height,
                                  dayNamesInternalRect.Right - 1,
                                  height);
            }
        }

        /// <summary>
        /// Text is centered in both directions on one line; for a right-to-left calendar it also
        /// gets right-to-left reading order and right alignment.
        /// </summary>
        public virtual void DrawCalendarDayName(Graphics graphics, string dayName, Rectangle dayNameRect)
        {
            Win32Calls.DrawText(graphics,
                                             dayName,
                                             ref dayNameRect,
                                             Calendar.Font,
                                             Calendar.DayNamesForeColor,
                                             (int)Win32Calls.DrawTextParameters.DT_CENTER | (int)Win32Calls.DrawTextParameters.DT_VCENTER | (int)Win32Calls.DrawTextParameters.DT_SINGLELINE | (Calendar.RightToLeft == RightToLeft.Yes ? (int)Win32Calls.DrawTextParameters.DT_RTLREADING | (int)Win32Calls.DrawTextParameters.DT_RIGHT : 0));
        }

        /// <summary>
        /// isSameMonth compares only the month number with the calendar's date, or today's when no
        /// date is set. isEnabled requires the date to lie within MinDate and MaxDate inclusive.
        /// </summary>
        public virtual void DrawCalendarDayNumber(Graphics graphics, Rectangle rect, DateTime dateToDraw, bool mouseOver, bool selected, bool isToday)
        {
            DateTime date = (Calendar.Date.HasValue ? Calendar.Date.Value : DateTime.Today);

            bool isSameMonth = (dateToDraw.Month == date.Month);
            bool isEnabled = (dateToDraw <= Calendar.MaxDate) && (dateToDraw >= Calendar.MinDate);

            double H, S, L;

            #region Calculate colors
            RGBtoHSL(Calendar.SelectedDateBackColor,
                     out H,
                     out S,
                     out L);

            // Moves lightness two thirds of the way toward white; L 0.4 becomes 0.4 + 2 × 0.6 / 3
            // = 0.8.
            Color hoverBackColor = HSLtoRGB(H,
                                            S,
                                            L + (2.0 * (1.0 - L) / 3.0));

            RGBtoHSL(Calendar.TrailingForeColor,
                     out H,
                     out S,
                     out L);

            // Moves lightness halfway toward white; L 0.4 becomes 0.4 + 0.6 / 2 = 0.7.
            Color disabledForeColor = HSLtoRGB(H,
                                               S,
                                               L + ((1.0 - L) / 2.0));

            Color fontColor;

            // Order decides the text color: out of range first, then hover or selected, then
            // current month, then trailing days of other months.
            if (!isEnabled)
                fontColor = disabledForeColor;
            else if (mouseOver || selected)
                fontColor = Calendar.SelectedDateForeColor;
            else if (isSameMonth)
                fontColor = Calendar.ForeColor;
            else
                fontColor = Calendar.TrailingForeColor;
            #endregion

            // A selected cell is filled even when out of range; a hovered cell is filled only when
            // in range.
            if (selected)
            {
                using (Brush backBrush = new SolidBrush(Calendar.SelectedDateBackColor))
                {
                    graphics.FillRectangle(backBrush, rect);
                }
            }
            else if (mouseOver)
            {
                if (isEnabled)
                    using (Brush backBrush = new SolidBrush(hoverBackColor))
                    {
                        graphics.FillRectangle(backBrush, rect);
                    }
            }

            Win32Calls.DrawText(graphics,
                                             dateToDraw.Day.ToString(),
                                             ref rect,
                                             Calendar.Font,
                                             fontColor,
                                             (int)Win32Calls.DrawTextParameters.DT_CENTER | (int)Win32Calls.DrawTextParameters.DT_VCENTER | (int)Win32Calls.DrawTextParameters.DT_SINGLELINE | (Calendar.RightToLeft == RightToLeft.Yes ? (int)Win32Calls.DrawTextParameters.DT_RTLREADING | (int)Win32Calls.DrawTextParameters.DT_RIGHT : 0));

            if (isToday)
            {
                // Width and height shrink by 1 because DrawRectangle's outline extends one pixel
                // past the given size, and this keeps the today frame inside the cell.
                Rectangle rect2 = rect;
                rect2.Width -= 1;
                rect2.Height -= 1;

                using (Pen rectPen = new Pen(Calendar.TodayRectColor))
                {
                    graphics.DrawRectangle(rectPen, rect2);
                }
            }
        }

        /// <summary>
        /// Draws the dotted focus frame only for dates within MinDate and MaxDate.
        /// </summary>
        public virtual void DrawCalendarFocusOnClickedDayNumber(Graphics graphics, Rectangle rect, DateTime dateToDraw)
        {
            bool isEnabled = (dateToDraw <= Calendar.MaxDate) && (dateToDraw >= Calendar.MinDate);

            if (isEnabled)
                ControlPaint.DrawFocusRectangle(graphics,
                                                rect);
        }

        /// <summary>
        /// The button looks enabled only when the calendar is enabled and its today button is
        /// enabled, while the label color follows Calendar.Enabled alone.
        /// </summary>
        public virtual void DrawCalendarButton(Graphics graphics, Rectangle rect, string label, bool isPushed, bool mouseOver)
        {
            DrawButton(graphics,
                       rect,
                       isPushed,
                       mouseOver,
                       Calendar.Enabled ? Calendar.IsTodayEnabled : false,
                       true);

            // When pressed under the mouse the label shifts one pixel down and one pixel toward
            // the reading direction, to sit with the sunken face. rect is a struct copy, so the
            // caller's rectangle is unchanged.
            if (isPushed && mouseOver)
                rect.Offset(Calendar.RightToLeft == RightToLeft.Yes ? -1 : 1, 1);

            Win32Calls.DrawText(graphics,
                                             label,
                                             ref rect,
                                             Calendar.Font,
                                             GetButtonTextColor(Calendar.Enabled),
                                             (int)Win32Calls.DrawTextParameters.DT_CENTER | (int)Win32Calls.DrawTextParameters.DT_VCENTER | (int)Win32Calls.DrawTextParameters.DT_SINGLELINE | (Calendar.RightToLeft == RightToLeft.Yes ? (int)Win32Calls.DrawTextParameters.DT_RTLREADING | (int)Win32Calls.DrawTextParameters.DT_RIGHT : 0));
        }

        /// <summary>
        /// Returns a new Font each call; the caller owns it and must dispose it, as
        /// GetCalendarHeaderHeight does.
        /// </summary>
        public virtual Font GetCalendarHeaderFont()
        {
            return new Font(Calendar.Font, FontStyle.Bold);
        }

        public virtual int GetCalendarHeaderHeight()
        {
            using (Font headerFont = GetCalendarHeaderFont())
            {
                // Takes the larger of two header font lines and the scroll bar height plus 2; font
                // height 13 and scroll bar 17 give max(26, 19) = 26.
                return Math.Max(headerFont.Height * 2, SystemInformation.HorizontalScrollBarHeight + 2);
            }
        }

        /// <summary>
        /// Null here means no custom region is supplied.
        /// </summary>
        public virtual System.Drawing.Region GetRegion()
        {
            return null;
        }
        #endregion

        #region Properties
        public virtual System.Windows.Forms.Padding ControlBorderSize
        {
            get
            {
                // Half the gap between outer and client width; 104 and 100 give 2 per side, and an
                // odd gap rounds down. Throws when neither Editor nor Calendar is set.
                return new System.Windows.Forms.Padding((OwnerControl.Width - OwnerControl.ClientSize.Width)/2);
            }
        }
        #endregion
    }
}
