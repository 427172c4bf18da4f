namespace RenbeTra.SmartFieldPackEditor
{
    #region Using directives

    using System;
    using System.Collections;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;

    #endregion

    /// <summary>
    /// A FieldPack is a group of fields to be displayed in a FieldPackEditor control.<br/>
    /// When an editor is displaying several FieldPack, it displays vertical separator lines between two successive
    ///  packs.
    /// </summary>
    [ToolboxItem(false)]
    public class FieldPack : System.ComponentModel.Component, IEnumerable, IBindableComponent
    {
        #region Public data members

        /// <summary>
        /// This Field is used when a FieldPack is empty (even in a Null state)
        /// </summary>
        public Field EmptyField = new EmptyField();

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new FieldPack
        /// </summary>
        public FieldPack()
        {

        }

        #endregion

        #region Name

        private string datName = "";

        /// <summary>
        /// The Name property returns the name of a FieldPack.<br/>
        /// In this current version, the name of a FieldPack is meaningless, but it could be in the future (especially
        ///  for persistent objects)
        /// </summary>
        public string Name
        {
            set { datName = value; }
            get { return datName; }
        }

        #endregion

        #region BackspaceKey and incrementation

        private bool datAcceptsDeleteKey; /* = false */

        /// <summary>
        /// The AcceptsDeleteKey property indicates whether the pack accepts the deletion of fields. If true, the users
        ///  can use the Delete key or (CTRL + D). Note that each Field also has this property which must also be
        ///  true to accept the Delete Key.
        /// </summary>
        public bool AcceptsDeleteKey
        {
            get { return datAcceptsDeleteKey; }
            set { datAcceptsDeleteKey = value; }
        }

        private bool datAcceptsBackSpaceKey; /* = false */

        /// <summary>
        /// The AcceptsBackSpaceKey property indicates whether the pack accepts the deletion of fields. If true, the users
        ///  can use the BackSpace key (CTRL + E). Note that each Field also has this property which must also be
        ///  true to accept the BackSpace Key.
        /// </summary>
        public bool AcceptsBackSpaceKey
        {
            get { return datAcceptsBackSpaceKey; }
            set { datAcceptsBackSpaceKey = value; }
        }

        /// <summary>
        /// Overridable property
        /// </summary>
        public virtual CultureInfo CultureInfo
        {
            get 
            {
                // Without an owner, this returns a fresh clone of the current culture, so changes
                // made to the result affect neither the thread culture nor later calls.
                return (OwnerEditor == null) ? (CultureInfo)CultureInfo.CurrentCulture.Clone() : OwnerEditor.CultureInfo; 
            }
        }

        #endregion

        #region Index

        private int datIndex; /* = 0 */

        /// <summary>
        /// The Index property gets the index of the pack in the FieldPackCollection of a FieldPackEditor.<br/>
        /// So, this property has no meaning if the pack owner is not a FieldPackEditor.
        /// </summary>
        public int Index
        {
            get { return datIndex; }
            internal set { datIndex = value; }
        }

        #endregion

        #region Anchor

        private bool datAnchored; /* = false */

        /// <summary>
        /// Overridable property
        /// </summary>
        public virtual bool Anchored
        {
            get { return datAnchored; }
            set { datAnchored = value; }
        }

        #endregion

        #region OwnerEditor

        FieldPackEditor datOwnerEditor;

        /// <summary>
        /// The OwnerEditor property returns the FieldPackEditor object that owns this pack.<br/>
        /// You can freely read or write this property (normally you would only need to call
        ///  <see cref="FieldPackEditor.Add"/>)
        /// </summary>
        public virtual FieldPackEditor OwnerEditor
        {
            set 
            {
                // Stops listening to the font of the previous editor
                if (datOwnerEditor != null)
                    datOwnerEditor.FontChanged -= new EventHandler(editor_FontChanged);

                datOwnerEditor = value; 
                
                // The empty field is re-attached to this pack every time the owner changes.
                this.EmptyField.OwnerFieldPack = this;

                // The cached empty pack holds the old owner, so it is dropped and rebuilt lazily
                // on the next access.
                if (datEmptyFieldPack != null)
                    this.ResetEmptyFieldPack();

                // Listens if the font of the editor changed
                if (datOwnerEditor != null)
                    datOwnerEditor.FontChanged += new EventHandler(editor_FontChanged);
            }
            get { return datOwnerEditor; }
        }

        #endregion

        #region Visible

        private bool datVisible = true;

        /// <summary>
        /// The Visible property indicates whether the pack is visible or not.
        /// </summary>
        public bool Visible
        {
            set { datVisible = value; }
            get { return datVisible; }
        }

        #endregion

        #region IsValued
        
        private bool datIsValued = true;

        /// <summary>
        /// The IsValued property indicates whether the value of a field is displayed by the pack or not.<br/>
        /// If false, no fields will be visible in this pack
        /// </summary>
        public bool IsValued
        {
            set
            {
                datIsValued = value;

                // Does not redraw the fieldpack editor because it could come from initializing the editor from a node
            }
            get { return datIsValued; }
        }

        #endregion

        #region IsNull

        private bool datIsNull = true;

        public bool IsNull
        {
            set { datIsNull = value; }
            get { return datIsNull; }
        }

        #endregion

        #region Tabable

        private bool datTabable = true;

        public virtual bool Tabable
        {
            set { datTabable = value; }
            get { return datTabable; }
        }

        #endregion

        #region NullString

        public event EventHandler NullStringChanged;

        private string datNullString = "";

        public string NullString
        {
            set
            {
                datNullString = value;

                // The cached empty pack holds the old NullString, so it is dropped and rebuilt
                // lazily on the next access.
                if (datEmptyFieldPack != null)
                    this.ResetEmptyFieldPack();

                if (NullStringChanged != null)
                    NullStringChanged(this, EventArgs.Empty);
            }
            get
            {
                return datNullString;
            }
        }

        #endregion

        #region CanBeEditedWithDropDown

        private bool datCanBeEditedWithDropDown; /* = false */

        public bool CanBeEditedWithDropDown
        {
            set { datCanBeEditedWithDropDown = value; }
            get { return datCanBeEditedWithDropDown; }
        }

        #endregion

        #region InEditionWithDropDown

        private bool datInEditionWithDropDown; /* = false */

        public bool InEditionWithDropDown
        {
            set { datInEditionWithDropDown = value; }
            get { return datInEditionWithDropDown; }
        }

        protected void ResetEmptyFieldPack()
        {
            datEmptyFieldPack = null;
        }

        #endregion

        #region Empty FieldPack

        private EmptyFieldPack datEmptyFieldPack; /* = null*/

        /// <summary>
        /// The FieldPack pack is used when the field pack cannot display field packs (NullString)
        /// </summary>
        public EmptyFieldPack EmptyFieldPack
        {
            get 
            {
                // Created lazily with the current NullString and owner. Changing either drops it,
                // so it is created again for the new one.
                if (datEmptyFieldPack == null)
                {
                    datEmptyFieldPack = new EmptyFieldPack(this, this.NullString);
                    datEmptyFieldPack.OwnerEditor = this.OwnerEditor;   
                }

                return datEmptyFieldPack; 
            }
        }

        #endregion

        #region AddFieldt

        private ArrayList datFields = new ArrayList();
        /// <summary>
        /// This method is used internally by the library but can be used by poweruser to add a new Field to a pack
        /// </summary>
        public void AddField(Field field)
        {
            // The index is the position returned by ArrayList.Add. InsertField renumbers the
            // fields that come after it; RemoveField doesn't, so their Index values can be stale.
            field.Index        = datFields.Add(field);
            field.OwnerFieldPack = this;
            field.DataBindings.CollectionChanged += new CollectionChangeEventHandler(this.OnFieldDataBindingChanged);
            field.ValueChanged += new RenbeTra.SmartFieldPackEditor.Field.ValueChangedEventHandler(this.OnFieldValueChanged);

            // The editor is only told about the new field when the pack already has an owner.
            if (OwnerEditor != null)
                OwnerEditor.OnFieldAdded(new FieldAddedEventArgs(field));
        }

        public void InsertField(Field field, int index)
        {
            datFields.Insert(index, field);
            field.Index        = index;
            for (int i = index + 1; i < datFields.Count; i++)
                ((Field)datFields[i]).Index = i;
            field.OwnerFieldPack = this;
            field.DataBindings.CollectionChanged += new CollectionChangeEventHandler(this.OnFieldDataBindingChanged);
            field.ValueChanged += new RenbeTra.SmartFieldPackEditor.Field.ValueChangedEventHandler(this.OnFieldValueChanged);

            if (OwnerEditor != null)
                OwnerEditor.OnFieldAdded(new FieldAddedEventArgs(field));
        }

        /// <summary>
        /// Called when a value of a field changes
        /// </summary>
        protected virtual void OnFieldValueChanged(object sender, ValueChangedEventArgs e)
        {
            // A field change only recomputes the pack value when the pack isn't already setting
            // its own value and no batched field update is open.
            if (!this.IsInsideValueSet) 
            {
                if (!this.IsInsideUpdateFields)
                {
                    this.ComputeAndSetValueFromField((sender as Field), (sender as Field).Value);
                }
            }
        }

        public virtual bool ComputeAndSetValueFromField(Field editedField, object value)
        {
            // Assigns only when the value differs, treating null on either side as different from
            // non-null. Equal values, including both null, return false and raise no events.
            if (((Value != null) && !this.Value.Equals(value)) || ((Value == null) && (value != null)))
            {
                this.Value = value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when a field of the pack a field has bound data
        /// </summary>
        private void OnFieldDataBindingChanged(object sender, CollectionChangeEventArgs e)
        {
        }

        #endregion

        #region OnKeyDown

        /// <summary>
        /// Called when the user pressed a key while this field is editable
        /// </summary>
        public virtual void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Home)
            {
                // Home always ends the edit in progress on the selected field. Ctrl+Home then goes
                // to the pack's first position instead of passing the key on.
                this.OwnerEditor.SelectedField.EditionInProgress = false;

                if (e.Modifiers == Keys.Control)
                {
                    this.GoHome();
                    return;
                }
            }
            else if (e.KeyCode == Keys.End)
            {
                // Ctrl+End is swallowed and never reaches the selected field.
                if (e.Modifiers == Keys.Control)
                    return;
            }

            // The selected field must be non-null here, or this throws.
            OwnerEditor.SelectedField.OnKeyDown(e);
        }

        #endregion

        #region OnMouseWheel

        /// <summary>
        /// Called when the user used the mouse wheel while this field is editable
        /// </summary>
        public virtual void OnMouseWheel(MouseEventArgs e)
        {
            OwnerEditor.SelectedField.OnMouseWheel(e);
        }

        #endregion

        #region ClearFields

        /// <summary>
        /// Clears the fields of this pack
        /// </summary>
        protected void ClearFields()
        {
            datFields.Clear();

            if (OwnerEditor != null)
                OwnerEditor.ClearSelectionForPack(this);
        }

        #endregion

        #region Count

        /// <summary>
        /// Gets the number of fields in the pack.
        /// </summary>
        public int Count
        {
            get { return datFields.Count; }
        }

        #endregion

        #region GetField

        /// <summary>Gets the field at the specified index, in the pack.
        /// </summary>
        public Field GetField(int index)
        {
            // Out-of-range indexes return the shared EmptyField instead of throwing. The
            // enumerator relies on this only for positions that are in range.
            if ((index < 0) || (index >= datFields.Count))
                return this.EmptyField;

            return (Field)datFields[index];
        }

        #endregion

        #region GetField

        /// <summary>Gets the field with the specified name, in the pack.
        /// </summary>
        public Field GetField(string fieldName)
        {
            foreach (Field field in datFields)
            {
                if (field.Name == fieldName)
                    return field;
            }

            // An unknown name returns EmptyField, never null. GetFieldIndex reports a missing name
            // as -1.
            return this.EmptyField;
        }

        #endregion

        #region GetFieldIndex

        /// <summary>Gets the field index with the specified name, in the pack.
        /// </summary>
        public int GetFieldIndex(string fieldName)
        {
            int index = -1;

            for (int i=0; i<datFields.Count; i++)
            {
                Field field = (Field)datFields[i];

                if (field.Name == fieldName)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        #endregion

        #region RemoveField

        /// <summary>Removes the field with the specified index
        /// </summary>
        public void RemoveField(int index)
        {
            // Negative indexes aren't filtered, so RemoveAt throws for them. Field indexes and the
            // editor are not updated.
            if (index < datFields.Count)
                datFields.RemoveAt(index);
        }

        #endregion

        #region DataBindings

        private ControlBindingsCollection datDataBindings;

        /// <summary>
        /// Gets the collection of data-binding objects for this pack.
        /// </summary>
        public ControlBindingsCollection DataBindings
        {
            get
            {
                if (datDataBindings == null)
                    datDataBindings = new ControlBindingsCollection(this);

                return datDataBindings;
            }
        }

        #endregion

        #region BindingContext

        private BindingContext datBindingContext;

        /// <summary>
        /// Gets or sets the collection of currency managers for this pack.
        /// </summary>
        public BindingContext BindingContext
        {
            get
            {
                if (datBindingContext == null)
                    datBindingContext = new BindingContext();

                return datBindingContext;
            }

            #pragma warning disable 1591
            // Assignments are ignored, so the getter always returns the pack's own lazily created
            // context.
            set
            {
            }
        }

        #endregion

        #region Validating
        private event CancelEventHandler datValidatingControl;

        public event CancelEventHandler Validating
        {
            add { datValidatingControl += value; }
            remove { datValidatingControl -= value; }
        }

        internal void PropagateValidating(CancelEventArgs e)
        {
            Field field;

            // Each field is raised first with the same args, so any field can set Cancel before
            // the pack's own handlers run.
            foreach (object o in datFields)
            {
                field = (Field)o;
                field.RaiseValidating(e);
            }

            if (datValidatingControl != null)
                datValidatingControl(this, e);
        }

        #endregion

        #region ValueChanged

        public event EventHandler ValueChanged;

        #endregion

        #region DataBindingsUpdated

        /// <summary>
        /// Occurs when the fields of the FieldPack object update their bindings.
        /// </summary>
        public event EventHandler DataBindingsUpdated;

        #pragma warning restore 1591

        #endregion

        #region Value

        private int datValueSetInProgress = 0;

        /// <summary>
        /// Nested begin/end calls are counted. Only the outermost Begin captures PreviousValue, and
        /// only when the current Value is not null, so a null Value leaves the earlier
        /// PreviousValue in place.
        /// </summary>
        protected void BeginValueSet()
        {
            if (datValueSetInProgress == 0)
            {
                if (this.Value != null)
                    this.PreviousValue = this.Value;
            }

            datValueSetInProgress++;
        }

        protected void EndValueSet()
        {
            datValueSetInProgress--;
        }

        /// <summary>
        /// While this is true, field value changes are not fed back into the pack's Value, which
        /// prevents recursion when Value's setter updates the fields.
        /// </summary>
        protected bool IsInsideValueSet
        {
            get { return datValueSetInProgress > 0; }
        }

        private object datPreviousValue = null;

        public object PreviousValue
        {
            set { datPreviousValue = value; }
            get { return datPreviousValue; }
        }

        /// <summary>
        /// The Value property gets or sets the value of a field pack.<br/>
        /// Changing the value of a field pack must refresh the layout of the FieldPackEditor and recompute fields values<br/>
        /// This property is bindable.
        /// </summary>
        [Bindable(true)]
        public virtual object Value
        {
            set
            {
                // Must be paired with EndValueSet at the end of the setter. An exception before
                // that leaves the counter raised, and field changes stop propagating.
                this.BeginValueSet();

                if (OwnerEditor != null)
                {
                    OwnerEditor.CalculateHorizontalOffset();
                    OwnerEditor.RecalcLayout();

                    // Forces an immediate synchronous repaint after the layout is recomputed,
                    // rather than waiting for the next paint message.
                    Win32Calls.RedrawWindow(OwnerEditor.Handle, IntPtr.Zero, IntPtr.Zero, (uint)( Win32Calls.RDW_INVALIDATE | Win32Calls.RDW_UPDATENOW ));

                    Field selected = OwnerEditor.SelectedField;

                    // IsNull is read after the caller has set it. A non-null pack with nothing
                    // selected selects the first editable field.
                    if (!this.IsNull) // NOT NULL
                    {
                        if (selected == null) // Null
                            OwnerEditor.SelectFirstEditableField();
                    }
                    else // SET TO NULL
                    {
                        // When the pack becomes null and holds the selection, the selection moves
                        // to the first field of the empty pack that displays NullString, because
                        // the pack's own fields are no longer shown.
                        if (selected != null)
                            if (selected.OwnerFieldPack == this)
                            {
                                if (selected.OwnerFieldPack.EmptyFieldPack != null)
                                {
                                    Field firstEmptyField = selected.OwnerFieldPack.EmptyFieldPack.GetField(0);
                                    OwnerEditor.SelectedField = firstEmptyField;
                                }
                                else
                                    OwnerEditor.SelectFirstEditableField();
                            }
                    }
                }

                // Raise our events

                if (ValueChanged != null)
                {
                    ValueChanged(this, EventArgs.Empty);
                }

                // DataBindingsUpdated is raised after every Value assignment, even when the owner
                // editor is null.
                if (DataBindingsUpdated != null)
                {
                    DataBindingsUpdated(this, EventArgs.Empty);
                }

                this.EndValueSet();
            }

            get
            {
                // The base pack has no value of its own. Derived packs are expected to override
                // this getter; otherwise ComputeAndSetValueFromField always sees null.
                return null;
            }
        }

        #endregion

        #region MinValue and MaxValue

        private object datMinValue;

        private object datMaxValue;

        public event EventHandler MinValueChanged;

        /// <summary>
        /// This value is not used by the library but could be use by the developer for validation / assistance
        /// </summary>
        public virtual object MinValue
        {
            set 
            { 
                datMinValue = value;

                if (MinValueChanged != null)
                    MinValueChanged(this, EventArgs.Empty);
            }

            get { return datMinValue; }
        }

        public event EventHandler MaxValueChanged;

        /// <summary>
        /// This value is not used by the library but could be use by the developer for validation / assistance
        /// </summary>
        public virtual object MaxValue
        {
            set 
            { 
                datMaxValue = value;

                if (MaxValueChanged != null)
                    MaxValueChanged(this, EventArgs.Empty);
            }

            get { return datMaxValue; }
        }

        #endregion

        #region Text

        /// <summary>
        /// The Text property returns the current string representation of the field pack. If <paramref name="IsNull"/> is
        ///  true, this property returns the value of <paramref name="NullString"/>.
        /// </summary>
        public virtual string Text
        {
            get
            {
                if (this.IsNull)
                    return datNullString;

                string text = "";

                // Concatenates field texts with no separator. The pack's separators are spacing
                // only.
                for (int i=0; i<this.Count; i++)
                {
                    Field field = this.GetField(i);
                    text += field.Text;
                }

                return text;
            }
        }

        #endregion

        #region UpdateFields

        protected virtual void UpdateFields()
        {

        }

        /// <summary>
        /// This methods can be used when editing the fields of a pack programmaticaly to say "Do not make the computations now
        ///  because I still have some more fields to set.
        /// </summary>
        protected void BeginUpdateFields()
        {
            datUpdateFieldsCount++;
        }

        /// <summary>
        /// This methods can be used when editing the fields of a pack programmaticaly to say "I have set all the fields
        ///   I wanted, so from now, we can call UpdateFields"
        /// </summary>
        protected void EndUpdateFields()
        {
            datUpdateFieldsCount--;
        }

        protected bool IsInsideUpdateFields
        {
            get { return datUpdateFieldsCount > 0; }
        }

        #endregion

        #region FixedWidth

        private int datUpdateFieldsCount = 0;

        private bool datFixedWidth = true;

        public event EventHandler FixedWidthChanged;

        /// <summary>
        /// The property FixedWidth indicates whether the pack is a fixed size pack or not. This property is <c>true</c>
        ///  by default
        /// </summary>
        public bool FixedWidth
        {
            set 
            { 
                datFixedWidth = value; 

                if (FixedWidthChanged != null)
                    FixedWidthChanged(this, EventArgs.Empty);
            }
            
            get { return datFixedWidth; }
        }

        #endregion

        #region Enabled

        private bool datIsEnabled = true;

        /// <summary>
        /// This properties indicates whether the fields of this field pack are enabled.
        /// </summary>
        public bool Enabled
        {
            set
            {
                datIsEnabled = value;

                if (OwnerEditor != null)
                    OwnerEditor.Invalidate();
            }

            get { return datIsEnabled; }
        }

        #endregion

        #region RealtimeChange

        private bool datRealtimeChange = true;

        /// <summary>
        /// This properties indicates whether the field pack must be redraw while the user changes the value,
        ///  or after.
        /// </summary>
        public bool RealtimeChange
        {
            set { datRealtimeChange = value; }
            get { return datRealtimeChange; }
        }

        #endregion

        #region SeparatorWidth

        private int datSeparatorWidth = 10;

        /// <summary>
        /// The SeparatorWidth property gets or sets the number of pixels that separate two adjacent packs.<br/>
        /// This property is 10 by default
        /// </summary>
        public int SeparatorWidth
        {
            set 
            { 
                datSeparatorWidth = value; 
                
                if (OwnerEditor != null)
                    OwnerEditor.RecalcLayout();
            }
            get 
            { return datSeparatorWidth; }
        }

        private int datFieldSeparatorWidth = 1;

        /// <summary>
        /// The FieldSeparatorWidth property gets or sets the number of pixels that separate two adjacent fields.<br/>
        /// This property is 1 by default. Changing the property will change the SeparatorWidth property of each <b>existing</b> field
        /// of the pack. If you add a new field later, make sure its SeparatorWidth property is correct.
        /// </summary>
        public int FieldSeparatorWidth
        {
            set 
            { 
                datFieldSeparatorWidth = value;

                // Sets the SeparatorWidth property of every existing fields
                foreach (Field field in this)
                {
                    field.SeparatorWidth = datFieldSeparatorWidth;
                }

                if (OwnerEditor != null)
                    OwnerEditor.RecalcLayout();
            }
            get 
            { 
                return datFieldSeparatorWidth; 
            }
        }

        #endregion

        #region ForeColor

        private Color datForeColor = System.Drawing.Color.Empty;

        public virtual Color ForeColor
        {
            set 
            { 
                datForeColor = value;
                OnVisualAttributeChanged();
            }

            get 
            {                 
                // An Empty colour means the value is inherited from the owner editor, which must
                // be set, or the getter throws.
                if (datForeColor == System.Drawing.Color.Empty)
                    return datOwnerEditor.GetForeColor();                
                else
                    return datForeColor; 
            }
        }

        #endregion

        #region BackColor

        private Color datBackColor = System.Drawing.Color.Empty;

        public virtual Color BackColor
        {
            set 
            { 
                datBackColor = value;
                OnVisualAttributeChanged();
            }

            get 
            {
                if (datBackColor == System.Drawing.Color.Empty)
                    return datOwnerEditor.DrawManager.GetEditorBackColor();
                else
                    return datBackColor; 
            }
        }

        #endregion

        #region Font

        private Font datFont = null;

        public virtual Font Font
        {
            set 
            { 
                datFont = value;
                OnVisualAttributeChanged();
                OnFontChanged();
            }

            get 
            {                 
                // A null font inherits the editor's font. This requires an owner.
                if (datFont == null)
                    return datOwnerEditor.Font;
                else
                    return datFont; 
            }
        }

        public delegate void FontChangedEventHandler(object sender, EventArgs e);

        public event FontChangedEventHandler FontChanged;

        /// <summary>
        /// Called when the font property
        /// </summary>
        protected void OnFontChanged()
        {
            if (FontChanged != null)
                FontChanged(this, EventArgs.Empty);
        }

        #endregion

        #region OnVisualAttributeChanged

        public void OnVisualAttributeChanged()
        {
            // Refreshes the editor synchronously. This throws when the pack has no owner.
            datOwnerEditor.Refresh();            
        }

        #endregion

        #region editor_FontChanged

        private void editor_FontChanged(object sender, EventArgs e)
        {
            OnFontChanged();
        }

        #endregion

        #region GetEnumerator

        /// <summary>
        /// Gets an enumeration object to set and retrieve fields in the pack. For a sample on how to retrieve and
        /// set values with an enumerator, refer to <see cref="Field.GetEnumerator"/>
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new FieldPackEnumerator(this);
        }

        private class FieldPackEnumerator : System.Collections.IEnumerator
        {
            private FieldPack owner;
            private int position = -1;

            public FieldPackEnumerator(FieldPack pack)
            {
                owner = pack;
            }

            public bool MoveNext()
            {
                position++;
                // Reads Count on every step, so fields added or removed during enumeration are
                // seen rather than detected.
                return position < owner.Count;
            }

            public void Reset()
            {
                position = -1;
            }

            public object Current
            {
                get { return owner.GetField(position); }
            }
        }

        #endregion

        #region CurrentlyDisplayedAtRect

        private Rectangle datCurrentlyDisplayedAtRect = Rectangle.Empty;

        public Rectangle CurrentlyDisplayedAtRect
        {
            set { datCurrentlyDisplayedAtRect = value; }
            get { return datCurrentlyDisplayedAtRect; }
        }

        #endregion

        #region RepositionFields

        /// <summary>
        /// Called when drawming the fieldpack
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="availableRect"></param>
        public virtual void RepositionFields(Graphics graphics, System.Drawing.Rectangle availableRect)
        {
            // The available rectangle is a copy of the caller's value, so growing its height by
            // one pixel only affects this pack's recorded rectangle.
            availableRect.Height += 1;

            // Calculates the font height vertical offset
            int fontVOffset = OwnerEditor.ClientSize.Height - this.Font.Height;

            // Centres the font vertically in the editor's client area. When the spare height is
            // odd, the extra pixel goes above the text. Example: client height 21 and font height
            // 14 give an offset of 7, so y = 3 + 1 + Top.
            int y = fontVOffset / 2 + availableRect.Top;

            if ((fontVOffset % 2) == 1)
                y ++;

            int sep = 0;
            int x   = availableRect.Left;

            foreach (Field field in this)
            {
                // Measures the field
                Size fieldSize = field.GetSize(graphics);

                Rectangle fieldRect = new Rectangle(x,y,fieldSize.Width,fieldSize.Height);

                // Zero-width fields still get a rectangle so that hit tests and drawing see a
                // consistent value, but they don't advance x or change the trailing separator.
                if (fieldSize.Width > 0)
                {
                    sep = field.SeparatorWidth;

                    field.CurrentlyDisplayedAtRect = fieldRect;
                    x += fieldSize.Width + sep;
                }
                else
                    field.CurrentlyDisplayedAtRect = fieldRect;
            }

            // Width runs from the left edge to the end of the last visible field; the trailing
            // separator is taken off. Example: left 10, two fields of width 20 with separator 1
            // give x = 52, so width is 52 - 10 - 1 = 41. With no visible field, sep is 0 and the
            // width is 0.
            this.CurrentlyDisplayedAtRect = new Rectangle(availableRect.Left, availableRect.Top, x - availableRect.Left - sep, availableRect.Height);
        }

        #endregion

        #region DrawField

        private void DrawField(Graphics graphics, Field field, ref int lastSeparatorWidth)
        {
            Rectangle displayedField = field.CurrentlyDisplayedAtRect;

            if (displayedField.Width > 0)
            {
                // Fills the background of the field
                Color backColor;

                // When editing with a drop down control, the whole pack is highlighted
                if (this.InEditionWithDropDown && OwnerEditor.HighlightPackWhenDroppedDown)
                    backColor = SystemColors.Highlight;
                else
                    backColor = field.BackColor;

                using (Brush backBrush = new SolidBrush(backColor))
                {
                    // The background is stretched to the left over the previous drawn field's
                    // separator gap, so the gap takes this field's colour. It covers the full
                    // client height, not just the font height.
                    Rectangle ifr = new Rectangle(displayedField.Left - ((lastSeparatorWidth == 0) ? 0 : lastSeparatorWidth), 0, displayedField.Width + ((lastSeparatorWidth == 0) ? 0 : lastSeparatorWidth), OwnerEditor.ClientSize.Height);

                    // The rectangle is passed through the editor's mirroring before filling, so
                    // right-to-left layouts paint at the mirrored position.
                    Rectangle fr = OwnerEditor.GetMirroredRectangle(ifr);

                    graphics.FillRectangle(backBrush, fr);
                }
                
                // A field is drawn highlighted when it is selected and the editor has focus, or
                // when the whole pack is in drop-down edition with pack highlighting on. && binds
                // tighter than ||.
                field.Draw(graphics, displayedField, field.Selected && OwnerEditor.Focused || this.InEditionWithDropDown && OwnerEditor.HighlightPackWhenDroppedDown);

                lastSeparatorWidth = field.SeparatorWidth;
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// This function is called when the fieldpack is to be drawn
        /// </summary>
        public virtual void Draw(Graphics graphics)
        {
            // Width of the separator after the last drawn field. It starts at 0 so the first field
            // doesn't extend its background to the left.
            int  lastSeparatorWidth = 0;

            // Draws the non selected fields
            Field selectedField = null;
            int   separatorWidthBeforeSelected = 0;

            // The selected field is skipped here and drawn last, so its highlight paints over the
            // separator backgrounds of its neighbours.
            foreach (Field field in this)
            {
                if (field.Selected)
                {
                    selectedField      = field;
                    // Remembers the separator width that came before the selected field, so it is
                    // drawn later as if it were still in its place in the sequence.
                    separatorWidthBeforeSelected = lastSeparatorWidth;
                    // The next field still extends its background over the selected field's
                    // separator, even though the selected field hasn't been drawn yet.
                    lastSeparatorWidth = field.SeparatorWidth;
                }
                else
                    DrawField(graphics, field, ref lastSeparatorWidth);
            }

            // Draws the last selected field
            if (selectedField != null)        
                DrawField(graphics, selectedField, ref separatorWidthBeforeSelected);
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                // Clears the bindings only when they were ever created. Event subscriptions on
                // fields and the editor are left in place.
                if (datDataBindings != null)
                    datDataBindings.Clear();
            }

            base.Dispose( disposing );
        }

        #endregion

        #region GetDropDownContent

        public virtual IDropDownContent GetDropDownContent()
        {
            return null;
        }

        #endregion

        #region GoHome

        public virtual void GoHome()
        {
        }

        #endregion
    }
}
