/*
 * Models one field of a field pack: it holds a bindable value, draws that value's text inside a
 * rectangle the caller gives, and turns keys and mouse wheel moves into calls to virtual step
 * methods that are empty here. Colours and font styles come from the owning pack unless set on the
 * field, so OwnerFieldPack must be assigned before drawing, measuring or reading those attributes.
 * OnSelect and OnDeselect add and remove a LostFocus handler on the pack's editor. Losing focus
 * ends edition, and ending edition runs CommitChanges.
 */
namespace RenbeTra.SmartFieldPackEditor
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Support;

	[ToolboxItem(false)]
	public class Field : Component, IBindableComponent
	{
		public enum TextAlignments
		{
			Left,
			Right,
			Center
		}

		public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);
		public event CancelEventHandler Validating;
		public event ValueChangedEventHandler ValueChanged;

		#region Properties

		private string name;
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private int index;
		public int Index
		{
			get { return index; }
			internal set { index = value; }
		}

		private System.Drawing.Rectangle currentlyDisplayedAtRect = Rectangle.Empty;
		public System.Drawing.Rectangle CurrentlyDisplayedAtRect
		{
			get { return currentlyDisplayedAtRect; }
			set { currentlyDisplayedAtRect = value; }
		}

		private char[] editionBuffer;
		public char[] EditionBuffer
		{
			get { return editionBuffer; }
		}

		private FieldPack ownerFieldPack;
		public virtual FieldPack OwnerFieldPack
		{
			get { return ownerFieldPack; }
			// Unhooks FontChanged from the previous pack before hooking the new one, so a field
			// moved between packs reacts only to its current pack; assigning null throws at the
			// subscription. The pack's FieldSeparatorWidth overwrites any SeparatorWidth set
			// earlier.
			set
			{
				// Stops listening to the font of the previous pack
				if (ownerFieldPack != null)
					ownerFieldPack.FontChanged -= new FieldPack.FontChangedEventHandler(FontChanged);

				ownerFieldPack = value;

				ownerFieldPack.FontChanged += new FieldPack.FontChangedEventHandler(FontChanged);

				separatorWidth = ownerFieldPack.FieldSeparatorWidth;
			}
		}

		#region Databinding

		private ControlBindingsCollection bindings;
		public ControlBindingsCollection DataBindings
		{
			get
			{
				// Created on first access and then reused for the life of the field.
				if (bindings == null)
				{
					bindings = new ControlBindingsCollection(this);
				}
				return bindings;
			}
		}

		public virtual BindingContext BindingContext
		{
			get
			{
				// The field has no binding context of its own: reads and writes go straight to the
				// owning pack, so both need OwnerFieldPack set.
				return OwnerFieldPack.BindingContext;
			}
			set
			{
				OwnerFieldPack.BindingContext = value;
			}
		}

		private object val = null;
		/// <summary>
		/// Value displayed by the editor.
		/// </summary>
		[Bindable(true)]
		public virtual object Value
		{
			get { return val; }
			set
			{
				// ValueChanged fires only on a real change: null to non-null, non-null to null, or
				// two values that Equals says differ. A boxed 5 set over a boxed 5 stores nothing
				// and raises nothing, and so does null set over null.
				if ((value == null && val != null) || 
					(val == null && value != null) ||
					(val != null && value != null && !value.Equals(val)))
				{
					val = value;

					if (ValueChanged != null)
					{
						ValueChanged(this, new ValueChangedEventArgs(value));
					}
				}
			}
		}

		/// <summary>
		/// Gets the textual representation of the field value.
		/// </summary>
		public virtual string Text
		{
			get
			{
				// A null value shows as an empty string rather than throwing.
				if (Value == null)
					return "";

				return Value.ToString();
			}
		}

		#endregion

		private int separatorWidth = 1;
		public int SeparatorWidth
		{
			get { return separatorWidth; }
			set
			{
				separatorWidth = value;

				// The editor is repainted at once only when both pack and editor exist; without
				// them the width is just stored.
				if (OwnerFieldPack != null)
				{
					if (OwnerFieldPack.OwnerEditor != null)
					{
						OwnerFieldPack.OwnerEditor.Invalidate();
					}
				}
			}
		}

		private bool readOnly = false;
		public virtual bool ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; }
		}

		private bool selectable = true;
		public virtual bool Selectable
		{
			get { return selectable; }
			set { selectable = value; }
		}

		private bool typeable = true;
		public virtual bool Typeable
		{
			get { return typeable; }
			set { typeable = value; }
		}

		private bool actionable = false;
		public virtual bool Actionable
		{
			get { return actionable; }
			set { actionable = value; }
		}

		public bool Selected
		{
			get
			{
				// Compares by reference with the editor's current field, and throws if the field
				// has no pack or the pack has no editor.
				return OwnerFieldPack.OwnerEditor.SelectedField == this;
			}
		}

		Color foreColor = Color.Empty;
		public virtual Color ForeColor
		{
			// Color.Empty means inherit, so the pack's colour is returned and assigning
			// Color.Empty restores inheritance. The setter tells the pack that its visual
			// attributes changed.
			get
			{
				if (foreColor.IsEmpty)
					return ownerFieldPack.ForeColor;
				else
					return foreColor;
			}
			set
			{
				foreColor = value;
				ownerFieldPack.OnVisualAttributeChanged();
			}
		}

		Color backColor = Color.Empty;
		public virtual Color BackColor
		{
			get
			{
				if (backColor.IsEmpty)
					return ownerFieldPack.BackColor;
				else
					return backColor;
			}
			set
			{
				backColor = value;
				ownerFieldPack.OnVisualAttributeChanged();
			}
		}

		ControlUtils.NullableBoolean bold = new ControlUtils.NullableBoolean();
		public bool Bold
		{
			get
			{
				// An unset NullableBoolean inherits the pack font's bold flag; once set, the field
				// keeps its own value. The setter also clears MaxSize through FontChanged.
				if (bold.IsUnset)
					return ownerFieldPack.Font.Bold;
				else
					return bold.Value;
			}
			set
			{
				bold.Value = value;
				ownerFieldPack.OnVisualAttributeChanged();
                FontChanged(this, EventArgs.Empty);
			}
		}

		ControlUtils.NullableBoolean italic = new ControlUtils.NullableBoolean();
		public bool Italic
		{
			get
			{
				if (italic.IsUnset)
					return ownerFieldPack.Font.Italic;
				else
					return italic.Value;
			}
			set
			{
				italic.Value = value;
				ownerFieldPack.OnVisualAttributeChanged();
                FontChanged(this, EventArgs.Empty);
			}
		}

		ControlUtils.NullableBoolean underline = new ControlUtils.NullableBoolean();
		public bool Underline
		{
			get
			{
				if (underline.IsUnset)
					return ownerFieldPack.Font.Underline;
				else
					return underline.Value;
			}
			set
			{
				underline.Value = value;
				ownerFieldPack.OnVisualAttributeChanged();
                FontChanged(this, EventArgs.Empty);
			}
		}

		public virtual System.Drawing.Font Font
		{
			get
			{
				// When no style flag is true, this returns the pack's own Font object; otherwise
				// it returns a new Font with the combined style, which the caller must dispose.
				// Draw and GetSize tell the two apart by comparing against the pack's font
				// reference. Example: Bold set on the field and every other flag inherited as
				// false gives a new Font with FontStyle.Bold.
				System.Drawing.Font f = ownerFieldPack.Font;

				if (Bold || Italic || Strikeout || Underline)
				{
					FontStyle style = FontStyle.Regular;
					if (Bold)
						style |= FontStyle.Bold;
					if (Italic)
						style |= FontStyle.Italic;
					if (Strikeout)
						style |= FontStyle.Strikeout;
					if (Underline)
						style |= FontStyle.Underline;

					f = new System.Drawing.Font(f, style);
				}

				return f;
			}
		}

		ControlUtils.NullableBoolean strikeout = new ControlUtils.NullableBoolean();
		public bool Strikeout
		{
			get
			{
				if (strikeout.IsUnset)
					return ownerFieldPack.Font.Strikeout;
				else
					return strikeout.Value;
			}
			set
			{
				strikeout.Value = value;
				ownerFieldPack.OnVisualAttributeChanged();
			}
		}

		public virtual TextAlignments TextAlignment
		{
			get
			{
				// Base fields always centre their text, and this property is virtual.
				return TextAlignments.Center;
			}
		}

		private System.Drawing.Size maxSize = Size.Empty;
		/// <summary>
		/// Reset to Size.Empty whenever the pack's font changes or this field's bold, italic or
		/// underline style is set.
		/// </summary>
		protected System.Drawing.Size MaxSize
		{
			get { return maxSize; }
			set { maxSize = value; }
		}

		/// <summary>
		/// Indicates if the editor is currently being displayed.
		/// </summary>
		private bool editionInProgress = false;
		/// <summary>
		/// Indicates if the editor is currently being displayed.
		/// </summary>
		public virtual bool EditionInProgress
		{
			get { return editionInProgress; }
			set
			{
				// Entering edition resets the typing position to 0, the start of EditionBuffer.
				if (editionInProgress == false)
				{
					if (value == true)
					{
						CurrentTypePos = 0;
					}
				}
				// The flag is cleared before CommitChanges runs. When the base CommitChanges sets
				// EditionInProgress to false again, it therefore takes the plain branch below
				// instead of committing a second time.
				if (editionInProgress == true && value == false)
				{
					// We have a committed from editting. Let's see if we have something
					// to commit to the value.
					editionInProgress = value;

					CommitChanges();
				}
				else
				{
					editionInProgress = value;
				}

				// Whenever edition is off, CurrentTypePos is -1, the marker that
				// ValueCurrentlyInEdition checks.
				if (editionInProgress == false)
				{
					CurrentTypePos = -1;
				}
			}
		}

		protected virtual int ValueCurrentlyInEdition
		{
			get
			{
				// Outside edition the stored Value is unboxed as an int.
				if (CurrentTypePos == -1) return (int)Value;

				// Builds a decimal number from the first CurrentTypePos buffer entries, treating
				// each char's numeric value as a digit, most significant first. Example:
				// CurrentTypePos 3 with entries (char)4, (char)0 and (char)7 gives 4*100 + 0*10 +
				// 7*1 = 407. At position 0 the loop is skipped and 0 is returned.
				int v = 0;
				int i = 0;
				while (i < CurrentTypePos)
				{
					v += EditionBuffer[i] * (int)Math.Pow(10, CurrentTypePos - i - 1);
					++i;
				}

				return v;
			}
		}

		/// <summary>
		/// -1 means no edition is in progress; otherwise it is the number of leading buffer entries
		/// that ValueCurrentlyInEdition reads.
		/// </summary>
		int currentTypePos = -1;
		protected int CurrentTypePos
		{
			get { return currentTypePos; }
			set { currentTypePos = value; }
		}

		int maxChars = 0;
		public int MaxChars
		{
			get { return maxChars; }
			// Every assignment allocates a fresh buffer of that length and drops anything typed so
			// far; a negative count throws when the array is created.
			set
			{
				maxChars = value;

				// Invalidate the edition buffer.
				editionBuffer = new char[maxChars];
			}
		}

		#endregion

		public Field()
		{
		}

		/// <summary>
		/// Handles the pack's FontChanged event, and the bold, italic and underline setters also
		/// call it directly.
		/// </summary>
		void FontChanged(object sender, EventArgs e)
		{
			MaxSize = System.Drawing.Size.Empty;
		}

		#region Events Handling

		protected virtual void OnEditorLostFocus(object sender, EventArgs e)
		{
			// Ending edition here runs CommitChanges through the EditionInProgress setter.
			EditionInProgress = false;
		}

		internal void RaiseValidating(CancelEventArgs e)
		{
			// All handlers receive the same CancelEventArgs, so a Cancel set by any of them is
			// visible to the caller afterwards.
			if (Validating != null)
			{
				Validating(this, e);
			}
		}

		#endregion

		/// <summary>
		/// Gets the textual value corresponding to a speicified value.
		/// </summary>
		public virtual string GetText(object value)
		{
			// The base ignores the argument and returns the text of the current Value.
			return this.Text;
		}

		#region Selection management

		/// <summary>
		/// Called when the Field is Deselected
		/// </summary>
		public virtual void OnDeselect()
		{
			// Removing a freshly built delegate works because delegate equality compares target
			// and method, so it matches the handler OnSelect added.
			OwnerFieldPack.OwnerEditor.LostFocus -= new EventHandler(OnEditorLostFocus);

			// Stop any edition
			EditionInProgress = false;
		}

		/// <summary>
		/// Called when the Field is selected
		/// </summary>
		public virtual void OnSelect()
		{
			OwnerFieldPack.OwnerEditor.LostFocus += new EventHandler(OnEditorLostFocus);
		}

		#endregion

		protected Rectangle TranformRectIfRTL(Rectangle rect)
		{
			// Passes the rectangle to the editor's GetMirroredRectangle; Draw applies this to both
			// the selection fill and the text rectangle.
			return OwnerFieldPack.OwnerEditor.GetMirroredRectangle(rect);
		}

		#region Edition and Display

		public virtual void Draw(Graphics graphics, Rectangle rect, bool selected)
		{
			// Draw selection background
			if (selected)
			{
				if (OwnerFieldPack.Enabled)
				{
					// The highlight is widened by one pixel on each side and shifted one pixel
					// left in right-to-left layout. It is skipped when the pack is in drop-down
					// edition and the editor's HighlightPackWhenDroppedDown is on.
					Rectangle rectSel = rect;
					if ( OwnerFieldPack.OwnerEditor.IsRightToLeft )
						rectSel.Offset(-1, 0);

					rectSel.Inflate(1, 0);

					if ( !(OwnerFieldPack.InEditionWithDropDown && OwnerFieldPack.OwnerEditor.HighlightPackWhenDroppedDown) )
					{
						using (Brush backFillBrush = new SolidBrush(SystemColors.Highlight))
                        {
                            // Rect position depending on rtl/ltr.
                            graphics.FillRectangle(backFillBrush, TranformRectIfRTL(rectSel));
						}
					}
				}
			}

			Color foreColor;

			// Colour precedence: a disabled editor or pack comes first, then read-only, then the
			// field's own ForeColor. Only a selected field in an enabled pack uses HighlightText.
			if (!selected || !OwnerFieldPack.Enabled)
			{
				if (!OwnerFieldPack.OwnerEditor.Enabled || !OwnerFieldPack.Enabled)
				{
					foreColor = OwnerFieldPack.OwnerEditor.DisabledForeColor;
				}
				else if (!ReadOnly)
				{
					foreColor = this.ForeColor;
				}
				else
				{
					// Not selected, enabld but read only.
					foreColor = OwnerFieldPack.OwnerEditor.ReadonlyForeColor;
				}
			}
			else
				foreColor = SystemColors.HighlightText;

			// Text alignment.
			DrawTextFormatFlags flags;
			switch (TextAlignment)
			{
				case TextAlignments.Center:
					flags = DrawTextFormatFlags.Center;
					break;
				case TextAlignments.Left:
					flags = DrawTextFormatFlags.Left;
					break;
				default:
					flags = DrawTextFormatFlags.Right;
					break;
			}
			// Right-to-left layout swaps Left and Right so that alignment follows the reading
			// direction; Center is left as it is.
			if (OwnerFieldPack.OwnerEditor.IsRightToLeft)
			{
				switch (flags)
				{
					case DrawTextFormatFlags.Left:
						flags = DrawTextFormatFlags.Right;
						break;
					case DrawTextFormatFlags.Right:
						flags = DrawTextFormatFlags.Left;
						break;
				}
			}

			Rectangle textRect = TranformRectIfRTL( rect );
			System.Drawing.Font font = Font;

			// The font was read once into a local so that this same instance can be compared and
			// disposed after drawing.
			Win32Calls.DrawText(graphics, Text, ref textRect, font, foreColor, (int)flags | (int)DrawTextFormatFlags.VerticalCenter | 
				(int)DrawTextFormatFlags.SingleLine | (OwnerFieldPack.OwnerEditor.IsRightToLeft ? (int)DrawTextFormatFlags.RightToLeft : 0));
			// A styled font is a new instance, built for this call only.
			if (font != ownerFieldPack.Font)
				font.Dispose();
		}

		public virtual Size GetSize(Graphics graphics)
		{
			return GetSize(graphics, Text);
		}

		protected Size GetSize(Graphics graphics, string text)
		{
			int fit, dx;
			System.Drawing.Font font = Font;
			Size s = Win32Calls.GetTextExtentExt(graphics, text, font, out fit, out dx);
			// Height comes from the font rather than the measured extent, so it does not depend on
			// which characters the text holds.
			s.Height = font.Height;
			if (font != ownerFieldPack.Font)
				font.Dispose();
			return s;
		}

		#endregion

		#region Key management

		public virtual void Increment()
		{
		}

		public virtual void Decrement()
		{
		}

		public virtual void GoHome()
		{
		}

		public virtual void GoEnd()
		{
		}

		protected virtual void CommitChanges()
		{
			EditionInProgress = false;
		}

		public virtual bool IsValidChar(char c)
		{
			return false;
		}

		public virtual void OnKeyPress(KeyPressEventArgs e, out bool outOfEdition)
		{
			outOfEdition = false;
		}

		public virtual void OnKeyDown(KeyEventArgs e)
		{
			if (ReadOnly)
				return;

			// Each handled key first ends edition, which commits any typed value, and then steps.
			// Home with a modifier still ends edition but skips GoHome. Read-only fields ignore
			// all keys.
			if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Add)
			{
				EditionInProgress = false;
				Increment();
			}
			else if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Subtract)
			{
				EditionInProgress = false;
				Decrement();
			}
			else if (e.KeyCode == Keys.Home)
			{
				EditionInProgress = false;
				if (e.Modifiers == Keys.None)
				{
					GoHome();
				}
			}
			else if (e.KeyCode == Keys.End)
			{
				EditionInProgress = false;
				GoEnd();
			}
		}

		#endregion

		#region Mouse management

		/// <summary>
		/// Like OnKeyDown, this leaves a read-only field alone.
		/// </summary>
		public virtual void OnMouseWheel(MouseEventArgs e)
		{
			if (ReadOnly)
				return;

			EditionInProgress = false;

			// One wheel notch is 120, and integer division truncates toward zero. Example: Delta
			// 240 gives two Increment calls, -360 gives three Decrement calls, and 60 gives 0, so
			// neither loop runs.
			int i = e.Delta/120;
			if (i > 0)
			{
				for (int j=0; j<i; ++j)
				{
					Increment();
				}
			}
			else
			{
				for (int j=i; j<0; ++j)
				{
					Decrement();
				}
			}
		}

		public virtual void OnMouseDown(MouseEventArgs e)
		{
		}

		public virtual void OnMouseUp(MouseEventArgs e)
		{
		}

		public virtual void OnMouseMove(MouseEventArgs e)
		{
		}

		public virtual void OnMouseEnter(EventArgs e)
		{
		}

		public virtual void OnMouseLeave(EventArgs e)
		{
		}

		#endregion
	}
}
