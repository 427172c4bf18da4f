/*
 * A borderless topmost popup form that hosts the drop-down content of a DropDownButtonField.
 * SetContent parents the content control and sizes the form to it. It places the form under the
 * editor, or above it when there is no room below, and turns on a message hook whose focus-loss
 * handling raises MustBeClosed; hiding the form turns the hook off. Enter, F4 and Alt+Up/Down also
 * request closing. When Resizable is set, a grip at the left corner of the top or bottom side lets
 * the user drag the size, bounded by MinSize, while DoModalLoop pumps messages until the form is
 * hidden.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Support;

namespace RenbeTra.SmartFieldPackEditor
{
	public class DropDownContainer : Form, IDropDownContainer
	{
		internal delegate void MustBeClosedEventHandler(object sender, CloseRequestEventArgs e);
		internal event MustBeClosedEventHandler MustBeClosed;
		/// <summary>
		/// Stops focus-loss watching until SetContent hooks it again.
		/// </summary>
		public void CancelMessageHook()
		{
			if (messageHook != null)
			{
				messageHook.Hooked = false;
			}
		}

		public bool Resizable
		{
			get { return resizable; }
			set { resizable = value; }
		}

		private enum ResizeHandle { None, Edge, BottomLeft, TopLeft }
		public static readonly int ResizeGripHeight;
		public static readonly Size MinSize;
		private ResizeHandle resizingMode = ResizeHandle.None;

		/// <summary>
		/// Set while MustBeClosed handlers run, so a close request raised from inside a handler is
		/// dropped.
		/// </summary>
		private bool raisingMustBeClosed;
		private IDropDownContent dropDownContent;
		private ControlMessageHook messageHook;

		/// <summary>
		/// The grip square is one scroll-bar height tall; the minimum size is four scroll-bar
		/// widths by four scroll-bar heights.
		/// </summary>
		static DropDownContainer()
		{
			ResizeGripHeight = SystemInformation.HorizontalScrollBarHeight;
			MinSize = new Size(SystemInformation.VerticalScrollBarWidth * 4,
				SystemInformation.HorizontalScrollBarHeight * 4);
		}

		private Point resizeMouseLocation = Point.Empty;
		private DropDownButtonField parentField = null;
		public DropDownContainer(DropDownButtonField parentField)
		{
			this.parentField = parentField;

			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			ControlBox = false;
			MinimizeBox = false;
			MaximizeBox = false;
			SetStyle(ControlUtils.DoubleBufferStyle, true);
			// Redraw on resize is off; OnMouseMove calls Refresh itself after a drag changes the
			// bounds.
			SetStyle(ControlStyles.ResizeRedraw, false);
			SetStyle(ControlStyles.UserMouse, true);
			messageHook = new ControlMessageHook(this, this);

		}

		private bool resizable = false;

		private bool _resizeTop;
		public bool ResizeTop
		{
			get
			{
				return _resizeTop;
			}
			// Reserves ResizeGripHeight + 1 pixels of padding on the grip side and drops the
			// cached grip image, but only when resizable is already true, so Resizable has to be
			// set before ResizeTop.
			set
			{
				DockPadding.Top = 0;
				DockPadding.Bottom = 0;
				_resizeTop = value;
				if (resizable)
				{
					if (resizeGripImage != null)
						resizeGripImage.Dispose();
					resizeGripImage = null;
					if (_resizeTop) DockPadding.Top = ResizeGripHeight + 1;
					else DockPadding.Bottom = ResizeGripHeight + 1;
				}
			}
		}

		public void SetContent(IDropDownContent control)
		{
			if (control == null)
			{
				if (dropDownContent != null)
				{
					((Control)dropDownContent).Resize -= new EventHandler(Content_Resize);
					// The content is unhooked, removed and disposed here, so the container owns it
					// from SetContent on.
					Controls.Remove((Control)dropDownContent);
					((Control)dropDownContent).Dispose();
					dropDownContent = null;
				}
			}
			else
			{
				dropDownContent = control;
				dropDownContent.DropDownContainer = this;
				Control cont = dropDownContent as Control;
				if (cont != null)
				{
					cont.Resize += new EventHandler(Content_Resize);
					cont.Parent = this;
					// Sizes and places the form at once rather than waiting for the first content
					// resize.
					Content_Resize(null, null);
				}
				messageHook.Hooked = true;
			}
		}

		private void Content_Resize(object sender, EventArgs e)
		{
			Control ctrl = dropDownContent as Control;
			FieldPackEditor editor = parentField.OwnerFieldPack.OwnerEditor;

			// The form takes the content's exact size. x is the editor's right inner edge minus
			// the form width (0 in right-to-left), and y is just below the client area, both
			// converted to screen coordinates.
			this.Size = new Size(ctrl.Width, ctrl.Height);
			Rectangle wa = Screen.FromPoint(Control.MousePosition).WorkingArea;
			Point p = editor.PointToScreen(new Point(editor.IsRightToLeft ?
				0 : editor.Width - (editor.Width - editor.ClientSize.Width) / 2 - this.Width,
				editor.ClientSize.Height + (editor.Height - editor.ClientSize.Height) / 2 - 1));
			// Keeps one pixel inside the working area of the screen under the mouse: with a right
			// edge of 1920 and a width of 200, x 1800 becomes 1719.
			if (p.X < wa.Left + 1)
				p.X = wa.Left + 1;
			else if (p.X + this.Width > wa.Right - 1)
				p.X = wa.Right - this.Width - 1;

			// With no room below, the form goes 2 pixels above the editor's top-left point.
			if (p.Y + this.Height > wa.Bottom)
			{
				Point p2 = editor.PointToScreen(new Point(0, 0));
				p.Y = p2.Y - this.Height - 2;
			}
			this.Location = p;
		}

		public IDropDownContent DropDownContent
		{
			get { return dropDownContent; }
		}

		public Control ContentControl
		{
			get { return dropDownContent as Control; }
		}

		public int SelectedIndex
		{
			get
			{
				if (dropDownContent != null)
				{
					return dropDownContent.GetSelectedIndex();
				}
				else
					return -1;

			}
		}

		[CLSCompliant(false)]
		public bool OnMessageHooked(Control control, uint message, IntPtr wParam, IntPtr lParam)
		{
			const int WM_KILLFOCUS = 0x0008;
			// The wParam of WM_KILLFOCUS is the window receiving focus. Focus moving within the
			// popup is ignored, as is focus moving to the editor while the mouse is over the
			// parent field. Any other move raises a close request marked as lost focus.
			if (message == WM_KILLFOCUS)
			{
				if (control != null && Contains(control))
				{
					if (!Win32Calls.IsChild(Handle, wParam))
					{
						Control wndFocus = Control.FromHandle(wParam);
						Point ptMouse = parentField.OwnerFieldPack.OwnerEditor.PointToClient(Control.MousePosition);
						if (wndFocus != parentField.OwnerFieldPack.OwnerEditor ||
							parentField.OwnerFieldPack.OwnerEditor.HitTest(ptMouse) != parentField)
						{
							FireMustBeClosedEvent(true, wndFocus);
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Both overloads share the reentrancy guard; this one reports a focus loss and the window
		/// taking focus, the other passes the toBeValidated flag.
		/// </summary>
		public void FireMustBeClosedEvent(bool reasonLostFocus, Control wndTakingFocus)
		{
			if (raisingMustBeClosed) return;
			raisingMustBeClosed = true;
			if (MustBeClosed != null)
				MustBeClosed(this, new CloseRequestEventArgs(reasonLostFocus, wndTakingFocus));
			raisingMustBeClosed = false;
		}
		public void FireMustBeClosedEvent(bool toBeValidated)
		{
			if (raisingMustBeClosed) return;
			raisingMustBeClosed = true;
			if (MustBeClosed != null)
				MustBeClosed(this, new CloseRequestEventArgs(toBeValidated));
			raisingMustBeClosed = false;
		}

		private Bitmap resizeGripImage = null;
		private Bitmap CreateResizeGripImages(Graphics graphics)
		{
			if (resizeGripImage == null)
			{
				// Drawn once and cached. ControlPaint draws a bottom-right grip, so the transform
				// mirrors it horizontally (and vertically when ResizeTop) to fit the left corner
				// where it is painted.
				resizeGripImage = new Bitmap(ResizeGripHeight, ResizeGripHeight, graphics);
				using (Graphics g = Graphics.FromImage(resizeGripImage))
				{
					Matrix m = new Matrix();
					m.Translate(ResizeGripHeight + 1, ResizeTop ? ResizeGripHeight + 1 : 0);
					m.Scale(-1, ResizeTop ? -1 : 1);
					g.Transform = m;
					ControlPaint.DrawSizeGrip(g, BackColor, 0, 0, ResizeGripHeight, ResizeGripHeight);
					g.ResetTransform();
				}
				// BackColor pixels become transparent, so only the grip marks are drawn over the
				// form.
				resizeGripImage.MakeTransparent(BackColor);
			}
			return resizeGripImage;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (resizable)
			{
				// Paints the grip at the left, at the top (y -1) or near the bottom, then a
				// ControlDark line between the grip strip and the content.
				Rectangle r = new Rectangle(0, ResizeTop ? -1 : Height - ResizeGripHeight - 3, ResizeGripHeight, ResizeGripHeight);
				e.Graphics.DrawImage(CreateResizeGripImages(e.Graphics), r);
				int y = ResizeTop ? ContentControl.Top - 1 : ContentControl.Bottom;
				Pen p = new Pen(SystemColors.ControlDark, 1);
				e.Graphics.DrawLine(p, 0, y, Width, y);
				p.Dispose();
			}
		}

		private ResizeHandle ComputeMouseResizePos(Point pt)
		{
			// The corner square takes priority over the edge strip, which is half a grip height
			// tall and spans the whole width.
			if (ResizeTop)
			{
				Rectangle r = new Rectangle(0, 0, ResizeGripHeight, ResizeGripHeight);
				if (r.Contains(pt))
					return ResizeHandle.TopLeft;
			}
			else
			{
				Rectangle r = new Rectangle(0, Height - ResizeGripHeight, ResizeGripHeight, ResizeGripHeight);
				if (r.Contains(pt))
					return ResizeHandle.BottomLeft;
			}

			int h = ResizeGripHeight / 2;
			Rectangle rEdge = new Rectangle(0, ResizeTop ? 0 : Height - h, Width, h);
			if (rEdge.Contains(pt))
				return ResizeHandle.Edge;
			return ResizeHandle.None;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				resizingMode = ComputeMouseResizePos(new Point(e.X, e.Y));
				if (resizingMode != ResizeHandle.None)
				{
					resizeMouseLocation = PointToScreen(new Point(e.X, e.Y));
					Capture = true;
				}
			}
			base.OnMouseDown(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (resizingMode != ResizeHandle.None)
			{
				Point ptScreen = PointToScreen(new Point(e.X, e.Y));
				// Both handles sit at the left, so moving left widens the form: the left edge
				// follows dx and the right edge stays put. Edge drags change only the height.
				int dy = ptScreen.Y - resizeMouseLocation.Y;
				int dx = resizingMode == ResizeHandle.Edge ? 0 : ptScreen.X - resizeMouseLocation.X;
				// Clamps at MinSize and shifts the anchor, so the mouse has to come back past the
				// clamp point before the form grows again. E.g. a bottom drag with height 100,
				// minimum 60 and dy -50 gives dy -40 and a height of 60.
				if (Width - dx < MinSize.Width)
				{
					dx = Width - MinSize.Width;
					resizeMouseLocation.X = Right - MinSize.Width + (resizeMouseLocation.X-Left);
				}
				else
					resizeMouseLocation.X = ptScreen.X;

				// With the grip on top, dragging up grows the height and moves the top; with it at
				// the bottom, dragging down grows the height and the top stays.
				if (ResizeTop)
				{
					if (Height - dy < MinSize.Height)
					{
						dy = Height - MinSize.Height;
						resizeMouseLocation.Y = Bottom - MinSize.Height + (resizeMouseLocation.Y-Top);
					}
					else
						resizeMouseLocation.Y = ptScreen.Y;
				}
				else
				{
					if (Height + dy < MinSize.Height)
					{
						dy = MinSize.Height - Height;
						resizeMouseLocation.Y = Top + MinSize.Height +  (resizeMouseLocation.Y - Bottom);
					}
					else
						resizeMouseLocation.Y = ptScreen.Y;
				}

				Rectangle rOld = Bounds;
				if (ResizeTop)
					Bounds = new Rectangle(Left + dx, Top + dy, Width - dx, Height - dy);
				else
					Bounds = new Rectangle(Left + dx, Top, Width - dx, Height + dy);
				// Repaints only when the bounds really changed.
				if (rOld != Bounds)
					Refresh();
			}
			else
			{
				// When not dragging, shows the resize cursor for the handle under the mouse, or
				// the default cursor.
				ResizeHandle rm = ComputeMouseResizePos(new Point(e.X, e.Y));
				switch(rm)
                {
					case ResizeHandle.Edge:
						Cursor = Cursors.SizeNS;
					break;
					case ResizeHandle.BottomLeft:
						Cursor = Cursors.SizeNESW;
					break;
					case ResizeHandle.TopLeft:
						Cursor = Cursors.SizeNWSE;
					break;
					default:
						Cursor = null;
					break;
				}
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			Cursor = null;
			base.OnMouseLeave(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Releasing the left button ends any drag and the mouse capture.
			if (e.Button == MouseButtons.Left)
			{
				resizingMode = ResizeHandle.None;
				Capture = false;
			}
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		protected override bool ProcessKeyPreview(ref Message m)
		{
			const int WM_KEYDOWN = 0x0100;
			const int WM_SYSKEYDOWN = 0x0104;

			// Enter and F4, or Alt+Down and Alt+Up, ask to close with validation and are consumed;
			// other keys pass on normally.
			if (m.Msg == WM_KEYDOWN)
			{
				Keys k = (Keys)(int)m.WParam;
				switch (k)
				{
					case Keys.Return:
					case Keys.F4:
						FireMustBeClosedEvent(true);
						return true;
					default:
						break;
				}
			}
			else if (m.Msg == WM_SYSKEYDOWN)
			{
				Keys k = (Keys)(int)m.WParam;
				switch (k)
				{
					case Keys.Down:
					case Keys.Up:
						FireMustBeClosedEvent(true);
						return true;
				}
			}
			return false;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			// Hiding stops focus-loss watching; the grip image is dropped either way and rebuilt
			// on the next paint.
			if (!Visible)
				messageHook.Hooked = false;
			if (resizeGripImage != null)
				resizeGripImage.Dispose();
			resizeGripImage = null;
			base.OnVisibleChanged(e);
		}

		protected override CreateParams CreateParams
		{
			[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				const int WS_EX_TOOLWINDOW = 0x00000080;
				const int WS_EX_TOPMOST = 0x00000008;
				const int WS_POPUP = unchecked((int)0x80000000);
				const int WS_BORDER = 0x00800000;
				const int WS_EX_CLIENTEDGE = 0x00000200;

				// Visual styles decide how Fixed3D is drawn. On runtime 1.x a helper answers;
				// otherwise Application.RenderWithVisualStyles is read by reflection.
				bool winXP;
				if (Environment.Version.Major == 1)
					winXP = VisualStyleHelper.IsVisualStyleEnabled;
				else
					winXP = (bool)typeof(System.Windows.Forms.Form).Assembly.GetType("System.Windows.Forms.Application").GetProperty("RenderWithVisualStyles").GetValue(null, null);

				CreateParams cp = base.CreateParams;
				// The tool-window style keeps the form off the taskbar and out of the Alt+Tab
				// list; topmost and popup let it float over the owner without a caption.
				cp.ExStyle |= WS_EX_TOOLWINDOW | WS_EX_TOPMOST;
				cp.Style |= WS_POPUP;

				// The constructor sets None, so these cases apply only if FormBorderStyle is
				// changed later. FixedSingle gets a thin border; Fixed3D gets a thin border with
				// visual styles and a sunken client edge without them.
				switch (FormBorderStyle)
				{
					case FormBorderStyle.FixedSingle:
						cp.Style |= WS_BORDER;
						break;

					case FormBorderStyle.Fixed3D:
						if (winXP)
						{
							cp.Style |= WS_BORDER;
						}
						else
						{
							cp.ExStyle |= WS_EX_CLIENTEDGE;
						}
						break;
				}
				return cp;
			}
		}

		public void DoModalLoop()
		{
			// Pumps messages with DoEvents while the form is visible, waiting up to 250 ms between
			// passes so the loop does not spin; a close handler that hides the form ends it.
			Focus();
			while (Visible)
			{
				Application.DoEvents();
				Win32Calls.MsgWaitForMultipleObjects(0, IntPtr.Zero, true, 250, 255);
			}
		}
	}
}
