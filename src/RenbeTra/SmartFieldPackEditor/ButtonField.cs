/*
 * Draws a push-button field inside a field pack, showing either an image or a text label, and
 * raises Clicked when a press that began on it ends while the pointer is still over it. The mouse
 * handlers keep two flags, mButtonDown and mMouseOver, which Draw passes to the owner editor's
 * DrawButton to paint the pressed and hover states, and each change invalidates the editor.
 * GetSize takes its height from the editor's client area and its width from the image, the label
 * or the scroll bar width. TextBoxButtonField paints the same button and adds a small I-beam
 * shaped mark on top.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
namespace RenbeTra.SmartFieldPackEditor
{
    public class ButtonField : Field
    {
        public static readonly string ButtonFieldName = "Button";
        private Image mImage;        
        private Boolean mButtonDown;
        private Boolean mMouseOver;
        /// <summary>
        /// Default label from the string table. The image constructor keeps it too, but GetSize and
        /// Draw test mImage first, so the label is ignored while an image is set.
        /// </summary>
        private String mLabel = Support.StringTable.GetString(4031);
        public ButtonField()
        {
            this.Name = ButtonField.ButtonFieldName;
            this.ReadOnly = true;
            this.Actionable = true;
        }
        public ButtonField(String label)
            : this()
        {
            mLabel = label;
        }
        public ButtonField(Image image)
            : this()
        {
            mImage = image;
        }
        public Image Image
        {
            get { return mImage; }
            set { mImage = value; }
        }        
        /// <summary>
        /// Always reports false, and the setter discards any value assigned.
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
        /// <summary>
        /// For an image 16 wide, the width is 24 with visual styles or 22 without. An empty or null
        /// label gives the vertical scroll bar width, and any other label gives its text width plus
        /// 10.
        /// </summary>
        public override Size GetSize(Graphics graphics)
        {
            if (mImage != null)
                return new Size(mImage.Width + (Support.VisualStyleHelper.IsVisualStyleEnabled ? 8 : 6),
                    OwnerFieldPack.OwnerEditor.ClientRectangle.Height);
            else if (mLabel == null || mLabel.Length == 0)
                return new Size(SystemInformation.VerticalScrollBarWidth,
                    OwnerFieldPack.OwnerEditor.ClientRectangle.Height);
            else
                return new Size(this.GetSize(graphics, mLabel).Width + 10,
                    OwnerFieldPack.OwnerEditor.ClientRectangle.Height);
        }
        public override void Draw(Graphics graphics, Rectangle rect, bool selected)
        {            
            rect = this.TranformRectIfRTL(rect);
            OwnerFieldPack.OwnerEditor.DrawButton(graphics, rect,
                mButtonDown, mMouseOver,
                OwnerFieldPack.OwnerEditor.Enabled, OwnerFieldPack.Enabled);
            if (mImage != null)
            {
                Int32 left, top;
                if (Support.VisualStyleHelper.IsVisualStyleEnabled)
                {
                    // Centers the image inside a 4-pixel inset, or 3 without visual styles. A
                    // 24x20 rect and a 16x16 image give left 4 + 0/2 = 4 and top 4 + (-4)/2 = 2,
                    // so a tight rect lets the image cross the inset.
                    left = 4 + (rect.Width - mImage.Width - 8) / 2;
                    top = 4 + (rect.Height - mImage.Height - 8) / 2;
                }
                else
                {
                    left = 3 + (rect.Width - mImage.Width - 6) / 2;
                    top = 3 + (rect.Height - mImage.Height - 6) / 2;
                }
                graphics.DrawImage(mImage, rect.Left + left, rect.Top + top,
                    mImage.Width, mImage.Height);
            }
            else if (mLabel != null && mLabel.Length > 0)
            {
                Font font = this.Font;
                // The label is drawn on one line and centered both ways, with right-to-left
                // reading added when the editor is right-to-left. The color is the disabled one if
                // either the editor or the pack is disabled.
                Win32Calls.DrawText(
                             graphics, mLabel, ref rect,
                            font,
                            OwnerFieldPack.OwnerEditor.DrawManager.GetButtonTextColor(
                            OwnerFieldPack.OwnerEditor.Enabled && OwnerFieldPack.Enabled),
                             Win32Calls.DT_SINGLELINE | Win32Calls.DT_CENTER |
                             Win32Calls.DT_VCENTER | (OwnerFieldPack.OwnerEditor.IsRightToLeft ? Win32Calls.DT_RTLREADING : 0));
                // A styled font is a new instance, built for this call only.
                if (font != OwnerFieldPack.Font)
                    font.Dispose();
            }
        }
        public override void OnMouseDown(MouseEventArgs e)
        {
            // A press on a disabled pack sets no flags, so the later mouse up cannot fire Clicked.
            // Capture keeps the editor receiving mouse events even if the button is released
            // outside it.
            if (OwnerFieldPack.Enabled)
            {
                mButtonDown = true;
                    mMouseOver = true;
                    OwnerFieldPack.OwnerEditor.Invalidate();
                    OwnerFieldPack.OwnerEditor.Capture = true;
            }                    
            base.OnMouseDown(e);
        }
        public override void OnMouseMove(MouseEventArgs e)
        {
            // Repaints only on the change to hovered, not on every move, and re-arms a held press
            // when the pointer comes back over the button.
            if (!mMouseOver)
            {
                mMouseOver = true;
                OwnerFieldPack.OwnerEditor.Invalidate();
            }
            base.OnMouseMove(e);
        }
        public override void OnMouseUp(MouseEventArgs e)
        {
            // Clicked fires only if the press began here and the pointer is still over the button;
            // leaving clears mMouseOver.
            if (mButtonDown)
            {
                if (mMouseOver)
                    RunButton();
            }
            // Both flags reset and capture is released after every mouse up, whether or not
            // Clicked fired.
            mButtonDown = false;
            mMouseOver = false;
            OwnerFieldPack.OwnerEditor.Invalidate();
            OwnerFieldPack.OwnerEditor.Capture = false;
            base.OnMouseUp(e);
        }
        public override void OnMouseLeave(EventArgs e)
        {
            mMouseOver = false;
            OwnerFieldPack.OwnerEditor.Invalidate();
            base.OnMouseLeave(e);
        }
        public event EventHandler Clicked;
        /// <summary>
        /// Public so Clicked can be raised without a mouse; does nothing when no handler is
        /// attached.
        /// </summary>
        public void RunButton()
        {
            if (Clicked != null)
                Clicked(this, EventArgs.Empty);
        }
    }
    public class TextBoxButtonField : ButtonField
    {
        public static readonly string TextBoxButtonFieldName = "TextBoxButton";
        public TextBoxButtonField()
        {
            this.Name = TextBoxButtonField.TextBoxButtonFieldName;
        }
        public override void Draw(Graphics graphics, Rectangle rect, bool selected)
        {
            base.Draw(graphics, rect, selected);
            using (Pen p = new Pen(OwnerFieldPack.OwnerEditor.DrawManager.GetButtonTextColor(OwnerFieldPack.OwnerEditor.Enabled && OwnerFieldPack.Enabled)))
            {
                // For a rect at (0,0) sized 24x20, the box is 4 wide from x 9 and spans y 3 to y
                // 15. This gives a vertical stroke at x 11 from y 4 to 14, with two-pixel serifs
                // at both ends.
                rect = new Rectangle(rect.Left + (rect.Width - 5) / 2, rect.Top + 3, 4, rect.Height - 8);
                graphics.DrawLine(p, rect.Left, rect.Top, rect.Left + 1, rect.Top);
                graphics.DrawLine(p, rect.Right, rect.Top, rect.Right - 1, rect.Top);
                graphics.DrawLine(p, rect.Left + 2, rect.Top + 1, rect.Left + 2, rect.Bottom - 1);
                graphics.DrawLine(p, rect.Left, rect.Bottom, rect.Left + 1, rect.Bottom);
                graphics.DrawLine(p, rect.Right, rect.Bottom, rect.Right - 1, rect.Bottom);
            }
        }
    }
}
