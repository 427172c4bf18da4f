/*
 * Boolean field that draws as a checkbox inside its owning field pack's editor and toggles on a
 * space key press or on a mouse click released over it. The _MouseDown and _MouseOver flags carry
 * press and hover state from the mouse handlers to Draw, and mouse capture is held from press to
 * release.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor
{
	public class CheckboxField : Field
	{
		public static readonly string	CheckboxFieldName = "RenbeTra.SmartFieldPackEditor.Common.Checkbox";

		public CheckboxField(bool checkedState)
			: base()
		{
			this.Name = CheckboxFieldName;
			this.Value = checkedState;
		}

		#region Specific field members

		/// <summary>
		/// Width is the system menu check-mark width; height spans the whole editor client area.
		/// </summary>
		public override System.Drawing.Size GetSize(Graphics graphics)
		{
			return new Size(SystemInformation.MenuCheckSize.Width,
				OwnerFieldPack.OwnerEditor.ClientRectangle.Height );
		}

		public bool Checked
		{
			get {return (bool)this.Value;}
			set 
			{
				// Only a real change goes through the pack, which recomputes its own value from
				// this field.
				if ((bool)this.Value != value)
				{
					base.OwnerFieldPack.ComputeAndSetValueFromField(this, value); 
				}
			}
		}

		public override string Text
		{
			get {return "";}
		}

		/// <summary>
		/// Centres a square of side Width vertically before mirroring for right-to-left layout,
		/// e.g. Height 20 and Width 12 give Y 4 and a 12-pixel square.
		/// </summary>
		public override void Draw(Graphics graphics, Rectangle rect, bool selected)
		{
			rect.Y = (rect.Height - rect.Width) / 2;
			rect.Height = rect.Width;
			rect = TranformRectIfRTL(rect);

			OwnerFieldPack.OwnerEditor.DrawCheckBox(this, graphics, rect, _MouseDown, _MouseOver, selected);
		}

		#endregion

		#region Input events

		public override bool IsValidChar(char c)
		{
			return c == ' ';
		}

		public override void OnKeyPress(KeyPressEventArgs e, out bool outOfEdition)
		{
			this.Value = !this.Checked;
			outOfEdition = false;
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			_MouseDown = true;
			_MouseOver = true;
			OwnerFieldPack.OwnerEditor.Invalidate();
			OwnerFieldPack.OwnerEditor.Capture = true;
			base.OnMouseDown(e);
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (!_MouseOver)
			{
				_MouseOver = true;
				OwnerFieldPack.OwnerEditor.Invalidate();
			}
			base.OnMouseMove(e);
		}

		public override void OnMouseLeave(EventArgs e)
		{
			_MouseOver = false;
			OwnerFieldPack.OwnerEditor.Invalidate();
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// Toggles only when the press began on this field and the pointer stayed over it;
		/// OnMouseLeave clears _MouseOver.
		/// </summary>
		public override void OnMouseUp(MouseEventArgs e)
		{
			if (_MouseDown)
			{
				if (_MouseOver)
				{
					this.Checked = !this.Checked;
				}
			}
			_MouseDown = false;
			_MouseOver = false;
			OwnerFieldPack.OwnerEditor.Invalidate();
			OwnerFieldPack.OwnerEditor.Capture = false;
			base.OnMouseUp(e);
		}
		
		private bool _MouseDown = false;
		private bool _MouseOver = false;

		#endregion
	}
}
