/*
 * Wraps a borderless text box as a field pack, so the box's text is the pack's value.
 * RepositionFields reserves the span from the editor's left offset to the extremity button pack,
 * or to the client edge if there is none. ApplyTextBoxLayout sizes the box to that span and
 * centres it vertically. DetachTextBox removes and disposes the box.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RenbeTra.SmartFieldPackEditor
{
	#region TextboxFieldPack class
	/// <summary>
	/// VS .NET Textbox
	/// </summary>
	public class TextboxFieldPack : FieldPack
	{
		public static readonly string FieldPackName = "TextboxFieldPack";
		private FpeTextBox textBox;

		#region constructors
		public TextboxFieldPack() : base()
		{
			this.Name = FieldPackName;
			this.textBox = new FpeTextBox();
			this.Value = "";
		}
		#endregion // constructors

		public TextBox TextBox
		{
			get { return this.textBox; }
		}

		#region fields management
		/// <summary>
		/// Places the text box inside the editor and gives it the editor's look.
		/// </summary>
		internal void ApplyTextBoxLayout()
		{
			textBox.BorderStyle = BorderStyle.None;
			textBox.Parent = OwnerEditor;
			textBox.Font = OwnerEditor.Font;
			textBox.BackColor = OwnerEditor.DrawManager.GetEditorBackColor();
			textBox.ForeColor = OwnerEditor.ForeColor;

			textBox.Left = OwnerEditor.Offset.Width;
			textBox.Width = CurrentlyDisplayedAtRect.Width;

			// Centres the font height in the client height, and an odd remainder puts the extra
			// pixel above. For example, height 20 and font 13 leave 7, so top is 3 + 1 plus the
			// vertical offset.
			int remainingHeight = OwnerEditor.ClientSize.Height - textBox.Font.Height;
			int top = remainingHeight / 2 + OwnerEditor.Offset.Height;
			if(remainingHeight % 2 == 1)
			{
				top += 1;
			}
			textBox.Top = top;
		}

		internal void DetachTextBox()
		{
			OwnerEditor.Controls.Remove(this.textBox);
			this.textBox.Dispose();
			this.textBox = null;
		}

		public override object Value
		{
			get { return this.textBox.Text; }
			set 
			{ 
				// Any object is stored as its ToString text, and any assignment clears IsNull.
				this.textBox.Text = value.ToString(); 
				this.IsNull = false;
			}
		}

		public void Focus()
		{
			if(textBox != null)
			{
				textBox.Focus();
			}
		}

		public override void RepositionFields(Graphics graphics, Rectangle availableRect)
		{
			ExtremityButtonPack maxRangeButtonPack = OwnerEditor.GetFieldPack(ExtremityButtonPack.FieldPackName) as ExtremityButtonPack;
			int right = 0;
			if (maxRangeButtonPack == null)
			{
				right = OwnerEditor.ClientSize.Width;
			}
			else
			{
				// Ends one pixel before the button pack's left edge.
				right = maxRangeButtonPack.CurrentlyDisplayedAtRect.Left - 1;
			}
			base.CurrentlyDisplayedAtRect = new Rectangle(OwnerEditor.Offset.Width, availableRect.Top, right - OwnerEditor.Offset.Width, availableRect.Height);
		}
		#endregion fields management
	}
	#endregion TextboxFieldPack class
}
