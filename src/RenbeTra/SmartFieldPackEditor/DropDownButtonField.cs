using System;
using System.Windows.Forms;
using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor
{
	/// <summary>
	/// This is the bloc on the right.
	/// You must implement your own if you need a specific behavior
	/// for this bloc, whereas no new field will be painted.
	/// </summary>
	public class DropDownButtonField : Field
	{
		/// <summary>
		/// Name under which this field is registered; the constructor assigns it to Name.
		/// </summary>
		public static readonly string FieldName = "DropDownButtonField";

		#region Variables
		private bool buttonDown;	// Is the button is down pressed
		private bool buttonArmed;	// Is the button is over ?

		private DropDownContainer dropDownContainer;
		private FieldPack editingFieldPack;
		#endregion //Variables

		#region Constructor
		public DropDownButtonField() : base()
		{
			Name = FieldName;
			// Read-only and actionable: the field takes no typed input but reacts to mouse and
			// keys.
			ReadOnly = true;
			Actionable = true;

			dropDownContainer = new DropDownContainer(this);
		}
		#endregion //Constructor
		
		/// <summary>
		/// A field gets its selection property only by clicking on it.
		/// This button has code to handle its own state, so this prohibiate the selection.
		/// </summary>
		public override bool Selectable
		{
			// The button keeps its own pressed and hover state, so it never becomes the selected
			// field and the setter ignores any value.
			get { return false; }
			set {}
		}
		
		/// <summary>
		/// Specify that we want a vertical scroll bar place on right
		/// </summary>
		/// <param name="graphics">Graphics that allows to calculate the size</param>
		/// <returns></returns>
		public override Size GetSize(Graphics graphics)
		{
			// Width matches a vertical scroll bar so the button looks like one, and height follows
			// the whole editor client area.
			return new Size(SystemInformation.VerticalScrollBarWidth, this.OwnerFieldPack.OwnerEditor.ClientRectangle.Height);
		}
		
		/// <summary>
		/// Draw the field that represent the dropdown button (vertical scolling bar)
		/// </summary>
		/// <param name="graphics">Allow to initialize a brush</param>
		/// <param name="rect">Rectangle that we must draw in.  This rectangle is the (virtual) client rect.</param>
		/// <param name="selected">Is this field selected ?</param>
		public override void Draw(Graphics graphics, Rectangle rect, bool selected)
		{
			// Mirror the rectangle before drawing so the button lands on the correct side in
			// right-to-left layouts.
			rect = TranformRectIfRTL(rect);
			this.OwnerFieldPack.OwnerEditor.DrawDropDownButton(graphics, rect, buttonDown, buttonArmed, 
				this.OwnerFieldPack.OwnerEditor.Enabled, this.OwnerFieldPack.Enabled);
		}
		#region Event Handlers
		/// <summary>
		/// Handler to act on this field when you lick on it.
		/// </summary>
		/// <param name="e">Mouse Button that has been clicked.</param>
		public override void OnMouseDown(MouseEventArgs e)
		{
			// A disabled pack neither opens nor closes the drop-down, but the base handler still
			// runs.
			if(this.OwnerFieldPack.Enabled == true)
			{
				// If the dropdowncontainer is dropped down, we close it.
				if(this.editingFieldPack != null)
				{
					// A click while a pack is being edited closes the drop-down without writing
					// its value back.
					CloseDropDown(false);
				}
					// Else, we open it
				else
				{
					// If the left button is pressed...
					if (e.Button == MouseButtons.Left)
					{
						buttonDown = true;		// the button is dropped down
						buttonArmed = true;		// the mouse cursor is over the field
						this.OwnerFieldPack.OwnerEditor.Invalidate();	// We redraw
						// Capturing the mouse lets OnMouseUp arrive here even if the release
						// happens outside the button.
						this.OwnerFieldPack.OwnerEditor.Capture = true;		// We capture the mouse event for the next events.
					}
				}
			}

			base.OnMouseDown (e);
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (buttonArmed == false)
			{
				buttonArmed = true;
				this.OwnerFieldPack.OwnerEditor.Invalidate();
			}

			base.OnMouseMove (e);
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			if (buttonDown)
			{
				if (buttonArmed)
				{
					// Opening happens on release, only if the press started here, the cursor is
					// still over the button and nothing is already dropped down.
					if (!IsDroppedDown())
					{
						RunButton();
					}
				}
			}
			// Pressed and hover states are cleared on every release, and capture is freed,
			// whatever the outcome.
			buttonDown = false;
			buttonArmed = false;
			
			this.OwnerFieldPack.OwnerEditor.Invalidate();
			this.OwnerFieldPack.OwnerEditor.Capture = false;

			base.OnMouseUp (e);
		}

		public override void OnMouseLeave(EventArgs e)
		{
			buttonArmed = false;
			this.OwnerFieldPack.OwnerEditor.Invalidate();
			
			base.OnMouseLeave (e);
		}
		//F4 shortcut key
		public override void OnKeyDown(KeyEventArgs e)
		{
			// && binds tighter than ||, so this reads F4, or Alt+Down; F4 does not check
			// modifiers.
			if(e.KeyCode == Keys.F4 || e.KeyCode == Keys.Down && e.Modifiers == Keys.Alt)
			{
				// As on a mouse release, nothing opens while the drop-down is already open.
				if (!IsDroppedDown())
					RunButton();
			}
		}
		#endregion //Event Handlers


		/// <summary>
		/// Visibles is the container that handle the drop down lists.  
		/// When the list must appear, we set a specific new edition state for the fieldpack of the vertical scrollbar.
		/// </summary>
		public void RunButton()
		{
			FieldPackEditor editor = this.OwnerFieldPack.OwnerEditor;
			bool foundFromSelection = false;

			// The selected field's pack wins when it supports a drop-down; otherwise the first
			// such pack in editor order is used.
			if (editor.SelectedField != null)
			{
				if (editor.SelectedField.OwnerFieldPack.CanBeEditedWithDropDown == true)
				{
					editingFieldPack = editor.SelectedField.OwnerFieldPack;
					foundFromSelection = true;
				}
			}

			if (!foundFromSelection)
			{
				for(int i=0; i<this.OwnerFieldPack.OwnerEditor.Count; i++)
				{
					FieldPack fp = this.OwnerFieldPack.OwnerEditor.GetFieldPack(i);
					if (fp.CanBeEditedWithDropDown == true)
					{
						editingFieldPack = fp;
						break;
					}
				}
			}

			// If no pack supports a drop-down, nothing opens, since editingFieldPack stays null
			// after the search.
			if(editingFieldPack != null)
			{
				IDropDownContent content = editingFieldPack.GetDropDownContent();

				// The editor prepares the content before the current pack value is copied into it.
				editingFieldPack.OwnerEditor.InitDropDownContent(content);

				content.Editor = editingFieldPack.OwnerEditor;
				content.Value = editingFieldPack.Value;
				dropDownContainer.SetContent(content);
				// Subscribed on each opening and removed in CloseDropDown, so one open/close pair
				// leaves one handler attached at most.
				dropDownContainer.MustBeClosed += new RenbeTra.SmartFieldPackEditor.DropDownContainer.MustBeClosedEventHandler(this.dropDownContainer_MustBeClosed);
			
				// Marked before the container shows, so IsDroppedDown is already true when
				// DropDown handlers run.
				editingFieldPack.InEditionWithDropDown = true;
				dropDownContainer.ContentControl.Dock = DockStyle.Fill;

				OnDropDown(new DropDownEventArgs(dropDownContainer));
				dropDownContainer.Visible = true;
			}
		}

		#region DropDown Event
		public delegate void DropDownEventHandler(object sender, DropDownEventArgs e);
		/// <summary>
		/// Private backing event; the public DropDown accessors add and remove under a lock on this
		/// instance.
		/// </summary>
		private event DropDownEventHandler dropDown;		
		public event DropDownEventHandler DropDown
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				dropDown += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				dropDown -= value;
			}
		}
		
		protected virtual void OnDropDown(DropDownEventArgs eventargs)
		{
			if (dropDown != null) {
				dropDown(this, eventargs);
			}
		}
		#endregion //DropDown Event

		#region CloseUp Event
		private event DropDownEventHandler closeUp;		
		public event DropDownEventHandler CloseUp
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				closeUp += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				closeUp -= value;
			}
		}

		protected virtual void OnCloseUp(DropDownEventArgs eventargs)
		{
			if (closeUp != null) {
				closeUp(this, eventargs);
			}
		}

		#endregion //CloseUp Event
		

		#region Public Methods
		/// <summary>
		/// Test if the editing fieldpack is the fieldpack which being edited with a dropdown or not
		/// </summary>
		/// <returns>true if tested, false if not</returns>
		public bool IsDroppedDown()
		{
			// With no pack under edit the drop-down counts as closed.
			if (editingFieldPack != null)
			{
				return editingFieldPack.InEditionWithDropDown;
			}
			return false;
		}
		/// <summary>
		/// Close dropdown to edit
		/// </summary>
		/// <param name="validateValue">true to validate the value, false else.</param>
		public void CloseDropDown(bool validateValue)
		{
			// Requires an open drop-down: editingFieldPack is dereferenced without a null check.
			editingFieldPack.InEditionWithDropDown = false;

			if (validateValue == true)
			{
				// The value is read from the content before SetContent(null) below releases it.
				editingFieldPack.Value = dropDownContainer.DropDownContent.Value;
			}
			// Clearing the pack here makes the next OnMouseDown open rather than close.
			editingFieldPack = null;

			dropDownContainer.MustBeClosed -= new RenbeTra.SmartFieldPackEditor.DropDownContainer.MustBeClosedEventHandler(this.dropDownContainer_MustBeClosed);
			dropDownContainer.Visible = false;
			dropDownContainer.SetContent(null);

			// CloseUp is raised last, after the value is written and the container is hidden and
			// emptied.
			OnCloseUp(new DropDownEventArgs(dropDownContainer));
		}
		#endregion //Public Methods

		#region Dropdown Event Handlers
		private void dropDownContainer_MustBeClosed(object sender, Support.CloseRequestEventArgs e)
		{
			CloseDropDown(e.ValidateValue);
		}
		#endregion // Dropdown Event Handlers
	}
}
