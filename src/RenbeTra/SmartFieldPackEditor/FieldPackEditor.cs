/*
 * A Windows Forms control that lays out an ordered list of field packs from left to right, paints
 * them, and sends keyboard, mouse and focus input to one selected field at a time. Packs live in
 * fieldPackCollection. RepositionFields places them and then RefreshFieldList rebuilds fieldList,
 * a flat list sorted by position, which navigation, hit testing and horizontal scrolling all read;
 * that list is only as current as the last layout pass. Optional buttons share one
 * ExtremityButtonPack, inserted at index 0 when it is created, and the checkbox pack is inserted
 * right after it. Painting and the non-client border go through a CustomDrawManager that the
 * editor owns and disposes, and construction validates a license before anything else is set up.
 */
namespace RenbeTra.SmartFieldPackEditor
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Globalization;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using System.Windows.Forms;
    using System.ComponentModel.Design;
    using Microsoft.Win32;
    using Support;

    /// <summary>
    /// LicenseManager.Validate in GetLicense looks up the provider from this attribute on the type
    /// it is handed, which is the first type in this library's namespace.
    /// </summary>
    [LicenseProvider(typeof(DataGridViewDateTimePickerLicenseProvider))]
    public class FieldPackEditor : Control, System.ComponentModel.ISupportInitialize
    {
        /// <summary>
        /// With None, Tab is left to the standard dialog-key handling, so it moves focus out of the
        /// control.
        /// </summary>
        FieldPackEditor.TabKeyNavigationModes tabKeyNavigationMode = TabKeyNavigationModes.None;
        /// <summary>
        /// Read only in ProcessDialogKey: EachField moves to the next or previous editable field,
        /// and EachPack skips to the first editable, writable, tabable field that belongs to a
        /// different pack.
        /// </summary>
        public enum TabKeyNavigationModes
        {
            None,
            EachField,
            EachPack,
        };

        public enum CheckBoxModes
        {
            Disable,
            Nullify,
        };

        /// <summary>
        /// When true, a field that reports it is complete after typing, a completed enumerated
        /// match, or Home/End moves the selection to the next editable field.
        /// </summary>
        bool jumpToNextFieldOnEdition = false;
        bool showTextBox = false;
        bool showTextBoxButton = false;
        bool showUpDown = false;
        bool showDropDown = false;
        bool showCheckBox = false;
        /// <summary>
        /// Read by OnPaint: a pack whose InEditionWithDropDown is true gets SystemColors.Highlight
        /// for its separator strips instead of its own BackColor.
        /// </summary>
        private bool highlightPackWhenDroppedDown = false;
        /// <summary>
        /// Nesting depth of BeginUpdate/EndUpdate; window redraw stays off while it is above zero.
        /// </summary>
        private int updateLevel = 0;

        /// <summary>
        /// Owned by the editor: it is disposed in Dispose and when the DrawManager setter replaces
        /// it.
        /// </summary>
        private CustomDrawManager drawManager;

        public delegate void FieldPackRemovingEventHandler(object sender, FieldPackRemovingEventArgs e);
        /// <summary>
        /// Raised by RemoveFieldPack and ClearFieldPacks after the pack's change handlers are
        /// detached and before the pack leaves the collection.
        /// </summary>
        public event FieldPackRemovingEventHandler FieldPackRemoving;
        
        /// <summary>
        /// The editor subscribes to the DropDownButtonField that ShowDropDown creates and re-raises
        /// these with itself as sender, through the virtual OnDropDown and OnCloseUp.
        /// </summary>
        public event DropDownButtonField.DropDownEventHandler DropDown;
        public event DropDownButtonField.DropDownEventHandler CloseUp;

        public delegate void FieldAddedEventHandler(object sender, FieldAddedEventArgs e);
        /// <summary>
        /// Raised through OnFieldAdded, which is protected internal, so code in this assembly can
        /// raise it as well as derived editors.
        /// </summary>
        public event FieldAddedEventHandler FieldAdded;

        public delegate void TextBoxVisibleEventHandler(object sender, TextBoxVisibleEventArgs e);
        /// <summary>
        /// Raised by the ShowTextBox setter in both directions, carrying the text box text as it
        /// stood at that moment.
        /// </summary>
        public event TextBoxVisibleEventHandler TextBoxVisible;
        /// <summary>
        /// Raised only when the setter accepts a new, non-neutral culture.
        /// </summary>
        public event System.EventHandler CultureInfoChanged;


        /// <summary>
        /// Cloned, so changes made through this property's object do not reach the thread's current
        /// culture object.
        /// </summary>
        private CultureInfo cultureInfo = (CultureInfo)CultureInfo.CurrentCulture.Clone();

        [TypeConverter(typeof(CultureInfoConverter))]
        [Category("Appearance")]
        [Description("Culture used by the editor and by the dropdown calendar.")]
        public CultureInfo CultureInfo
        {
            get
            {
                return this.cultureInfo;
            }
            set
            {
                // CultureInfo has no == overload, so this comparison is by reference: an equal but
                // distinct instance still passes and refires the event. A null value passes too
                // and then throws on value.IsNeutralCulture.
                if(this.CultureInfo != value)
                {
                    // Neutral cultures are ignored without any error, leaving the previous culture
                    // in place.
                    if(!value.IsNeutralCulture)
                    {
                        this.cultureInfo = value;

                        // base.Text is rebuilt from the packs' concatenated Text before the layout
                        // is rerun and before listeners are told.
                        base.Text = this.GetText();
                        this.RecalcLayout();

                        // Fire event
                        if(this.CultureInfoChanged != null)
                        {
                            this.CultureInfoChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The designer serializes the culture only when it differs from the current culture;
        /// CultureInfo.Equals compares the culture name and its compare info, not the reference.
        /// </summary>
        public bool ShouldSerializeCultureInfo()
        {
            return !CultureInfo.Equals(CultureInfo.CurrentCulture);
        }


        // This is to be able to make the control bigger, provoke resizing events, and avoid 
        // that fields enventually disapear at the left part of the control
        private Size offset = new Size(3, 0);
        /// <summary>
        /// Width is both the left margin where the first pack starts and the separator width used
        /// before the first pack; Height is the top of the layout rectangle. Setting it does not
        /// rerun the layout.
        /// </summary>
        [Browsable(false)]
        public Size Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        }

        /// <summary>
        /// Found by the designer through reflection even though it is private; the default (3, 0)
        /// is not written out.
        /// </summary>
        private bool ShouldSerializeOffset()
        {
            return this.offset != new Size(3, 0);
        }

		// Editor Methods
		// ----------------------------------------------    
		[Browsable(false)]
		public ICollection FieldPackCollection
		{
			// Returns the live ArrayList, so adding or removing packs while a caller enumerates it
			// makes the enumerator throw InvalidOperationException.
			get
			{
				return fieldPackCollection;
			}
		}

        /// <summary>
        /// Read by CreateParams, so a change only takes effect once the window handle is recreated.
        /// </summary>
        private BorderStyle borderStyle = BorderStyle.Fixed3D;
        [DefaultValue(BorderStyle.Fixed3D)]
        [Description("Border style that can be 3D (2 pixels), flat (1 pixel) or none.")]
        [Category("Appearance")]
        public BorderStyle BorderStyle
        {
            get
            {
                return borderStyle;
            }
            set
            {
                // The field is stored first because RecreateHandle reads it through CreateParams.
                // The Begin/EndUpdate pair only has an effect while the control is visible, and
                // the height is then adjusted so the client height stays the same with the new
                // border.
                borderStyle = value;
                BeginUpdate();
                this.RecreateHandle();
                ReadVisualStylesStateAndAdjustControlSize();
                EndUpdate();
            }
        }

        /// <summary>
        /// Static, so one code set through SetLicenseCode applies to every editor created
        /// afterwards in the process.
        /// </summary>
        private static string licenseCode = null;
        /// <summary>
        /// Null or empty codes are only stored. A non-empty code is placed on the shared context
        /// for as long as it takes to read IsQueued; if that is true, both the static field and the
        /// context are cleared and an exception is thrown, otherwise the code is removed from the
        /// context and kept in the static field for GetLicense.
        /// </summary>
        public static void SetLicenseCode(string code)
        {
            licenseCode = code;
            if (licenseCode != null &&
                licenseCode.Length > 0)
            {
                licenseContext.licenseCode = licenseCode;
                if (licenseContext.IsQueued)
                {
                    licenseCode = null;
                    licenseContext.licenseCode = null;
                    throw new Exception("License already provided for Smart Field Pack Editor, can't change the license code.");
                }
                else
                {
                    licenseContext.licenseCode = null;
                }
            }
        }
        /// <summary>
        /// Forwards to the provider; the provider's static method decides what the assembly is used
        /// for.
        /// </summary>
        public static void ActivateRuntimeLicense(Assembly assembly)
        {
            DataGridViewDateTimePickerLicenseProvider.ActivateRuntimeLicense(assembly);
        }

        /// <summary>
        /// Called first from the constructor. On success it returns with the shared context
        /// replaced by the validation result; if validation still fails after one challenge, it
        /// throws LicenseException, so no editor is constructed.
        /// </summary>
        private void GetLicense()
        {
            Type type = this.GetType();

            // Inherited controls are licensed through the type declared in this library,
            // so walk up the hierarchy until a type of this namespace is reached.
            while (!type.Namespace.StartsWith("RenbeTra.SmartFieldPackEditor"))
            {
                type = type.BaseType;
            }

            // A code given through SetLicenseCode takes priority over a license file. If neither
            // is present, only a status and message are recorded here; validation below still runs
            // and decides whether to throw.
            if (licenseCode != null && licenseCode.Length > 0)
            {
                licenseContext.licenseCode = licenseCode;
            }
            else if (!licenseContext.PrecheckLicenseFile())
            {
                licenseContext.eStatus = LicenseStatus.kStatusLicenseFileNotFound;
                licenseContext.eMessage = "Use the 'SetLicenseCode' method or the 'ActivateRuntimeLicense method' to pass a valid license";
            }

            DataGridViewDateTimePickerLicenseProvider.ActivateRuntimeLicense(type, licenseContext);

            // Validate returns a License; only a LicenseValidationResult carries a new state, so
            // any other result keeps the current context.
            LicenseValidationResult state = LicenseManager.Validate(type, this) as LicenseValidationResult;
            if (state != null)
            {
                licenseContext = state.licenseState;
            }

            // licenseRetries is static and is incremented on every call that reaches this branch.
            // Trace: the first such call makes it 1, and 1 < 2, so a SystemChanged result alone
            // leads to a challenge; from the second call on it is 2 or more, so only a
            // non-validated status still leads to one.
            if (licenseContext.eValidationStatus != LicenseStatus.kStatusValidated || licenseContext.SystemChanged())
            {
                licenseContext.licenseCode = "Invalid";

                ++licenseRetries;
                if (licenseContext.eValidationStatus != LicenseStatus.kStatusValidated || (licenseRetries < 2 && licenseContext.SystemChanged()))
                {
                    // The challenge is built from the current context; if RevalidateLicense
                    // returns false, construction stops with LicenseException.
                    LicenseChallenge challenge = new LicenseChallenge(licenseContext);
                    challenge.Kind = LicenseKind.Evaluation;
                    challenge.HelpLink = "How_To_Activate_Evaluation_version.htm";
                    challenge.LinkData = "http://docs.example/pubdocs/docs_redir.html?lang=fr";
                    if (!licenseContext.RevalidateLicense(challenge))
                    {
                        throw new LicenseException(type, this, "Licensed control could not be validated. Please contact RenbeTra or your provider.");
                    }

                    // After a successful challenge the provider is activated and the type
                    // validated again, and the result replaces the context before the final status
                    // check.
                    DataGridViewDateTimePickerLicenseProvider.ActivateRuntimeLicense(type, licenseContext);
                    state = LicenseManager.Validate(type, this) as LicenseValidationResult;
                    if (state != null)
                    {
                        licenseContext = state.licenseState;
                    }

                    // Double check
                    if (licenseContext.eValidationStatus != LicenseStatus.kStatusValidated)
                    {
                        throw new LicenseException(type, this, "Licensed control could not be validated. Please contact RenbeTra or your provider.");
                    }
                }
            }
            
            // On every path that reaches this point, eStatus and eMessage on the shared context
            // are reset to the same values the static initializer gives it, whatever the
            // validation above produced.
            licenseContext.eStatus = LicenseStatus.kStatusExpired;
            licenseContext.eMessage = "License Expired";
        }

        /// <summary>
        /// Order matters: the license check runs before any other setup, so a failure leaves
        /// nothing subscribed or allocated. The handler added to the static SystemEvents event at
        /// the end keeps this instance reachable until Dispose removes it.
        /// </summary>
        private void InitSmartFieldPackEditor()
        {
            GetLicense();

            // Goes through the DrawManager setter, which attaches the editor to the manager and
            // subscribes to its resize request.
            this.DrawManager = new CustomDrawManager();

            // Enable the control's user painting and its DoubleBuffering. This is necessary to remove the flickering.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlUtils.DoubleBufferStyle, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.UpdateStyles();

            // Explicitly set so it matches the DefaultValue("Window") declared on the BackColor
            // override.
            this.BackColor = SystemColors.Window;

            // Runs the font-change path by hand, which ends in RecalcLayout; CreateGraphics there
            // creates the window handle if it does not exist yet.
            this.OnFontChanged(EventArgs.Empty);

            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(this.OnUserPreferenceChanged);
        }

        public FieldPackEditor()
        {
            InitSmartFieldPackEditor();
        }


#region PRIVATE LICENSING foriegn LICENSE COMPONENT DEFINITION

        /// <summary>
        /// Static and shared by every editor; GetLicense replaces it with each validation result.
        /// The string id passed in is not interpreted here.
        /// </summary>
        internal static PollingCache licenseContext = new PollingCache(LicenseStatus.kStatusExpired, "License Expired", StringTable.GetString(2032));
        /// <summary>
        /// Counts, across all instances, the GetLicense calls that reached the failure branch; it
        /// gates the SystemChanged-only challenge to the first such call.
        /// </summary>
        private static int licenseRetries = 0;

#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                // A new delegate built from the same instance and method compares equal, so this
                // removes the handler added in InitSmartFieldPackEditor.
                SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(this.OnUserPreferenceChanged);
                this.drawManager.Dispose();
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Only a visual style change is handled: the helper's cached state is reset and the handle
        /// is recreated so CreateParams picks the border style again.
        /// </summary>
        private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category == UserPreferenceCategory.VisualStyle)
            {
                VisualStyleHelper.ResetState();
                this.RecreateHandle();
            }
        }

        /// <summary>
        /// Called by Windows Forms whenever the handle is created, including from RecreateHandle in
        /// the BorderStyle setter and OnUserPreferenceChanged, so border changes only appear after
        /// a recreate.
        /// </summary>
        protected override CreateParams CreateParams
        {
            [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ClassStyle = createParams.ClassStyle | 0x00000020;//Class Style = CS_OWNDC

                bool FixWindowsFormsThemeBug = false;
                // Environment.Version is the runtime version, so Major 1 means a 1.x runtime,
                // where the helper supplies the visual-style state.
                if (System.Environment.Version.Major == 1) // .NET ver 1.1
                {
                    FixWindowsFormsThemeBug = VisualStyleHelper.IsVisualStyleEnabled;
                }
                else
                {
                    // Equivalent to Application.RenderWithVisualStyles, read through reflection.
                    FixWindowsFormsThemeBug = (bool)typeof(Form).Assembly.GetType("System.Windows.Forms.Application").GetProperty("RenderWithVisualStyles").GetValue(null, null);
                }




                // BorderStyle.None matches no case and leaves the styles as the base class built
                // them.
                switch (borderStyle)
                {
                    case BorderStyle.FixedSingle:
                        {
                            createParams.Style = createParams.Style | 0x00800000;//Window styles = WS_BORDER
                            break;
                        }

                    case BorderStyle.Fixed3D:
                        {
                            // With visual styles on, Fixed3D gets the flat one-pixel border style
                            // instead of the sunken client edge.
                            if (FixWindowsFormsThemeBug)
                            {
                                createParams.Style = createParams.Style | 0x00800000;//Window Styles = WS_BORDER
                            }
                            else
                            {
                                createParams.ExStyle = createParams.ExStyle | 0x00000200;//Extented Window Styles = WS_EX_CLIENTEDGE
                            }
                            break;
                        }
                }

                return createParams;
            }
        }

        #region Tab navigation mode
        /// <summary>
        /// Read only by ProcessDialogKey; setting it has no other side effect.
        /// </summary>
        [DefaultValue(TabKeyNavigationModes.None)]
        [Category("Behavior")]
        public FieldPackEditor.TabKeyNavigationModes TabKeyNavigationMode
        {
            get { return tabKeyNavigationMode; }
            set { tabKeyNavigationMode = value; }
        }
        #endregion


        [Category("Behavior")]
        [DefaultValue(false)]
        public bool JumpToNextFieldOnEdition
        {
            // Read by OnKeyDown (Home/End) and OnKeyPress (completed field or enumerated match).
            get { return jumpToNextFieldOnEdition; }
            set { jumpToNextFieldOnEdition = value; }
        }

        /// <summary>
        /// Switches the whole editor between its field packs and a single text box pack; hidden
        /// from the designer, so it is only set at run time.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool ShowTextBox
        {
            get
            {
                return showTextBox;
            }
            set
            {
                if (showTextBox != value)
                {
                    if (value)
                    {
                        // The flag is set before the pack is added so the TextBox property, which
                        // checks it, works by the time the event below is raised.
                        showTextBox = value;

                        ExtremityButtonPack fp = GetFieldPack(ExtremityButtonPack.FieldPackName) as ExtremityButtonPack;
                        if (fp != null)
                        {
                            fp.GetField(TextBoxButtonField.TextBoxButtonFieldName);
                        }

                        // Every pack except the extremity pack is hidden, so only the buttons stay
                        // beside the text box.
                        foreach (FieldPack oFieldPack in FieldPackCollection)
                        {
                            if (! (oFieldPack is ExtremityButtonPack))
                            {
                                oFieldPack.Visible = false;
                            }
                        }

                        // The text box pack is appended at the end of the collection, after the
                        // hidden packs and the buttons.
                        TextboxFieldPack oTextboxFieldPack = new TextboxFieldPack();
                        AddFieldPack(oTextboxFieldPack);
                        // Important, when calling AddFieldPack we result in an 
                        // implicit RecalcLayout call that makes some width calculations
                        // differently (with the hidden texbox).
                        RecalcLayout();
                        oTextboxFieldPack.ApplyTextBoxLayout();
                        // The starting text comes from the virtual GetInitialTextBoxValue, which
                        // returns the editor's Text by default.
                        oTextboxFieldPack.Value = GetInitialTextBoxValue();

                        OnTextBoxVisible(new TextBoxVisibleEventArgs(this.TextBox.Text));
                    }
                    else
                    {
                        // Need to store the old Text visible
                        string oldTextBoxText = this.TextBox.Text;

                        // The text is captured before this line because the TextBox property
                        // returns null once ShowTextBox is false.
                        showTextBox = value;

                        TextboxFieldPack oTextboxFieldPack = (TextboxFieldPack)GetFieldPack(TextboxFieldPack.FieldPackName);
                        // The text box is detached before the pack is removed; RemoveFieldPack
                        // also clears the selection if it was in that pack and reruns the layout.
                        oTextboxFieldPack.DetachTextBox();
                        RemoveFieldPack(oTextboxFieldPack.Index);

                        // Every pack is made visible, including one that was hidden for some other
                        // reason before the text box was shown.
                        foreach (FieldPack oFieldPack in FieldPackCollection)
                        {
                            oFieldPack.Visible = true;
                        }
                        RecalcLayout();

                        OnTextBoxVisible(new TextBoxVisibleEventArgs(oldTextBoxText));
                    }
                }
			}
        }

        /// <summary>
        /// The toggle button is inserted at position 0 inside the extremity pack, so it comes
        /// before any other button, and each click flips ShowTextBox.
        /// </summary>
        [DefaultValue(false)]
        [Category("Appearance")]
        public bool ShowTextBoxButton
        {
            get { return showTextBoxButton; }
            set
            {
                if (showTextBoxButton != value)
                {
                    // GetFieldPack returns null when the pack is absent, and casting null
                    // succeeds; turning the button off assumes the pack exists.
                    ExtremityButtonPack oEPack = (ExtremityButtonPack)GetFieldPack(ExtremityButtonPack.FieldPackName);
                    if (value)
                    {
                        ButtonField oButtonField = new TextBoxButtonField();
                        oButtonField.Clicked += new EventHandler(TextBoxButtonFieldClicked);
                        if (oEPack == null)
                        {
                            oEPack = new ExtremityButtonPack();
                            this.InsertFieldPack(oEPack, 0);
                            oEPack.InsertField(oButtonField, 0);
                        }
                        else
                        {
                            oEPack.InsertField(oButtonField, 0);
                        }
                    }
                    else
                    {
                        TextBoxButtonField oField = (TextBoxButtonField)oEPack.GetField(TextBoxButtonField.TextBoxButtonFieldName);
                        oField.Clicked -= new EventHandler(TextBoxButtonFieldClicked);

                        // When the toggle is the pack's only field, the whole pack is removed from
                        // index 0, which is where it is inserted when created.
                        if (oEPack.Count == 1)
                        {
                            this.RemoveFieldPack(0);
                        }
                        else
                        {
                            // oField.Index is the field's position inside the extremity pack, not
                            // in the editor.
                            oEPack.RemoveField(oField.Index);
                        }
                    }
                    showTextBoxButton = value;
                    RecalcLayout();
                }
            }
        }

        /// <summary>
        /// Wired only to the button created by ShowTextBoxButton; each click flips the mode.
        /// </summary>
        private void TextBoxButtonFieldClicked(object sender, EventArgs e)
        {
            this.ShowTextBox = !this.ShowTextBox;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Windows.Forms.TextBox TextBox
        {
            // Null whenever ShowTextBox is false; otherwise the text box of the pack looked up by
            // name.
            get
            {
                if (ShowTextBox)
                {
                    TextboxFieldPack oTextboxFieldPack = (TextboxFieldPack)GetFieldPack(TextboxFieldPack.FieldPackName);
                    return oTextboxFieldPack.TextBox;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Virtual so a derived editor can start the text box with something other than the
        /// concatenated pack text.
        /// </summary>
        protected virtual string GetInitialTextBoxValue()
        {
            return Text;
        }

        /// <summary>
        /// The up-down field is appended after any buttons already in the extremity pack, creating
        /// that pack at index 0 if needed.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        public bool ShowUpDown
        {
            get { return showUpDown; }
            set
            {
                if (showUpDown != value)
                {
                    ExtremityButtonPack oEPack = GetFieldPack(ExtremityButtonPack.FieldPackName) as ExtremityButtonPack;
                    if (value)
                    {
                        if (oEPack == null)
                        {
                            oEPack = new ExtremityButtonPack();
                            this.InsertFieldPack(oEPack, 0);
                            oEPack.AddField(new UpDownButtonField());
                        }
                        else
                        {
                            oEPack.AddField(new UpDownButtonField());
                        }
                    }
                    else
                    {
                        // A pack holding a single field is removed whole from index 0; otherwise
                        // only the up-down field is found by name and removed.
                        if (oEPack.Count == 1)
                        {
                            this.RemoveFieldPack(0);
                        }
                        else
                        {
                            int nIndex = oEPack.GetFieldIndex(UpDownButtonField.UpDownButtonFieldName);
                            oEPack.RemoveField(nIndex);
                        }
                    }
                    showUpDown = value;
                    RecalcLayout();
                }
            }
        }

        /// <summary>
        /// Virtual, so derived editors can extend it; the dropdown field is appended to the
        /// extremity pack and its events are forwarded.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        public virtual bool ShowDropDown
        {
            get
            {
                return showDropDown;
            }
            set
            {
                if (showDropDown != value)
                {
                    ExtremityButtonPack oEPack = (ExtremityButtonPack)GetFieldPack(ExtremityButtonPack.FieldPackName);
                    if (value)
                    {
                        if (oEPack == null)
                        {
                            oEPack = new ExtremityButtonPack();
                            this.InsertFieldPack(oEPack, 0);
                        }
                        DropDownButtonField oBt = new DropDownButtonField();
                        oEPack.AddField(oBt);
                        // The handlers are attached after the field is added, and both forward to
                        // the protected virtual OnCloseUp/OnDropDown.
                        oBt.CloseUp += new DropDownButtonField.DropDownEventHandler(OnCloseUp);
                        oBt.DropDown += new DropDownButtonField.DropDownEventHandler(OnDropDown);
                    }
                    else
                    {
                        // The handlers are detached before the field is removed so the discarded
                        // field no longer calls back into the editor.
                        DropDownButtonField oBt = (DropDownButtonField)oEPack.GetField(DropDownButtonField.FieldName);
                        oBt.CloseUp -= new DropDownButtonField.DropDownEventHandler(OnCloseUp);
                        oBt.DropDown -= new DropDownButtonField.DropDownEventHandler(OnDropDown);
                        if (oEPack.Count == 1)
                        {
                            this.RemoveFieldPack(0);
                        }
                        else
                        {
                            int nIndex = oEPack.GetFieldIndex(DropDownButtonField.FieldName);
                            oEPack.RemoveField(nIndex);
                        }
                    }
                    showDropDown = value;
                    RecalcLayout();
                }
            }
        }

        /// <summary>
        /// Appends a text button after existing buttons, creating the extremity pack at index 0 if
        /// needed, and returns it so the caller can handle its Clicked event.
        /// </summary>
        public ButtonField AddButton(string label)
        {
            ExtremityButtonPack oEPack = (ExtremityButtonPack)this.GetFieldPack(ExtremityButtonPack.FieldPackName);
            if (oEPack == null)
            {
                oEPack = new ExtremityButtonPack();
                this.InsertFieldPack(oEPack, 0);
            }
            ButtonField f = new ButtonField(label);
            oEPack.AddField(f);
            RecalcLayout();
            return f;
        }

        /// <summary>
        /// Same as the text overload, for a button showing an image.
        /// </summary>
        public ButtonField AddButton(Image image)
        {
            ExtremityButtonPack oEPack = (ExtremityButtonPack)this.GetFieldPack(ExtremityButtonPack.FieldPackName);
            if (oEPack == null)
            {
                oEPack = new ExtremityButtonPack();
                this.InsertFieldPack(oEPack, 0);
            }
            ButtonField f = new ButtonField(image);
            oEPack.AddField(f);
            RecalcLayout();
            return f;
        }

        /// <summary>
        /// When the pack holds several fields they are scanned by position and the first one that
        /// is the same object as field is removed; no match leaves the pack unchanged, and the
        /// layout is rerun either way.
        /// </summary>
        public void RemoveButton(Field field)
        {
            // As the ShowUpDown and ShowDropDown setters do: the last button takes its pack with it.
            // Positions are looked up, since field Index values go stale after a removal.
            ExtremityButtonPack oEPack = (ExtremityButtonPack)this.GetFieldPack(ExtremityButtonPack.FieldPackName);
            if (oEPack.Count == 1)
            {
                this.RemoveFieldPack(fieldPackCollection.IndexOf(oEPack));
            }
            else
            {
                for (int nIndex = 0; nIndex < oEPack.Count; nIndex++)
                {
                    if (oEPack.GetField(nIndex) == field)
                    {
                        oEPack.RemoveField(nIndex);
                        break;
                    }
                }
            }
            RecalcLayout();
        }

        /// <summary>
        /// Private handler for the field's event; it forwards to the protected virtual overload,
        /// chosen by its single-argument signature.
        /// </summary>
        private void OnCloseUp(object sender, DropDownEventArgs e)
        {
            this.OnCloseUp(e);
        }

        /// <summary>
        /// Same forwarding as OnCloseUp, for the DropDown event.
        /// </summary>
        private void OnDropDown(object sender, DropDownEventArgs e)
        {
            this.OnDropDown(e);
        }

        /// <summary>
        /// The checkbox pack is placed at index 1 when the extremity pack exists, otherwise at
        /// index 0, so it always follows the buttons.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        public virtual bool ShowCheckBox
        {
            get
            {
                return showCheckBox;
            }
            set
            {
                if (showCheckBox != value)
                {
                    CheckBoxFieldPack oFpk = GetFieldPack(CheckBoxFieldPack.FieldPackName) as CheckBoxFieldPack;
                    // Asking for true when a pack with the checkbox name already exists inserts
                    // nothing, and asking for false when none exists removes nothing; the flag is
                    // updated in both cases.
                    if (value && oFpk == null)
                    {
                        oFpk = new DisablingCheckBoxFieldPack();
                        // A DisablingCheckBoxFieldPack is created, and it is found again
                        // afterwards by CheckBoxFieldPack.FieldPackName.
                        InsertFieldPack(oFpk, (GetFieldPack(ExtremityButtonPack.FieldPackName) != null) ? 1 : 0);
                    }
                    else if (!value && oFpk != null)
                    {
                        // Removal is by position, not by the found pack's index, so it relies on
                        // the checkbox pack still being right after the extremity pack.
                        RemoveFieldPack((GetFieldPack(ExtremityButtonPack.FieldPackName) != null) ? 1 : 0);
                    }
                    showCheckBox = value;
                    RecalcLayout();
                }
            }
        }

        /// <summary>
        /// Hidden from the designer and from IntelliSense, but still forwarded to the base
        /// property.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override System.Drawing.Image BackgroundImage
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

        /// <summary>
        /// Hidden the same way as BackgroundImage and forwarded to the base property.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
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

        /// <summary>
        /// Only read by OnPaint; changing it does not repaint.
        /// </summary>
        [DefaultValue(false)]
        [Category("Appearance")]
        public bool HighlightPackWhenDroppedDown
        {
            get { return highlightPackWhenDroppedDown; }
            set { highlightPackWhenDroppedDown = value; }
        }

        /// <summary>
        /// Virtual hook that derived editors override; the default returns false.
        /// </summary>
        public virtual bool OnCheckboxChanged(CheckboxField field)
        {
            return false;
        }

        #region - - - - - - - [ Speed-up drawing methods ] - - - - - - -
        /// <summary>
        /// Acts only while the control is visible. The first call sends WM_SETREDRAW with false to
        /// stop redraws, and nested calls only count; reading Handle creates the handle if it does
        /// not exist yet.
        /// </summary>
        public void BeginUpdate()
        {
            if (this.Visible)
            {
                if (this.updateLevel == 0)
                {
                    Win32Calls.SendMessage(this.Handle, Win32Calls.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
                }
                this.updateLevel++;
            }
        }

        /// <summary>
        /// Each call undoes one BeginUpdate; the last one turns redraw back on and invalidates.
        /// Trace: Begin, Begin, End, End sends the off message at the first call and the on message
        /// at the last. Both methods check Visible, so a pair only balances if visibility is the
        /// same at both calls.
        /// </summary>
        public void EndUpdate()
        {
            if (this.Visible)
            {
                if (this.updateLevel > 0)
                {
                    this.updateLevel--;
                    if (this.updateLevel == 0)
                    {
                        Win32Calls.SendMessage(this.Handle, Win32Calls.WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
                        this.Invalidate();
                    }
                }
            }
        }
        #endregion

        #region - - - - - - - [ Manages the fields ] - - - - - - -
        /// <summary>
        /// ArrayList.Insert throws ArgumentOutOfRangeException for an index outside 0..Count.
        /// </summary>
        public void InsertFieldPack(FieldPack fieldPack, int index)
        {
            fieldPackCollection.Insert(index, fieldPack);
            // The Index is set to the insertion position, and the later packs are shifted by one.
            // Unlike AddFieldPack, no change handlers are attached and no layout is run.
            fieldPack.Index = index;
            for (int i = index + 1; i < fieldPackCollection.Count; i++)
            {
                ((FieldPack)fieldPackCollection[i]).Index = i;
            }
            if (fieldPack != null)
            {
                fieldPack.OwnerEditor = this;
            }
        }

        /// <summary>
        /// ArrayList.Add returns the new position, which becomes the pack's Index. When nothing is
        /// selected yet, the first field not marked ReadOnly is selected; the handlers keep the
        /// layout current when the pack's width or null text changes, and the pack is laid out
        /// right away.
        /// </summary>
        public void AddFieldPack(FieldPack fieldPack)
        {
            fieldPack.Index = fieldPackCollection.Add(fieldPack);
            if (fieldPack != null)
            {
                fieldPack.OwnerEditor = this;
            }
            if (this.SelectedField == null)
            {
                foreach (Field field in fieldPack)
                {
                    if (!field.ReadOnly)
                    {
                        this.SelectedField = field;
                        break;
                    }
                }
            }

            // Event Sinking
            fieldPack.FixedWidthChanged += new EventHandler(OnFixedWidthChanged);
            fieldPack.NullStringChanged += new EventHandler(OnNullStringChanged);
            this.RecalcLayout();
        }

        /// <summary>
        /// Layout needs a Graphics to measure text, so one is created and disposed around
        /// RepositionFields; Invalidate then schedules a repaint with the new positions.
        /// </summary>
        public void RecalcLayout()
        {
            Graphics g = this.CreateGraphics();
            try
            {
                this.RepositionFields(g);
            }
            finally
            {
                if(g != null)
                    g.Dispose();
            }

            Invalidate();
        }
        /// <summary>
        /// Keeps the layout current when a pack changes the text it shows for a null value.
        /// </summary>
        private void OnNullStringChanged(object sender, EventArgs e)
        {
            RecalcLayout();
        }

        /// <summary>
        /// Keeps the layout current when a pack switches between fixed and variable width.
        /// </summary>
        private void OnFixedWidthChanged(object sender, EventArgs e)
        {
            this.RecalcLayout();
        }

        /// <summary>
        /// Each pack's handlers are detached and FieldPackRemoving is raised for it, and a
        /// selection inside any pack is cleared before the collection is emptied and the layout
        /// rerun.
        /// </summary>
        public void ClearFieldPacks()
        {
            foreach (FieldPack oFieldPack in fieldPackCollection)
            {
                // Event Unsinking
                oFieldPack.FixedWidthChanged -= new EventHandler(OnFixedWidthChanged);
                oFieldPack.NullStringChanged -= new EventHandler(OnNullStringChanged);

                if (FieldPackRemoving != null)
                {
                    FieldPackRemoving(this, new FieldPackRemovingEventArgs(oFieldPack));
                }

                // Take care of the selection too.
                if (SelectedField != null)
                {
                    if (SelectedField.OwnerFieldPack == oFieldPack)
                    {
                        SelectedField = null;
                    }
                }
            }
            fieldPackCollection.Clear();
            RecalcLayout();
        }

        /// <summary>
        /// The ArrayList indexer throws ArgumentOutOfRangeException for a bad index before anything
        /// is changed.
        /// </summary>
        public void RemoveFieldPack(int index)
        {
            FieldPack oFieldPack = (FieldPack)fieldPackCollection[index];

            // Event Unsinking
            oFieldPack.FixedWidthChanged -= new EventHandler(OnFixedWidthChanged);
            oFieldPack.NullStringChanged -= new EventHandler(OnNullStringChanged);

            if (FieldPackRemoving != null)
            {
                FieldPackRemoving(this, new FieldPackRemovingEventArgs(oFieldPack));
            }

            // Take care of the selection too.
            if (SelectedField != null)
            {
                if (SelectedField.OwnerFieldPack == oFieldPack)
                {
                    SelectedField = null;
                }
            }

            fieldPackCollection.RemoveAt(index);
            // The later packs move down by one.
            for (int i = index; i < fieldPackCollection.Count; i++)
            {
                ((FieldPack)fieldPackCollection[i]).Index = i;
            }
            RecalcLayout();
        }

        /// <summary>
        /// Returns null instead of throwing for an index out of range, which the button setters
        /// rely on when the collection is empty.
        /// </summary>
        public FieldPack GetFieldPack(int index)
        {
            if (index >= 0)
            {
                if (index < fieldPackCollection.Count)
                {
                    return (FieldPack)fieldPackCollection[index];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first pack whose Name equals name using String.Equals (case-sensitive,
        /// ordinal), or null if none matches.
        /// </summary>
        public FieldPack GetFieldPack(string name)
        {
            foreach (FieldPack thePack in fieldPackCollection)
            {
                if (thePack.Name.Equals(name))
                {
                    return thePack;
                }
            }
            return null;
        }

        [Browsable(false)]
        public int Count
        {
            get { return fieldPackCollection.Count; }
        }

        /// <summary>
        /// Order matters: RepositionFields hands each visible pack the space left over by the packs
        /// before it.
        /// </summary>
        ArrayList fieldPackCollection = new ArrayList();
        #endregion

        #region - - - - - - - [ Misc. overrides ] - - - - - - -

        [Browsable(false)]
        public int PreferredHeight
        {
            // Trace: FontHeight 13 with BorderSize.Height 1 gives 13 + 4 + 3 = 20; with
            // BorderStyle.None it is just 13.
            get
            {
                int nHeight = this.FontHeight;
                if (borderStyle != BorderStyle.None)
                {
                    nHeight += SystemInformation.BorderSize.Height*4 +3;
                }
                return nHeight;
            }
        }

        /// <summary>
        /// Used by Windows Forms for a newly created control: 100 pixels wide and PreferredHeight
        /// tall.
        /// </summary>
        protected override Size DefaultSize
        {
            get { return new Size(100, this.PreferredHeight); }
        }

        #region - - - - - - - [ Colors ] - - - - - - -
        /// <summary>
        /// The override exists to declare Window as the designer default, matching the value set in
        /// InitSmartFieldPackEditor.
        /// </summary>
        [DefaultValue(typeof(Color), "Window")]
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
            }
        }

        [DefaultValue(typeof(Color), "ControlText")]
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                base.ForeColor = value;
            }
        }

        /// <summary>
        /// Virtual so derived editors can change it; the read-only color is not applied here.
        /// </summary>
        public virtual Color GetForeColor()
        {
            if (Enabled)
            {
                return base.ForeColor;
            }
            else
            {
                return this.DisabledForeColor;
            }
        }

        /// <summary>
        /// Returns DisabledBackColor while the control is disabled, otherwise the base BackColor.
        /// </summary>
        public virtual Color GetBackColor()
        {
            if (Enabled)
            {
                return base.BackColor;
            }
            else
            {
                return this.DisabledBackColor;
            }
        }

        private Color disabledForeColor = SystemColors.GrayText;

        [DefaultValue(typeof(Color), "GrayText")]
        [Category("Appearance")]
        public Color DisabledForeColor
        {
            get { return disabledForeColor; }
            set
            {
                // Only repaints while disabled, since only then is this color on screen.
                disabledForeColor = value;
                if (!this.Enabled)
                {
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Used by GetBackColor while the editor is disabled.
        /// </summary>
        private Color disabledBackColor = SystemColors.Control;

        [Category("Appearance")]
        [DefaultValue(typeof(Color), "Control")]
        public Color DisabledBackColor
        {
            get { return disabledBackColor; }
            set
            {
                disabledBackColor = value;
                if (!this.Enabled)
                {
                    this.Refresh();
                }
            }
        }

        private Color readonlyForeColor = SystemColors.GrayText;
        [Category("Appearance")]
        [DefaultValue(typeof(Color), "GrayText")]
        public Color ReadonlyForeColor
        {
            get { return readonlyForeColor; }
            set
            {
                // Always repaints, since read-only fields can be shown in any state.
                readonlyForeColor = value;
                this.Refresh();
            }
        }
        #endregion - - - - - - - [ Colors ] - - - - - - -


        /// <summary>
        /// Declared without override, this hides Control.Enabled, so only calls made through a
        /// FieldPackEditor reference run the Refresh below.
        /// </summary>
        [DefaultValue(true)]
        public bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                if (base.Enabled != value)
                {
                    base.Enabled = value;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// The single field that receives key, wheel and character input.
        /// </summary>
        Field selectedField = null;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Field SelectedField
        {
            get { return selectedField; }
            // The old field is deselected before the new one is selected; then the scroll offset
            // is recomputed so the new field is in view, and Refresh paints right away.
            set
            {
                if (selectedField != value)
                {
                    if (selectedField != null)
                    {
                        selectedField.OnDeselect();
                    }
                    selectedField = value;
                    if (selectedField != null)
                    {
                        selectedField.OnSelect();
                    }
                    // Flags the layout for recalculation, so the Refresh below lays out again with
                    // the new offset before drawing.
                    CalculateHorizontalOffset();
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Cached from RightToLeft on every change; only RightToLeft.Yes counts.
        /// </summary>
        private bool isRightToLeft = false;
        [Browsable(false)]
        public bool IsRightToLeft
        {
            get
            {
                return isRightToLeft;
            }
        }

        /// <summary>
        /// The cache is updated before the base raises RightToLeftChanged, so handlers already see
        /// the new value.
        /// </summary>
        protected override void OnRightToLeftChanged(EventArgs e)
        {
            isRightToLeft = (this.RightToLeft == RightToLeft.Yes);
            base.OnRightToLeftChanged(e);
        }
        /// <summary>
        /// Trace with a 100-pixel client width: a rectangle at X 10 and width 20 has Right 30, so
        /// in right-to-left mode it becomes X 70 with the same width.
        /// </summary>
        internal Rectangle GetMirroredRectangle(Rectangle oRect)
        {
            return IsRightToLeft ? new Rectangle(ClientSize.Width - oRect.Right, oRect.Top, oRect.Width, oRect.Height) : oRect;
        }

        /// <summary>
        /// A field rectangle in the client coordinates of the mouse events: mirrored as HitTest
        /// does, and cut to the client area, which leaves the border out.
        /// </summary>
        internal Rectangle RectangleWithoutBorder(Rectangle rect)
        {
            return Rectangle.Intersect(GetMirroredRectangle(rect), ClientRectangle);
        }
        #endregion

        #region - - - - - - - [ DrawStrings ] - - - - - - -
        #region - - - - - - - [ DrawField ] - - - - - - -
        /// <summary>
        /// Trace with client width 200, Offset (3, 0) and no scrolling: the space starts at X 3 and
        /// width 197. A pack shown at 3..50 with separator 2 leaves X 52 and width 148. An anchored
        /// pack that places itself at 180..200 leaves X 52 and width 128, because it did not start
        /// at the left edge of the space.
        /// </summary>
        protected void RepositionFields(Graphics graphics)
        {
            int nLeft = Offset.Width - horizontalOffset;
            Rectangle oNewRect = new Rectangle(nLeft, Offset.Height, ClientSize.Width - nLeft, ClientSize.Height);
            int nSeparatorWidth = Offset.Width;
            foreach (FieldPack oFieldPack in fieldPackCollection)
            {
                if (oFieldPack.Visible)
                {
                    // Toogle between true FieldPack or EmptyFieldPack
                    FieldPack oUsedFieldPack = oFieldPack;
                    // A valued pack whose value is null is laid out through its EmptyFieldPack
                    // instead.
                    if (oFieldPack.IsValued && oFieldPack.IsNull)
                    {
                        oUsedFieldPack = oFieldPack.EmptyFieldPack;
                    }

                    oUsedFieldPack.RepositionFields(graphics, oNewRect);
                    // Only the separator of the last pack laid out is kept, and it sets how far
                    // the next pack starts.
                    nSeparatorWidth = oUsedFieldPack.SeparatorWidth;
                    // A pack with zero width takes no space, so the remaining rectangle is
                    // unchanged.
                    if (oUsedFieldPack.CurrentlyDisplayedAtRect.Width > 0)
                    {
                        if (oNewRect.Left == oUsedFieldPack.CurrentlyDisplayedAtRect.Left)
                        {
                            oNewRect = new Rectangle(oUsedFieldPack.CurrentlyDisplayedAtRect.Right + nSeparatorWidth, 
                                                     oNewRect.Top,
                                                     oNewRect.Right - (oUsedFieldPack.CurrentlyDisplayedAtRect.Right + nSeparatorWidth),
                                                     ClientSize.Height);
                        }
                        else
                        {
                            oNewRect = new Rectangle(oNewRect.Left,
                                                     oNewRect.Top,
                                                     oUsedFieldPack.CurrentlyDisplayedAtRect.Left - oNewRect.Left,
                                                     ClientSize.Height);
                        }
                    }
                }
            }
            // Positions are final here, so the sorted field list is rebuilt from them; clearing
            // the counter tells OnPaint that no extra layout pass is needed.
            RefreshFieldList();
            recalculateHandlerCount = 0;
        }

        /// <summary>
        /// The same space-splitting walk as RepositionFields is repeated, with Y forced to 0, to
        /// paint each visible pack clipped to its share. A layout pass runs first when something
        /// marked it stale.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (recalculateHandlerCount != 0)
            {
                this.RepositionFields(e.Graphics);
            }

            using (Brush bkg = new SolidBrush(drawManager.GetEditorBackColor()))
            {
                e.Graphics.FillRectangle(bkg, this.ClientRectangle);
            }

            int nLeft = Offset.Width - horizontalOffset;
            Rectangle oNewRect = new Rectangle(nLeft, Offset.Height, ClientSize.Width - nLeft, ClientSize.Height);
            int nSeparatorWidth = Offset.Width;
            foreach (FieldPack oFieldPack in fieldPackCollection)
            {
                if (oFieldPack.Visible)
                {
                    FieldPack oUsedFieldPack = oFieldPack;
                    if (oFieldPack.IsValued && oFieldPack.IsNull)
                    {
                        oUsedFieldPack = oFieldPack.EmptyFieldPack;
                    }


                    // The clip rectangle starts at the top of the client area and is widened to
                    // the left by the previous pack's separator, so the gap before this pack is
                    // painted with it.
                    Rectangle oModifiedRectangle = oNewRect;
                    oModifiedRectangle.Y = 0;

                    oModifiedRectangle.X -= nSeparatorWidth;
                    oModifiedRectangle.Width += nSeparatorWidth;

                    // Clipping uses the mirrored rectangle so it matches where the pack is drawn
                    // in right-to-left mode.
                    Win32Calls.SetClippingRect(e.Graphics, GetMirroredRectangle(oModifiedRectangle));
                    if (oUsedFieldPack.CurrentlyDisplayedAtRect.Width > 0)
                    {
                        // A disabled editor and anchored packs get no separator strips, only the
                        // background fill above.
                        if (Enabled && !oUsedFieldPack.Anchored)
                        {
                            Color oBackColor = (oUsedFieldPack.InEditionWithDropDown && HighlightPackWhenDroppedDown) ? SystemColors.Highlight : oUsedFieldPack.BackColor;
                            using (Brush r = new SolidBrush(oBackColor))
                            {
                                Rectangle oBackRect;
                                // The first pack at the left margin fills the whole margin,
                                // 0..Offset.Width, with its color.
                                if (oUsedFieldPack.CurrentlyDisplayedAtRect.Left == this.Offset.Width)
                                {
                                    oBackRect = new Rectangle(0, 0, this.Offset.Width, this.ClientSize.Height);
                                }
                                else
                                {
                                    // Trace: a separator of 3 gives 3 / 2 = 1, raised to 2 because
                                    // it is odd, so the strip starts 2 pixels left of the pack and
                                    // is 3 wide.
                                    int Adjust = nSeparatorWidth/2;
                                    if (nSeparatorWidth%2 == 1)
                                    {
                                        Adjust++;
                                    }
                                    oBackRect = new Rectangle(oUsedFieldPack.CurrentlyDisplayedAtRect.Left - Adjust, 0, nSeparatorWidth, this.ClientSize.Height);
                                }
                                e.Graphics.FillRectangle(r, GetMirroredRectangle(oBackRect));
                            }
                            using (Brush r = new SolidBrush(oBackColor))
                            {
                                // After the pack, half its own separator width is filled; the next
                                // pack fills the rest with its left strip.
                                Rectangle oBackRect = new Rectangle(oUsedFieldPack.CurrentlyDisplayedAtRect.Right, 0, oUsedFieldPack.SeparatorWidth/2, this.ClientSize.Height);
                                e.Graphics.FillRectangle(r, GetMirroredRectangle(oBackRect));
                            }
                        }
                        oUsedFieldPack.Draw(e.Graphics);
                        nSeparatorWidth = oUsedFieldPack.SeparatorWidth;
                    }
                    // The clip is reset before the next pack sets its own.
                    Win32Calls.ResetClippingRect(e.Graphics);
                    if (oUsedFieldPack.CurrentlyDisplayedAtRect.Width > 0)
                    {
                        if (oNewRect.Left == oUsedFieldPack.CurrentlyDisplayedAtRect.Left)
                        {
                            oNewRect = new Rectangle(oUsedFieldPack.CurrentlyDisplayedAtRect.Right + nSeparatorWidth, 
                                                     0,
                                                     oNewRect.Right - (oUsedFieldPack.CurrentlyDisplayedAtRect.Right + nSeparatorWidth),
                                                     ClientSize.Height);
                        }
                        else
                        {
                            oNewRect = new Rectangle(oNewRect.Left,
                                                     0,
                                                     oUsedFieldPack.CurrentlyDisplayedAtRect.Left - oNewRect.Left,
                                                     ClientSize.Height);
                        }
                    }
                }
            }
            // Rebuilt after drawing as well, so fieldList matches the positions the packs used for
            // this paint.
            RefreshFieldList();
            base.OnPaint(e);
        }
        #endregion
        #region - - - - - - - [ Draw some buttons ] - - - - - - -
        /// <summary>
        /// Each of these virtual drawing methods forwards to the draw manager, so a derived editor
        /// can override one kind of button without replacing the whole manager.
        /// </summary>
        virtual public void DrawCheckBox(CheckboxField field, Graphics graphics, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, bool selected)
        {
            drawManager.DrawCheckbox(graphics, buttonRect, drawPressed, drawHoverEffect, selected, field.Checked);
        }

        /// <summary>
        /// Forwards both the pushed and the hovered part so the manager can draw each half of the
        /// up-down button in its own state.
        /// </summary>
        virtual public void DrawUpDownButton(Graphics graphics, Rectangle buttonRect, UpDownButtonField.ButtonID pushedButton, UpDownButtonField.ButtonID overButton, bool enabled, bool clickable)
        {
            drawManager.DrawUpDownButton(graphics, buttonRect, pushedButton, overButton, enabled, clickable);
        }

        /// <summary>
        /// Forwards the pressed, hover, enabled and clickable states unchanged to the draw manager.
        /// </summary>
        virtual public void DrawButton(Graphics graphics, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, bool enabled, bool clickable)
        {
            drawManager.DrawButton(graphics, buttonRect, drawPressed, drawHoverEffect, enabled, clickable);
        }

        /// <summary>
        /// Same state flags as DrawButton, for the dropdown arrow button.
        /// </summary>
        virtual public void DrawDropDownButton(Graphics graphics, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, bool enabled, bool clickable)
        {
            drawManager.DrawDropDownButton(graphics, buttonRect, drawPressed, drawHoverEffect, enabled, clickable);
        }

        #endregion
        #endregion
        #region - - - - - - - [ Events handling ] - - - - - - -
        /// <summary>
        /// The layout is redone before the base raises Resize, so handlers already see the new
        /// positions.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            this.RecalcLayout();
            base.OnResize(e);
        }

        /// <summary>
        /// In text box mode focus is passed to the text box. Otherwise the keyboard state tells how
        /// focus arrived: GetKeyState is negative while a key is held, so Shift+Tab selects the
        /// last editable field and Tab the first, while a mouse or code focus keeps the current
        /// selection.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {

            if (ShowTextBox)
            {
                TextBox.Focus();
            }
            else
            {
                if (Win32Calls.GetKeyState((int)Keys.Tab) < 0)
                {
                    if (Win32Calls.GetKeyState((int)Keys.ShiftKey) < 0)
                    {
                        SelectLastEditableField();
                    }
                    else
                    {
                        SelectFirstEditableField();
                    }
                }
                // The frame is redrawn as well, so the draw manager can paint the border for the
                // focused state.
                Win32Calls.RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, 0x0501); // RDW_INVALIDATE | RDW_UPDATENOW | RDW_FRAME
            }
            base.OnGotFocus(e);
        }

        /// <summary>
        /// The base runs first so FontHeight and measurements already use the new font when the
        /// layout is redone.
        /// </summary>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            this.RecalcLayout();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Repaints the frame so the border loses its focused look.
            Win32Calls.RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, 0x0501); // RDW_INVALIDATE | RDW_UPDATENOW | RDW_FRAME
        }

        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            // Each pack gets the CancelEventArgs before the base raises Validating, so a pack can
            // cancel it first.
            foreach (FieldPack oFieldPack in this.FieldPackCollection)
            {
                oFieldPack.PropagateValidating(e);
            }
            base.OnValidating(e);
        }

        /// <summary>
        /// Virtual so derived editors can react before or instead of the public event.
        /// </summary>
        protected virtual void OnDropDown(DropDownEventArgs eventargs)
        {
            if (DropDown != null)
            {
                DropDown(this, eventargs);
            }
        }

        /// <summary>
        /// Mirrors OnDropDown for the CloseUp event.
        /// </summary>
        protected virtual void OnCloseUp(DropDownEventArgs eventargs)
        {
            if (CloseUp != null)
            {
                CloseUp(this, eventargs);
            }
        }

        /// <summary>
        /// Raises FieldAdded only when it has subscribers.
        /// </summary>
        protected internal virtual void OnFieldAdded(FieldAddedEventArgs e)
        {
            if (FieldAdded != null)
            {
                FieldAdded(this, e);
            }
        }
        #endregion
        #region - - - - - - - [ Fields Navigation ] - - - - - - -
        /// <summary>
        /// Every field of every pack, hidden packs included, with null packs represented by their
        /// EmptyFieldPack fields; sorted by position and rebuilt by RefreshFieldList.
        /// </summary>
        ArrayList fieldList = new ArrayList();
        /// <summary>
        /// The client area minus the part covered by anchored packs; CalculateHorizontalOffset
        /// keeps the selected field inside it.
        /// </summary>
        Rectangle editorBackRect = Rectangle.Empty;
        /// <summary>
        /// The characters typed so far for incremental matching in enumerated fields.
        /// </summary>
        string currentTraitString = "";
        /// <summary>
        /// The field under the mouse, updated on every move and cleared when the mouse leaves.
        /// </summary>
        Field lastMouseMoveField = null;
        /// <summary>
        /// The field that got the last mouse down; it receives the matching mouse up even if the
        /// pointer has moved.
        /// </summary>
        Field lastMouseDownField = null;
        /// <summary>
        /// How many pixels the packs are shifted left so the selected field stays visible;
        /// CalculateHorizontalOffset never leaves it negative.
        /// </summary>
        int horizontalOffset = 0;
        /// <summary>
        /// Nonzero means the next OnPaint must lay out again before drawing; it starts at 1 so the
        /// first paint lays out.
        /// </summary>
        int recalculateHandlerCount = 1;

        /// <summary>
        /// Trace: with a client rectangle 0..200, an anchored field starting at 170 shrinks
        /// editorBackRect to width 170; a later one at 185 changes nothing because 185 is not left
        /// of 170.
        /// </summary>
        internal void RefreshFieldList()
        {
            fieldList.Clear();
            editorBackRect = ClientRectangle;
            foreach (FieldPack oFieldPack in fieldPackCollection)
            {
                FieldPack oUsedFieldPack = oFieldPack;
                if (oFieldPack.IsValued)
                {
                    if (oFieldPack.IsNull)
                    {
                        oUsedFieldPack = oFieldPack.EmptyFieldPack;
                    }
                }

                foreach (Field oField in oUsedFieldPack)
                {
                    fieldList.Add(oField);
                    if (oField.OwnerFieldPack.Anchored)
                    {
                        // A right part of a field is hidden
                        if (oField.CurrentlyDisplayedAtRect.Left < editorBackRect.Right)
                        {
                            editorBackRect.Width = oField.CurrentlyDisplayedAtRect.Left - editorBackRect.Left;
                        }
                    }
                }
            }
            // Sorted with unanchored fields first and each group by position, so navigation moves
            // over the main fields before the anchored ones.
            fieldList.Sort(new FieldSortComparer());
        }

        /// <summary>
        /// Returns the neighbor in sorted order whether it can be edited or not; with rotate, the
        /// first field wraps to the last when there are at least two fields. A field not in the
        /// list gives null.
        /// </summary>
        public Field GetFieldAtLeft(Field startField, bool rotate)
        {
            int i = 0;
            while (i < fieldList.Count)
            {
                if (startField == fieldList[i])
                {
                    if (i > 0)
                    {
                        return (Field)fieldList[i - 1];
                    }
                    else
                    {
                        if (rotate)
                        {
                            if (fieldList.Count > 1)
                            {
                                return (Field)fieldList[fieldList.Count - 1];
                            }
                        }
                    }
                }
                i++;
            }
            return null;
        }
        /// <summary>
        /// Mirror of GetFieldAtLeft: the last field wraps to the first when rotate is set and the
        /// list has more than one field.
        /// </summary>
        public Field GetFieldAtRight(Field startField, bool rotate)
        {
            for (int i = 0; i < fieldList.Count; i++)
            {
                if (startField == fieldList[i])
                {
                    if (i < fieldList.Count - 1)
                    {
                        return (Field)fieldList[i + 1];
                    }
                    else
                    {
                        if (rotate)
                        {
                            if (fieldList.Count > 1)
                            {
                                return (Field)fieldList[0];
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Overload that does not require the owning pack to be tabable.
        /// </summary>
        protected Field GetEditableFieldAtLeft(Field startField, bool rotate)
        {
            return GetEditableFieldAtLeft(startField, rotate, false);
        }
        /// <summary>
        /// Walks left from startField, skipping fields that are not Selectable or whose pack is
        /// disabled, and, when tabable is set, fields whose pack is not Tabable. Trace with [A, B,
        /// C] starting at A with rotate: it checks C, then B, then A, and returns A if A qualifies,
        /// otherwise null. Without rotate the walk ends at index 0.
        /// </summary>
        protected Field GetEditableFieldAtLeft(Field startField, bool rotate, bool tabable)
        {
            int i = 0;
            while (i < fieldList.Count)
            {
                if (startField == fieldList[i])
                {
                    if (i == 0 && rotate)
                    {
                        i = fieldList.Count;
                    }

                    while (i > 0)
                    {
                        i--;
                        Field oField = (Field)fieldList[i];
                        if (oField.Selectable && oField.OwnerFieldPack.Enabled)
                        {
                            if (oField.OwnerFieldPack.Tabable || !tabable)
                            {
                                return oField;
                            }
                        }
                        if (oField == startField)
                        {
                            return null;
                        }
                        else
                        {
                            if (i == 0)
                            {
                                if (rotate)
                                {
                                    i = fieldList.Count;
                                }
                            }
                        }
                    }
                    return null;
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Overload that does not require the owning pack to be tabable.
        /// </summary>
        protected Field GetEditableFieldAtRight(Field startField, bool rotate)
        {
            return GetEditableFieldAtRight(startField, rotate, false);
        }
        /// <summary>
        /// Mirror of the left walk: with rotate the index wraps to -1 so the next step checks index
        /// 0, and a full circle back to startField returns null unless startField qualifies.
        /// </summary>
        protected Field GetEditableFieldAtRight(Field startField, bool rotate, bool tabable)
        {
            int i = 0;
            while (i < fieldList.Count)
            {
                if (startField == fieldList[i])
                {
                    if (i == fieldList.Count-1 && rotate)
                    {
                        i = -1;
                    }

                    while (i < fieldList.Count-1)
                    {
                        i++;
                        Field oField = (Field)fieldList[i];
                        if (oField.Selectable && oField.OwnerFieldPack.Enabled)
                        {
                            if (oField.OwnerFieldPack.Tabable || !tabable)
                            {
                                return oField;
                            }
                        }
                        if (oField == startField)
                        {
                            return null;
                        }
                        else
                        {
                            if (i == fieldList.Count-1)
                            {
                                if (rotate)
                                {
                                    i = -1;
                                }
                            }
                        }
                    }
                    return null;
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Starts from the last field and moves right with wrapping, so index 0 is checked first.
        /// Trace with [A static, B, C]: starting at C wraps to A, which is skipped, and B is
        /// returned. If nothing qualifies the selection is left as it is; an empty list clears it.
        /// </summary>
        public void SelectFirstEditableField()
        {
            if (fieldList.Count > 0)
            {
                Field oField = GetEditableFieldAtRight((Field)fieldList[fieldList.Count - 1], true, true);
                if (oField != null)
                {
                    SelectedField = oField;
                }
            }
            else
            {
                SelectedField = null;
            }
        }

        /// <summary>
        /// Mirror: starts from the first field and moves left with wrapping, so the last field is
        /// checked first.
        /// </summary>
        public void SelectLastEditableField()
        {
            if (fieldList.Count > 0)
            {
                Field oField = GetEditableFieldAtLeft((Field)fieldList[0], true, true);
                if (oField != null)
                {
                    SelectedField = oField;
                }
            }
            else
            {
                SelectedField = null;
            }
        }
        /// <summary>
        /// Uses the hovered field and hit-tests only when no mouse move has set it. Any edit in
        /// progress is ended and the layout flagged, then the press goes to the field under the
        /// mouse. Unless that field is actionable, the selection moves to the clicked field or the
        /// nearest selectable one. Focus is taken last.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (lastMouseMoveField == null)
            {
                lastMouseMoveField = HitTest(new Point(e.X, e.Y));
            }

            if (SelectedField != null)
            {
                if (SelectedField.EditionInProgress)
                {
                    recalculateHandlerCount = 1;
                    SelectedField.EditionInProgress = false;
                }
            }

            if (lastMouseMoveField != null)
            {
                lastMouseDownField = lastMouseMoveField;
                lastMouseDownField.OnMouseDown(e);
            }

            // When no field was pressed or the pressed field is not actionable, the click is
            // treated as a selection.
            if (lastMouseDownField == null || !lastMouseDownField.Actionable)
            {
                Field oField = lastMouseMoveField;

                if (oField == null)
                {
                    // When the click hit no field, the list is scanned from the right for the last
                    // field starting left of the click. Trace with lefts 3, 40 and 80 and a click
                    // at X 60: 80 is skipped and 40 is taken. If no field qualifies, the loop ends
                    // on index 0.
                    for (int i = fieldList.Count - 1; i >= 0; i--)
                    {
                        oField = (Field)fieldList[i];
                        if (e.X > oField.CurrentlyDisplayedAtRect.Left)
                        {
                            break;
                        }
                    }
                }

                if (oField != null)
                {
                    // A field that cannot be selected gives way to the nearest editable field on
                    // its left, or else on its right, without wrapping.
                    if (!oField.Selectable)
                    {
                        Field oTmpField = oField;
                        oField = GetEditableFieldAtLeft(oTmpField, false);
                        if (oField == null)
                        {
                            oField = GetEditableFieldAtRight(oTmpField, false);
                        }
                    }
                }
                if (oField != null)
                {
                    if (oField.Selectable)
                    {
                        if (oField.OwnerFieldPack.Enabled)
                        {
                            SelectedField = oField;
                        }
                    }
                }
            }
            // Focus is taken after the selection is set; OnGotFocus then sees no Tab key and keeps
            // the selection.
            if (!this.Focused)
            {
                this.Focus();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The release goes to the field that got the press, wherever the pointer now is, and
            // the press tracking is then cleared.
            if (lastMouseDownField != null)
            {
                lastMouseDownField.OnMouseUp(e);
                lastMouseDownField = null;
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// The move is sent to the field under the pointer first; then, if the hovered field
        /// changed, the old one gets MouseLeave before the new one gets MouseEnter.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Field oLastMouseMoveField = lastMouseMoveField;

            lastMouseMoveField = HitTest(new Point(e.X, e.Y));
            if (lastMouseMoveField != null)
            {
                lastMouseMoveField.OnMouseMove(e);
            }

            if (lastMouseMoveField != oLastMouseMoveField)
            {
                if (oLastMouseMoveField != null)
                {
                    oLastMouseMoveField.OnMouseLeave(EventArgs.Empty);
                }
                if (lastMouseMoveField != null)
                {
                    lastMouseMoveField.OnMouseEnter(EventArgs.Empty);
                }
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Clears the hover field so the next mouse down hit-tests again.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (lastMouseMoveField != null)
            {
                lastMouseMoveField.OnMouseLeave(EventArgs.Empty);
                lastMouseMoveField = null;
            }
            base.OnMouseLeave(e);
        }

        // This makes the editor work with the arrows, tab and shift-tab keys.
        protected override bool IsInputChar(char charCode)
        {
            // Every character is treated as input, so all typing reaches OnKeyPress.
            return true;
        }
        /// <summary>
        /// Exact key matches only: the arrows and the numeric keypad plus and minus reach OnKeyDown
        /// instead of moving focus, while combinations with modifiers fall through to the base
        /// check.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Down || keyData == Keys.Subtract)
            {
                return true;
            }
            if (keyData == Keys.Up || keyData == Keys.Add)
            {
                return true;
            }
            if (keyData == Keys.Right)
            {
                return true;
            }
            if (keyData == Keys.Left)
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// The fields to the right of the selection are searched first for an enabled dropdown
        /// button, which receives F4 unless it is already open. Breaking out leaves oField
        /// non-null, which skips the second step. A disabled button is passed over.
        /// </summary>
        public virtual void DoDropDown()
        {
            // 1st: Search if a dropdown button is avaiable
            Field oField = SelectedField;
            while (oField != null)
            {
                oField = GetFieldAtRight(oField, false);
                if (oField is DropDownButtonField)
                {
                    if (oField.OwnerFieldPack.Enabled)
                    {
                        DropDownButtonField oDropDownButton = oField as DropDownButtonField;
                        if (oDropDownButton.IsDroppedDown())
                        {
                            break;
                        }
                        oDropDownButton.OnKeyDown(new KeyEventArgs(Keys.F4));
                        break;
                    }
                }
            }

            // 2nd: Search if an extremity button is avaiable and has dropdown
            if (oField == null)
            {
                FieldPack oFieldPack = GetFieldPack(ExtremityButtonPack.FieldPackName);
                if (oFieldPack != null)
                {
                    if (oFieldPack.Enabled)
                    {
                        DropDownButtonField oDropDownButton = oFieldPack.GetField(DropDownButtonField.FieldName) as DropDownButtonField;
                        if (oDropDownButton != null)
                        {
                            if (!oDropDownButton.IsDroppedDown())
                            {
                                oDropDownButton.OnKeyDown(new KeyEventArgs(Keys.F4));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the dropdown button in the extremity pack is looked at, and it is closed only if it
        /// is open.
        /// </summary>
        public virtual void CloseDropDown(bool validateValue)
        {
            FieldPack oFieldPack = GetFieldPack(ExtremityButtonPack.FieldPackName);
            if (oFieldPack != null)
            {
                DropDownButtonField oDropDownButton = (DropDownButtonField)oFieldPack.GetField(DropDownButtonField.FieldName);
                if (oDropDownButton != null)
                {
                    if (oDropDownButton.IsDroppedDown())
                    {
                        oDropDownButton.CloseDropDown(validateValue);
                    }
                }
            }
        }

        /// <summary>
        /// F4 or Alt+Down opens the dropdown. Delete and Backspace set the selected pack's Value to
        /// null when the pack accepts that key. Left and Right move the selection with wrapping.
        /// Any other key goes to the selected pack only when it is enabled, valued and not null.
        /// The base KeyDown event is raised last in every case.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.F4 || (e.KeyCode == Keys.Down && e.Modifiers == Keys.Alt))
            {
                DoDropDown();
            }
            else if (e.KeyCode == Keys.Delete)
            {
                if (this.SelectedField != null)
                {
                    if (this.SelectedField.OwnerFieldPack.AcceptsDeleteKey)
                    {
                        this.SelectedField.OwnerFieldPack.Value = null;
                    }
                }
            }
            else if (e.KeyCode == Keys.Back)
            {
                if (this.SelectedField != null)
                {
                    if (this.SelectedField.OwnerFieldPack.AcceptsBackSpaceKey)
                    {
                        this.SelectedField.OwnerFieldPack.Value = null;
                    }
                }
            }
            else if (SelectedField != null)
            {
                FieldPack oFieldPack = SelectedField.OwnerFieldPack;
                Keys Key = e.KeyCode;
                // The arrows are swapped only when both the pack's culture and the control are
                // right-to-left.
                if (oFieldPack.CultureInfo.TextInfo.IsRightToLeft)
                {
                    if (this.IsRightToLeft)
                    {
                        if (Key == Keys.Right)
                        {
                            Key = Keys.Left;
                        }
                        else if (Key == Keys.Left)
                        {
                            Key = Keys.Right;
                        }
                    }
                }

                if (Key == Keys.Right)
                {
                    SelectedField = GetEditableFieldAtRight(SelectedField, true);
                }
                else if (Key == Keys.Left)
                {
                    SelectedField = GetEditableFieldAtLeft(SelectedField, true);
                }
                else if (oFieldPack.Enabled)
                {
                    if (oFieldPack.IsValued && !oFieldPack.IsNull)
                    {
                        SelectedField.OwnerFieldPack.OnKeyDown(e);

                        // Home and End are given to the pack first; with JumpToNextFieldOnEdition
                        // set, the selection then moves on.
                        if (e.KeyData == Keys.Home || e.KeyData == Keys.End)
                        {
                            if (this.JumpToNextFieldOnEdition)
                            {
                                SelectedField = GetEditableFieldAtRight(SelectedField, true);
                            }
                        }
                    }
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// The wheel goes to the selected pack only under the same conditions as ordinary keys:
        /// enabled, valued and not null.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (SelectedField != null)
            {
                FieldPack oFieldPack = SelectedField.OwnerFieldPack;
                if (oFieldPack.Enabled)
                {
                    if (oFieldPack.IsValued && !oFieldPack.IsNull)
                    {
                        oFieldPack.OnMouseWheel(e);
                    }
                }
            }
            base.OnMouseWheel(e);
        }


        /// <summary>
        /// Case-insensitive prefix match that returns the first value starting with editorText;
        /// bComplete stays true only when exactly one value matches. Trace with {"Jan", "Jun",
        /// "Jul"}: "j" gives "Jan" with bComplete false, and "ja" gives "Jan" with bComplete true.
        /// No match returns an empty string with bComplete true. ToLower uses the current culture.
        /// </summary>
        string TraitIncrementals(string[] values, string editorText, out bool bComplete)
        {
            string sResult = "";
            bComplete = true;
            foreach (string sOne in values)
            {
                if (editorText.Length <= sOne.Length)
                {
                    if (sOne.ToLower().StartsWith(editorText.ToLower()))
                    {
                        if (sResult.Length == 0)
                        {
                            sResult = sOne;
                        }
                        else
                        {
                            bComplete = false;
                        }
                    }
                }
            }
            return sResult;
        }

        /// <summary>
        /// Typing into a null pack shown through its EmptyFieldPack first restores the real pack's
        /// PreviousValue and selects its first typeable field that accepts the character, so the
        /// rest of this method applies the key to that field.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (SelectedField != null)
            {
                FieldPack oFieldPack = SelectedField.OwnerFieldPack;
                if (oFieldPack.Enabled)
                {
                    if (oFieldPack is EmptyFieldPack)
                    {
                        FieldPack oRealPack = (oFieldPack as EmptyFieldPack).ParentFieldPack;
                        foreach (Field oField in oRealPack)
                        {
                            if (oField.Typeable)
                            {
                                if (oField.IsValidChar(e.KeyChar))
                                {
                                    oRealPack.Value = oRealPack.PreviousValue;
                                    SelectedField = oField;
                                    break;
                                }
                            }
                        }
                    }

                    // Only a successful enumerated match clears this flag; every other path,
                    // including a handled valid character, goes on to the separator check at the
                    // end.
                    bool bRedrawNotNeeded = true;
                    if (!SelectedField.ReadOnly)
                    {
                        if (SelectedField.IsValidChar(e.KeyChar))
                        {
                            bool bResult;
                            SelectedField.OnKeyPress(e, out bResult);

                            // A pack without fixed width can change size with each character, so
                            // the next paint lays out again.
                            if (!SelectedField.OwnerFieldPack.FixedWidth)
                            {
                                this.recalculateHandlerCount = 1;
                            }
                            // bResult true means the field reports it is complete after this
                            // character.
                            if (bResult)
                            {
                                if (JumpToNextFieldOnEdition)
                                {
                                    SelectedField = GetEditableFieldAtRight(SelectedField, true);
                                }
                            }
                            this.Refresh();
                        }
                        else if (e.KeyChar == ' ')
                        {
                            SelectedField = GetEditableFieldAtRight(SelectedField, true);
                            e.Handled = true;
                        }
                        else if (SelectedField is IEnumeratedField)
                        {
                            string[] oStringValues = ((IEnumeratedField)SelectedField).GetValues();
                            // Trace with {"Mon", "Tue", "Wed"}: typing "t" then "w" gives "tw",
                            // which matches nothing, so matching restarts from "w" alone and picks
                            // "Wed".
                            currentTraitString += new string(e.KeyChar, 1);
                            bool bComplete;
                            string oGuessedString = TraitIncrementals(oStringValues, currentTraitString, out bComplete);
                            if (oGuessedString.Length == 0)
                            {
                                currentTraitString = new string(e.KeyChar, 1);
                                oGuessedString = TraitIncrementals(oStringValues, currentTraitString, out bComplete);
                            }
                            if (oGuessedString.Length > 0)
                            {
                                bRedrawNotNeeded = false;
                                ((IEnumeratedField)SelectedField).SetEnumeratedValue(oGuessedString);
                                if (bComplete)
                                {
                                    if (JumpToNextFieldOnEdition)
                                    {
                                        SelectedField = GetEditableFieldAtRight(SelectedField, true);
                                    }
                                }
                            }
                        }
                        if (bRedrawNotNeeded)
                        {
                            // Typing the character of the following separator jumps to the next editable field
                            Field oNextField = GetFieldAtRight(SelectedField, false);
                            // When the next field is static text, typing the first non-space
                            // character of that text moves to the next editable field. For
                            // example, typing "/" in a field followed by a static "/" moves to the
                            // field after it.
                            if (oNextField is StaticField)
                            {
                                string sFirstTokenTrimmed = oNextField.Text.Trim();
                                if (sFirstTokenTrimmed.Length > 0)
                                {
                                    if (e.KeyChar == sFirstTokenTrimmed[0])
                                    {
                                        oNextField = GetEditableFieldAtRight(SelectedField, true);
                                        if (oNextField != null)
                                        {
                                            SelectedField = oNextField;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            base.OnKeyPress(e);
        }

        /// <summary>
        /// Tab is handled here only when a navigation mode is set. In EachField mode the selection
        /// moves without wrapping, so Tab on the last field falls through to the base and focus
        /// leaves the control. With no field selected, GetEditableField* returns null and the base
        /// handles the key too.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            Keys oKey = keyData & Keys.KeyCode;
            if (TabKeyNavigationMode != TabKeyNavigationModes.None)
            {
                if (oKey == Keys.Tab)
                {
                    // Shift clear means moving forward.
                    bool bGoingRight = (keyData & Keys.Shift) == 0;
                    if (TabKeyNavigationMode == TabKeyNavigationModes.EachField)
                    {
                        if (bGoingRight)
                        {
                            Field oField = GetEditableFieldAtRight(SelectedField, false);
                            if (oField != null)
                            {
                                SelectedField = oField;
                                return true;
                            }
                        }
                        else
                        {
                            Field oField = GetEditableFieldAtLeft(SelectedField, false);
                            if (oField != null)
                            {
                                SelectedField = oField;
                                return true;
                            }
                        }
                    }
                    else if (SelectedField != null)
                    {
                        // With no field selected, the default Tab handling applies, as in
                        // EachField mode.
                        FieldPack oOriginalPack = SelectedField.OwnerFieldPack;
                        Field oOriginalField = SelectedField;
                        Field oField = oOriginalField;
                        if (bGoingRight)
                        {
                            // Steps field by field until a field in another pack that is not
                            // ReadOnly and whose pack is Tabable is found. The walk does not wrap,
                            // so it ends with null at either end of the list and the base handles
                            // the key.
                            while ((oField = GetEditableFieldAtRight(oField, false)) != oOriginalField && oField != null)
                            {
                                if (oField != oOriginalField && (oField.OwnerFieldPack != oOriginalPack) && !oField.ReadOnly && oField.OwnerFieldPack.Tabable)
                                {
                                    SelectedField = oField;
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            while ((oField = GetEditableFieldAtLeft(oField, false)) != oOriginalField && oField != null)
                            {
                                if (oField != oOriginalField && (oField.OwnerFieldPack != oOriginalPack) && !oField.ReadOnly && oField.OwnerFieldPack.Tabable)
                                {
                                    SelectedField = oField;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return base.ProcessDialogKey(keyData);
        }
        #endregion
        #region - - - - - - - [ Management of position ] - - - - - - -
        /// <summary>
        /// The editorBackRect computed by RefreshFieldList: the client area left over after
        /// anchored packs.
        /// </summary>
        protected Rectangle ActualTextboxRectangle
        {
            get { return editorBackRect; }
        }
        /// <summary>
        /// Trace with a visible right edge of 150, Margin.Right 3, Offset.Width 3 and the selected
        /// field at 140..170: the reduction is 150 - 170 - 3 = -23, so the offset grows by 23 and
        /// the field's left would move to 117, still past the margin. A field at -10 instead lowers
        /// the offset by 13. It uses positions from the last layout and flags a new layout.
        /// </summary>
        public void CalculateHorizontalOffset()
        {
            int i = 0;
            while (i < fieldList.Count)
            {
                Field oField = (Field)fieldList[i];
                if (oField == SelectedField)
                {
                    Rectangle r = oField.CurrentlyDisplayedAtRect;
                    if (r.Right > this.ActualTextboxRectangle.Right)
                    {
                        int nReductionInPxls = this.ActualTextboxRectangle.Right - r.Right - this.Margin.Right;
                        horizontalOffset -= nReductionInPxls;
                        if (r.Left + nReductionInPxls < this.Offset.Width)
                        {
                            horizontalOffset += r.Left + nReductionInPxls - this.Offset.Width;
                        }
                    }
                    else if (r.Left < this.Offset.Width)
                    {
                        horizontalOffset += r.Left - this.Offset.Width;
                    }
                    // Never negative, so the first pack never starts to the right of the margin.
                    if (horizontalOffset < 0)
                    {
                        horizontalOffset = 0;
                    }
                    break;
                }
                i++;
            }
            this.recalculateHandlerCount = 1;
        }
        /// <summary>
        /// Searched from the end of the sorted list, so anchored fields win where rectangles
        /// overlap; the mirrored rectangles match the drawn positions in right-to-left mode.
        /// </summary>
        public Field HitTest(Point pt)
        {
            for (int i = fieldList.Count - 1; i >= 0; i--)
            {
                Field oField = (Field)fieldList[i];
                if (GetMirroredRectangle(oField.CurrentlyDisplayedAtRect).Contains(pt))
                {
                    return oField;
                }
            }
            return null;
        }
        /// <summary>
        /// Used when a pack's fields are going away, so the selection does not keep pointing at one
        /// of them.
        /// </summary>
        internal void ClearSelectionForPack(FieldPack fieldPack)
        {
            if (SelectedField != null)
            {
                if (fieldPack == SelectedField.OwnerFieldPack)
                {
                    SelectedField = null;
                }
            }
        }
        #endregion - - - - - - - [ Management of position ] - - - - - - -

        /// <summary>
        /// WM_NCPAINT: the frame is painted by the draw manager inside a ring clip, and default
        /// painting is skipped when it reports success. WM_NCCALCSIZE: the manager sets the client
        /// rectangle. All other messages go straight to the base.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == Win32Calls.WM_NCPAINT)
            {
                Rectangle r = this.Bounds;
                if (r.Size == this.ClientSize)
                {
                    // Cliente area is the same as control area, no need to paint non-client area 
                    return;
                }

                IntPtr hDC;
                // A wParam of 1 asks for the whole frame; any other value is an update region that
                // GetDCEx intersects with the window DC.
                if (m.WParam == (IntPtr)1)
                {
                    hDC = Win32Calls.GetWindowDC(m.HWnd);
                }
                else
                {
                    hDC = Win32Calls.GetDCEx(m.HWnd, m.WParam, Win32Calls.DeviceContextValues.Window | Win32Calls.DeviceContextValues.IntersectRgn);
                }
                Graphics g = Graphics.FromHdc(hDC);

                // Windows Position, and determine the thickness of the non-client area.

                Win32Calls.RECT rW32 = new Win32Calls.RECT();
                Win32Calls.GetWindowRect(m.HWnd, ref rW32);

                // The window rectangle is turned into one starting at 0,0, in the window DC's
                // coordinates.
                Rectangle rectWin = new Rectangle(0, 0, rW32.Right - rW32.Left, rW32.Bottom - rW32.Top);
                Rectangle rectExclude = rectWin;

                g.SetClip(rectExclude);

                // Half the width difference is used as the inset on all four sides. Trace: a
                // window 104 wide around a 100-pixel client area gives an inset of 2, so only a
                // 2-pixel ring is left paintable.
                int nTopAdjust = (rectWin.Width - ClientRectangle.Width) / 2;
                rectExclude.Inflate(-nTopAdjust, -nTopAdjust);
                g.SetClip(rectExclude, CombineMode.Exclude);

                bool drawn = drawManager.DrawNonClientArea(this, g, rectWin);

                g.ResetClip();

                // The Graphics object is disposed before its DC is released. When the draw manager
                // painted the frame, the default non-client painting is skipped.
                g.Dispose();

                Win32Calls.ReleaseDC(m.HWnd, hDC);

                // When the manager painted the frame, returning skips the default non-client
                // painting that would paint over it.
                if (drawn)
                {
                    return;
                }
            }
            else if (m.Msg == Win32Calls.WM_NCCALCSIZE && m.WParam != IntPtr.Zero)
            {
                // When wParam is TRUE, lParam points to an NCCALCSIZE_PARAMS structure
                // whose first rectangle receives the new client area.
                Win32Calls.NCCALCSIZE_PARAMS pp = (Win32Calls.NCCALCSIZE_PARAMS)Marshal.PtrToStructure(m.LParam, typeof(Win32Calls.NCCALCSIZE_PARAMS));
                // rgrc0 holds the proposed window rectangle on entry; the manager shrinks it in
                // place to the client rectangle.
                Rectangle rectConstraint = new Rectangle(pp.rgrc0.Left, pp.rgrc0.Top, pp.rgrc0.Right - pp.rgrc0.Left, pp.rgrc0.Bottom - pp.rgrc0.Top);
                drawManager.NcCalcSize(ref rectConstraint);

                pp.rgrc0.Left = rectConstraint.X;
                pp.rgrc0.Right = rectConstraint.X + rectConstraint.Width;
                pp.rgrc0.Top = rectConstraint.Y;
                pp.rgrc0.Bottom = rectConstraint.Y + rectConstraint.Height;

                // Written back before base.WndProc runs, so the default processing works on the
                // adjusted rectangle.
                Marshal.StructureToPtr(pp, m.LParam, false);
            }

            base.WndProc(ref m);
        }

        #region - - - - - - - [ Dropdown methods ] - - - - - - -
        /// <summary>
        /// Empty hook that derived editors override to set up the content of their dropdown.
        /// </summary>
        public virtual void InitDropDownContent(IDropDownContent content)
        {
        }
        #endregion

        #region - - - - - - - [ IsInitializing methods ] - - - - - - -
        /// <summary>
        /// Set from the designer-generated initialization code; while it is set,
        /// OnBindingContextChanged does not run the base handling.
        /// </summary>
        public virtual void BeginInit()
        {
            this.isInit = true;
        }

        /// <summary>
        /// The layout runs first because SelectFirstEditableField reads fieldList, which
        /// RepositionFields rebuilds.
        /// </summary>
        public virtual void EndInit()
        {
            using (Graphics g = this.CreateGraphics())
            {
                this.RepositionFields(g);
            }
            this.SelectFirstEditableField();
            this.isInit = false;
        }

        private bool isInit = false;
        #endregion - - - - - - - [ IsInitializing methods ] - - - - - - -

        #region - - - - - - - [ Processing methods ] - - - - - - -
        /// <summary>
        /// Ends any edit in progress on the selected field; it does nothing when no field is
        /// selected.
        /// </summary>
        public virtual void CommitChanges()
        {
            if (this.SelectedField != null)
            {
                this.SelectedField.EditionInProgress = false;
            }
        }

        /// <summary>
        /// Concatenates the Text of every pack in collection order, hidden ones included. For
        /// example, packs showing "12", "/" and "05" give "12/05".
        /// </summary>
        public virtual string GetText()
        {
            string sReturn = "";
            foreach (FieldPack oFieldPack in fieldPackCollection)
            {
                sReturn += oFieldPack.Text;
            }
            return sReturn;
        }
        #endregion - - - - - - - [ Processing methods ] - - - - - - -

        /// <summary>
        /// While initialization is running, binding-context changes are ignored and the
        /// BindingContextChanged event is not raised.
        /// </summary>
        protected override void OnBindingContextChanged(EventArgs e)
        {
            if (!isInit)
            {
                base.OnBindingContextChanged(e);
            }
        }

        #region - - - - - - - [ DrawingManager ] - - - - - - -
        
        /// <summary>
        /// Hidden from the designer and set at run time; InitSmartFieldPackEditor sets the first
        /// manager.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CustomDrawManager DrawManager
		{
            get { return this.drawManager; }
            set
            {
                // The editor owns its manager and disposes it, so a replaced one is detached and
                // disposed here.
                if (this.drawManager != null)
                {
                    this.drawManager.NonClientAreaMustBeResized -= new EventHandler(DrawManagerNonClientAreaMustBeResized);
                    if (this.drawManager != value)
                        this.drawManager.Dispose();
                }
                this.drawManager = value;
                // savedSize holds the client size only while the manager's Editor is being set.
                // When it is non-empty, ReadVisualStylesStateAndAdjustControlSize uses it instead
                // of the current client height.
                savedSize = this.ClientSize;
                this.drawManager.Editor = this;
                savedSize = Size.Empty;

                // The resize request is subscribed after the Editor is set, and the old manager's
                // subscription was removed above, so only the current manager can trigger a
                // resize.
                this.drawManager.NonClientAreaMustBeResized += new EventHandler(DrawManagerNonClientAreaMustBeResized);

                // We must update the border
                if (IsHandleCreated)
                {
                    // SWP_FRAMECHANGED makes Windows send WM_NCCALCSIZE again, so the new manager
                    // sets the border size without moving or resizing the control.
                    Win32Calls.SetWindowPos(this.Handle,
                                            IntPtr.Zero,
                                            0,
                                            0,
                                            0,
                                            0,
                                            Win32Calls.SWP_NOSIZE |
                                            Win32Calls.SWP_NOMOVE |
                                            Win32Calls.SWP_NOZORDER |
                                            Win32Calls.SWP_NOACTIVATE |
                                            Win32Calls.SWP_FRAMECHANGED);
                }

                // Repaints at once with the new manager; the virtual hook runs after that.
                this.Refresh();
                OnDrawingManagerChanged();
            }
		}

        /// <summary>
        /// Empty except while the DrawManager setter attaches a manager.
        /// </summary>
        private Size savedSize = Size.Empty;
        /// <summary>
        /// Keeps the client height fixed and grows or shrinks the control to fit the manager's
        /// border. Trace: a client height of 20 with a border height of 4 sets the height to 24,
        /// and the frame change then makes Windows recalculate the non-client area.
        /// </summary>
        void ReadVisualStylesStateAndAdjustControlSize()
        {
            Size borderDimensions = this.drawManager.ControlBorderSize.Size;
            if (savedSize == Size.Empty)
            {
                this.Size = new Size(this.Width, this.ClientSize.Height + borderDimensions.Height);
            }
            else
            {
                this.Size = new Size(this.Width, savedSize.Height + borderDimensions.Height);
            }
            Win32Calls.SetWindowPos(this.Handle, IntPtr.Zero, 0, 0, 0, 0, Win32Calls.SWP_NOSIZE | Win32Calls.SWP_NOMOVE | Win32Calls.SWP_NOZORDER | Win32Calls.SWP_NOACTIVATE | Win32Calls.SWP_FRAMECHANGED);
        }

        /// <summary>
        /// Raised by the draw manager when its border size changes; the control is resized so the
        /// client height stays the same.
        /// </summary>
        private void DrawManagerNonClientAreaMustBeResized(object sender, EventArgs e)
        {
            ReadVisualStylesStateAndAdjustControlSize();
        }

        protected virtual void OnDrawingManagerChanged()
        {
            // nothing by default. Called whenever the DrawingManager property is changed.
        }

        #endregion

        /// <summary>
        /// Virtual so derived editors can react before or instead of the public event.
        /// </summary>
        protected virtual void OnTextBoxVisible(TextBoxVisibleEventArgs e)
        {
            if (TextBoxVisible != null)
            {
                TextBoxVisible(this, e);
            }
        }

        /// <summary>
        /// Orders unanchored fields before anchored ones; otherwise x comes first only when it ends
        /// at or before y's left edge, and any overlap puts x after y.
        /// </summary>
        private class FieldSortComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                if (x == y)
                {
                    return 0;
                }
                Field oFieldx = (Field)x;
                Field oFieldy = (Field)y;
                if (!oFieldx.OwnerFieldPack.Anchored)
                {
                    if (oFieldy.OwnerFieldPack.Anchored)
                    {
                        return -1;
                    }
                }
                if (!oFieldy.OwnerFieldPack.Anchored)
                {
                    if (oFieldx.OwnerFieldPack.Anchored)
                    {
                        return 1;
                    }
                }
                Rectangle r = oFieldx.CurrentlyDisplayedAtRect;
                return (r.Right <= oFieldy.CurrentlyDisplayedAtRect.Left) ? -1 : 1;
            }
        }
    }
}
