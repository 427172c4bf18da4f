/*
 * A read-only, non-selectable spin button drawn at the editor's edge that steps whichever field is
 * selected in the editor up or down. A mouse press picks the top or bottom half, captures the
 * mouse, steps once and starts a repeat timer that speeds up while the button is held. Mouse moves
 * track hovering and pause or resume repeating as the pointer leaves or re-enters the pressed
 * half; releasing inside the button or leaving it ends the sequence. Drawing is delegated to the
 * owning editor, using the clicked and hovered state kept here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor
{
    public class UpDownButtonField : Field
    {
        public static readonly string UpDownButtonFieldName = "UpDown";

        public enum ButtonID
        {
            None = 0,
            Up,
            Down
        };

        public UpDownButtonField()
        {
            Name = UpDownButtonFieldName;
            ReadOnly = true;
            Actionable = true;
        }

        /// <summary>
        /// Always reports false and ignores assignments, so the button can never receive selection.
        /// </summary>
        public override bool Selectable
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public override Size GetSize(Graphics graphics)
        {
            // As wide as a vertical scroll bar and as tall as the editor's client area.
            return new Size(SystemInformation.VerticalScrollBarWidth, OwnerFieldPack.OwnerEditor.ClientRectangle.Height);
        }

        public override void Draw(Graphics graphics, Rectangle rect, bool selected)
        {
            rect = TranformRectIfRTL(rect);

            OwnerFieldPack.OwnerEditor.DrawUpDownButton(graphics, rect, CurrentClickedButton, CurrentHoveredButton, OwnerFieldPack.OwnerEditor.Enabled, OwnerFieldPack.Enabled);
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            if (OwnerFieldPack.Enabled)
            {
                Rectangle rect = OwnerFieldPack.OwnerEditor.RectangleWithoutBorder(CurrentlyDisplayedAtRect);
                // Clicks above the vertical middle of the border-free rectangle count as Up; the
                // middle line and below count as Down.
                if (e.Y < rect.Height / 2)
                    m_currentButtonDown = CurrentClickedButton = ButtonID.Up;
                else
                    m_currentButtonDown = CurrentClickedButton = ButtonID.Down;

                OwnerFieldPack.OwnerEditor.Invalidate();

                // Capturing the mouse keeps move and up events coming to the editor while the
                // pointer is outside; the timer and move tracking check it.
                OwnerFieldPack.OwnerEditor.Capture = true;
                CurrentClickActionStep(CurrentClickedButton);
                StartTimer();
            }

            base.OnMouseDown(e);
        }

        private void CurrentClickActionStep(ButtonID buttonClicked)
        {
            Field currentlySelectedField = OwnerFieldPack.OwnerEditor.SelectedField;
            if (currentlySelectedField != null)
            {
                // Ends any typing in progress on the selected field before stepping it.
                currentlySelectedField.EditionInProgress = false;

                if (CurrentClickedButton == ButtonID.Up)
                    currentlySelectedField.Increment();
                else
                    currentlySelectedField.Decrement();
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            Rectangle rect = OwnerFieldPack.OwnerEditor.RectangleWithoutBorder(CurrentlyDisplayedAtRect);

            if (OwnerFieldPack.OwnerEditor.Capture)
            {
                // While the button is held, only the half that was originally pressed counts:
                // leaving it stops repeating and shows the button released, and returning restarts
                // the timer from its initial delay.
                Rectangle buttonHalfwayRect = rect;
                buttonHalfwayRect.Height = buttonHalfwayRect.Height / 2;

                if (m_currentButtonDown == ButtonID.Down)
                    buttonHalfwayRect.Y = buttonHalfwayRect.Y + buttonHalfwayRect.Height;

                if (buttonHalfwayRect.Contains(e.X, e.Y))
                {
                    if (CurrentClickedButton != m_currentButtonDown)
                    {
                        StartTimer();
                        CurrentClickedButton = m_currentButtonDown;
                        OwnerFieldPack.OwnerEditor.Invalidate();
                    }
                }
                else if (CurrentClickedButton != ButtonID.None)
                {
                    StopTimer();
                    CurrentClickedButton = ButtonID.None;
                    OwnerFieldPack.OwnerEditor.Invalidate();
                }
            }

            // Hover halves use the rounded half height and start at y 0; a pointer outside both
            // leaves the last hovered button unchanged.
            int halfHeight = (int)Math.Round((double)rect.Height / 2);
            int width = rect.Width;
            Rectangle buttonUpRect = new Rectangle(rect.Left, 0, width, halfHeight);
            Rectangle buttonDownRect = new Rectangle(rect.Left, halfHeight, width, halfHeight);

            if (buttonUpRect.Contains(e.X, e.Y))
            {
                CurrentHoveredButton = ButtonID.Up;
                OwnerFieldPack.OwnerEditor.Invalidate();
            }
            else if (buttonDownRect.Contains(e.X, e.Y))
            {
                CurrentHoveredButton = ButtonID.Down;
                OwnerFieldPack.OwnerEditor.Invalidate();
            }

            base.OnMouseMove(e);
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            Rectangle rect = OwnerFieldPack.OwnerEditor.RectangleWithoutBorder(CurrentlyDisplayedAtRect);

            // A release outside the rectangle leaves capture and pressed state as they are.
            if (rect.Contains(new Point(e.X, e.Y)))
            {
                if (e.Button == MouseButtons.Left)
                    CurrentClickedButton = ButtonID.None;

                m_currentButtonDown = ButtonID.None;

                StopTimer();

                OwnerFieldPack.OwnerEditor.Capture = false;
                OwnerFieldPack.OwnerEditor.Invalidate();
            }

            base.OnMouseUp(e);
        }

        public override void OnMouseLeave(EventArgs e)
        {
            StopTimer();
            CurrentHoveredButton = ButtonID.None;
            CurrentClickedButton = ButtonID.None;
            OwnerFieldPack.OwnerEditor.Invalidate();
            
            base.OnMouseLeave(e);
        }

        protected void StartTimer()
        {
            if (m_timer == null)
            {
                m_timer = new Timer();
                m_timer.Tick += new EventHandler(Timer_Elapsed);
            }

            // Each start resets the delay to 500 ms, so the first repeat always waits the longest.
            m_timerInterval = 500;
            m_timer.Interval = m_timerInterval;

            m_timer.Start();
        }

        protected void StopTimer()
        {
            if(m_timer != null)
            {
                // Disposing and clearing the timer means the next StartTimer builds a fresh one.
                m_timer.Stop();
                m_timer.Dispose();
                m_timer = null;
            }
        }

        private void Timer_Elapsed(object sender, EventArgs e)
        {
            if (OwnerFieldPack.OwnerEditor.Capture)
            {
                CurrentClickActionStep(CurrentClickedButton);

                // Shortens the delay by 30% each tick with integer math: 500, 350, 245, 171, 119
                // ms and so on, never below 1 ms.
                m_timerInterval *= 7;
                m_timerInterval /= 10;
                if (m_timerInterval < 1)
                    m_timerInterval = 1;

                m_timer.Interval = m_timerInterval;
            }
        }

        #region Members

        private ButtonID CurrentHoveredButton = ButtonID.None;
        private ButtonID CurrentClickedButton = ButtonID.None;
        /// <summary>
        /// Holds the half pressed at mouse-down for the whole drag, while CurrentClickedButton is
        /// cleared whenever the pointer strays off that half.
        /// </summary>
        private ButtonID m_currentButtonDown = ButtonID.None;

        private Timer m_timer;
        private int m_timerInterval;

        #endregion
    }
}
