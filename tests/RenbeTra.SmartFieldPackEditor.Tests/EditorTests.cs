/*
 * Drives the field pack editors, mostly IpAddressEditor, with keys, mouse clicks and property
 * changes, then checks the value, the selected field and which packs exist. Small helpers find
 * packs and fields by their registered names. Octet 1 is the most significant byte of the uint
 * value, as J02 shows with 12 in the top byte. Three nested types play the part of program code: a
 * drop-down content whose Value the test sets, an address pack that offers that content, and a
 * draw manager that counts button paints.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RenbeTra.SmartFieldPackEditor.IpAddressPack;
using Xunit;

namespace RenbeTra.SmartFieldPackEditor.Tests
{
  /// <summary>
  /// The jobs every editor offers (J02-J12, J23), each through a real editor created behind the licence
  /// check, then the error paths the code itself checks.
  /// </summary>
  public class EditorTests
  {
    /// <summary>
    /// Every address test reads its octets from the pack registered under
    /// IpAddrSegmentFieldPack.FieldPackName.
    /// </summary>
    private static FieldPack Address(FieldPackEditor editor) => editor.GetFieldPack(IpAddrSegmentFieldPack.FieldPackName);

    /// <summary>
    /// Octet fields are named FieldNames.NumericFieldName followed by 1 to 4. Octet 1 holds the top
    /// byte, so in 0x01020304 it is 1.
    /// </summary>
    private static Field Octet(FieldPackEditor editor, int n) => Address(editor).GetField(FieldNames.NumericFieldName + n);

    private static FieldPack Buttons(FieldPackEditor editor) => editor.GetFieldPack(ExtremityButtonPack.FieldPackName);

    /// <summary>
    /// Clicks land on the middle of the field's displayed rectangle. dy shifts the point up or
    /// down; the tests use -3 and 3 to hit the upper and lower halves of the up-down button.
    /// </summary>
    private static Point Centre(Field field, int dy = 0)
    {
      Rectangle r = field.CurrentlyDisplayedAtRect;
      return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2 + dy);
    }

    /// <summary>An IDropDownContent as a program writes one; the test sets its Value as a user picks one.</summary>
    private class AddressList : UserControl, IDropDownContent
    {
      /// <summary>
      /// The editor and container handed to the content are not kept. Only Value matters to the
      /// tests, and GetSelectedIndex always reports 0.
      /// </summary>
      public FieldPackEditor Editor { set { } }
      public object Value { get; set; }
      public DropDownContainer DropDownContainer { set { } }
      public int GetSelectedIndex() => 0;
    }

    private class DroppingAddressPack : IpAddrSegmentFieldPack
    {
      /// <summary>
      /// Each call returns a new 120 by 80 list, which the container then holds as its
      /// DropDownContent.
      /// </summary>
      public override IDropDownContent GetDropDownContent() => new AddressList { Size = new Size(120, 80) };
    }

    private class CountingDrawManager : CustomDrawManager
    {
      /// <summary>
      /// Counts the DrawUpDownButton calls made so far; J11 only checks that the count rose above
      /// zero.
      /// </summary>
      public int Buttons;
      public override void DrawUpDownButton(Graphics graphics, Rectangle buttonRect, UpDownButtonField.ButtonID pushedButton,
        UpDownButtonField.ButtonID overButton, bool enabled, bool clickable)
      {
        this.Buttons++;
        // The base method is not called, so the red fill is all that is drawn for the button.
        graphics.FillRectangle(Brushes.Red, buttonRect);
      }
    }

    [Fact]
    public void J02_DigitsSeparatorArrowsHomeEndAndTabEditAndMove()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor())
      using (Ui.Show(editor))
      {
        // "12." fills octet 1, and the dot moves the selection on to octet 2.
        Ui.Type(editor, "12.");
        Assert.Same(Octet(editor, 2), editor.SelectedField);
        // The expected value reads as octets 12, 255, 255, 2. Down takes octet 2 from 0 back to
        // 255, End sets octet 3 to its maximum, and two Add presses raise octet 4 to 2.
        Ui.Press(editor, Keys.Down);
        Ui.Press(editor, Keys.Right);
        Ui.Press(editor, Keys.End);
        Ui.Press(editor, Keys.Right);
        Ui.Press(editor, Keys.Add);
        Ui.Press(editor, Keys.Add);
        Assert.Equal((12u << 24) | (255u << 16) | (255u << 8) | 2u, editor.Value);

        // Right from the last octet wraps around to octet 1.
        Ui.Press(editor, Keys.Right);
        Assert.Same(Octet(editor, 1), editor.SelectedField);
        // In EachField mode, Tab and Shift+Tab step one field forward and back.
        editor.TabKeyNavigationMode = FieldPackEditor.TabKeyNavigationModes.EachField;
        Ui.Press(editor, Keys.Tab);
        Assert.Same(Octet(editor, 2), editor.SelectedField);
        Ui.Press(editor, Keys.Tab | Keys.Shift);
        Assert.Same(Octet(editor, 1), editor.SelectedField);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J02_LettersPickAnEnumeratedValueByPrefixAndAMissRestartsFromTheLastKey()
    {
      using (new TestLicence())
      using (DateTimePack.DateTimePicker editor = new DateTimePack.DateTimePicker { CultureInfo = new CultureInfo("en-US"), Value = new DateTime(2024, 1, 15) })
      using (Ui.Show(editor))
      {
        // Picks the month field by its name among the fields of all packs. It must be an
        // IEnumeratedField so that letters select a month by prefix.
        editor.SelectedField = editor.FieldPackCollection.Cast<FieldPack>().SelectMany(p => p.Cast<Field>()).Single(f => f is IEnumeratedField && f.Name == DateTimePack.MonthNameField.FieldName);
        Ui.Type(editor, "Fe");
        Assert.Equal(2, ((DateTime)editor.Value).Month);
        // After "Fe" picked February, "m" makes "Fem", which matches no month. Matching then
        // starts again from "m", and "may" picks May.
        Ui.Type(editor, "may");
        Assert.Equal(5, ((DateTime)editor.Value).Month);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J03_DeleteShowsNullStringAndADigitBringsThePreviousValueBack()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { NullString = "(none)", AcceptsDeleteKey = true, Value = 0x01020304u })
      using (Ui.Show(editor))
      {
        editor.SelectFirstEditableField();
        // With AcceptsDeleteKey on, Delete sets Value to null and moves the selection into the
        // EmptyFieldPack, which shows NullString.
        Ui.Press(editor, Keys.Delete);
        Assert.Null(editor.Value);
        Assert.IsType<EmptyFieldPack>(editor.SelectedField.OwnerFieldPack);

        Ui.Type(editor, "5");
        editor.CommitChanges();
        Assert.Equal(0x05020304u, editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J04_CheckBoxDisablesTheOtherPacksByMouseAndSpace()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { ShowCheckBox = true })
      using (Ui.Show(editor))
      {
        FieldPack box = editor.GetFieldPack(CheckBoxFieldPack.FieldPackName);
        // The check box starts checked. A click unchecks it and disables the address pack, and
        // Space checks it again and re-enables the pack.
        Ui.Click(editor, Centre(box.GetField(0)));
        Assert.False((bool)box.Value);
        Assert.False(Address(editor).Enabled);

        Ui.Type(editor, " ");
        Assert.True((bool)box.Value);
        Assert.True(Address(editor).Enabled);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J05_UpDownButtonStepsTheSelectedField()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { ShowUpDown = true })
      using (Ui.Show(editor))
      {
        editor.SelectedField = Octet(editor, 4);
        Field spin = Buttons(editor).GetField(UpDownButtonField.UpDownButtonFieldName);
        // Two clicks on the upper half and one on the lower half of the spin button step octet 4
        // from 0 up to 2 and back to 1.
        Ui.Click(editor, Centre(spin, -3));
        Ui.Click(editor, Centre(spin, -3));
        Ui.Click(editor, Centre(spin, 3));
        Assert.Equal(1u, editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J06_AddedButtonRaisesClickedOnlyForAPressAndReleaseOverIt()
    {
      using (new TestLicence())
      using (FieldPackEditor editor = new FieldPackEditor())
      using (Ui.Show(editor))
      {
        int clicks = 0;
        ButtonField button = editor.AddButton("Go");
        button.Clicked += (sender, e) => clicks++;
        // A press and release over the button raises Clicked once.
        Ui.Click(editor, Centre(button));
        Assert.Equal(1, clicks);

        // Pressing over the button, moving to (1,1) and releasing there raises no Clicked, so the
        // count stays at 1.
        Ui.Mouse(editor, "OnMouseDown", Centre(button));
        Ui.Mouse(editor, "OnMouseMove", new Point(1, 1));
        Ui.Mouse(editor, "OnMouseUp", new Point(1, 1));
        Assert.Equal(1, clicks);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J07_TextBoxButtonSwapsTheFieldsForATextBoxAndBack()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { ShowTextBoxButton = true, Value = 0x0A000001u })
      using (Ui.Show(editor))
      {
        string shown = null;
        editor.TextBoxVisible += (sender, e) => shown = e.Text;
        Field button = Buttons(editor).GetField(TextBoxButtonField.TextBoxButtonFieldName);
        // No text box exists until the button is clicked.
        Assert.Null(editor.TextBox);

        Ui.Click(editor, Centre(button));
        Assert.Equal("10.0.0.1", editor.TextBox.Text);
        Assert.False(Address(editor).Visible);
        editor.TextBox.Text = "192.168.0.1";

        // The second click removes the text box, shows the pack again and raises TextBoxVisible
        // carrying the edited text.
        Ui.Click(editor, Centre(button));
        Assert.Equal("192.168.0.1", shown);
        Assert.Null(editor.TextBox);
        Assert.True(Address(editor).Visible);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J08_F4OpensTheDropDownAndEnterWritesItsValueBack()
    {
      using (new TestLicence())
      using (FieldPackEditor editor = new FieldPackEditor { ShowDropDown = true })
      using (Ui.Show(editor))
      {
        // CanBeEditedWithDropDown marks this pack as the one the drop-down edits. Its value is set
        // only after it has joined the editor.
        DroppingAddressPack pack = new DroppingAddressPack { CanBeEditedWithDropDown = true };
        editor.AddFieldPack(pack);
        pack.Value = 0u;
        DropDownContainer container = null;
        int closed = 0;
        editor.DropDown += (sender, e) => container = e.DropDownContainer;
        editor.CloseUp += (sender, e) => closed++;

        // F4 opens the container and raises DropDown, which hands the container to the handler.
        // The pack is then in drop-down edition.
        Ui.Press(editor, Keys.F4);
        Assert.True(container.Visible);
        Assert.IsType<AddressList>(container.DropDownContent);
        Assert.True(pack.InEditionWithDropDown);

        // Setting the content's Value plays the part of the user's pick. Closing with true writes
        // it into the pack, hides the container and raises CloseUp once.
        container.DropDownContent.Value = 0x0A000001u;
        container.FireMustBeClosedEvent(true);
        Assert.Equal(0x0A000001u, pack.Value);
        Assert.False(container.Visible);
        Assert.Equal(1, closed);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J09_PacksBuiltInCodeAreLaidOutInOrderAndJoinedInText()
    {
      using (new TestLicence())
      using (FieldPackEditor editor = new FieldPackEditor { Width = 300 })
      using (Ui.Show(editor))
      {
        IpAddrSegmentFieldPack first = new IpAddrSegmentFieldPack();
        // A pack with no value and IsNull false serves as a fixed label between the two addresses.
        FieldPack label = new FieldPack { IsValued = false, IsNull = false };
        IpAddrSegmentFieldPack second = new IpAddrSegmentFieldPack();
        editor.AddFieldPack(first);
        label.AddField(new StaticField(" / "));
        editor.AddFieldPack(label);
        editor.AddFieldPack(second);
        first.Value = 0x0A000001u;
        second.Value = 0xFFFFFF00u;

        // GetText joins the packs' texts in the order the packs were added, and the layout places
        // them left to right without overlap.
        Assert.Equal("10.0.0.1 / 255.255.255.0", editor.GetText());
        Assert.True(first.CurrentlyDisplayedAtRect.Right <= label.CurrentlyDisplayedAtRect.Left);
        Assert.True(label.CurrentlyDisplayedAtRect.Right <= second.CurrentlyDisplayedAtRect.Left);

        // In EachPack mode, Tab moves from the first address to the second and passes over the
        // label, which has no editable field.
        editor.TabKeyNavigationMode = FieldPackEditor.TabKeyNavigationModes.EachPack;
        editor.SelectFirstEditableField();
        Ui.Press(editor, Keys.Tab);
        Assert.Same(second, editor.SelectedField.OwnerFieldPack);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J10_RightToLeftMirrorsTheFieldsForPaintingAndHitTesting()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { RightToLeft = RightToLeft.Yes, ShowUpDown = true })
      using (Ui.Show(editor))
      {
        Rectangle first = Octet(editor, 1).CurrentlyDisplayedAtRect;
        // Under RightToLeft the field rectangles stay in left-to-right terms and are mirrored on
        // screen. The centre of octet 1 lies at x = ClientSize.Width - Left - Width/2, and HitTest
        // at that point finds octet 1.
        Point mirrored = new Point(editor.ClientSize.Width - first.Left - first.Width / 2, first.Top + first.Height / 2);
        Assert.Same(Octet(editor, 1), editor.HitTest(mirrored));

        editor.SelectedField = Octet(editor, 4);
        Field spin = Buttons(editor).GetField(UpDownButtonField.UpDownButtonFieldName);
        Rectangle r = spin.CurrentlyDisplayedAtRect;
        // y = 2 lies in the upper half of the spin button, so the click raises octet 4 from 0 to
        // 1. Mouse capture is released once the click ends.
        Ui.Click(editor, new Point(editor.ClientSize.Width - r.Left - r.Width / 2, 2));
        Assert.Equal(1u, editor.Value);
        Assert.False(editor.Capture);

        // Changing the border and repainting runs the mirrored painting with a border drawn.
        editor.BorderStyle = BorderStyle.FixedSingle;
        editor.Refresh();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J11_ACustomDrawManagerPaintsTheButtons()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { ShowUpDown = true })
      using (Ui.Show(editor))
      {
        CountingDrawManager manager = new CountingDrawManager();
        // The manager assigned to DrawManager is used on the next paint to draw the up-down
        // button.
        editor.DrawManager = manager;
        editor.Refresh();
        Assert.True(manager.Buttons > 0);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J12_ValidatingReachesTheFieldsAndTheBoundValueFollowsTheRows()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor())
      using (Form form = Ui.Show(editor))
      {
        bool cancelled = false;
        // Cancelling in octet 1's Validating reaches the editor's own Validating, whose e.Cancel
        // is then true.
        Octet(editor, 1).Validating += (sender, e) => e.Cancel = true;
        editor.Validating += (sender, e) => cancelled = e.Cancel;
        form.ValidateChildren();
        Assert.True(cancelled);

        DataTable table = new DataTable();
        table.Columns.Add("Address", typeof(uint));
        table.Rows.Add(0x0A000001u);
        table.Rows.Add(DBNull.Value);
        // Binding Value to a uint column shows row 0's address. Moving to the DBNull row sets
        // Value to null.
        editor.DataBindings.Add("Value", table, "Address");
        Assert.Equal(0x0A000001u, editor.Value);
        form.BindingContext[table].Position = 1;
        Assert.Null(editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void J23_EndInitSelectsTheFirstFieldAndTheCultureIsSerializedOnlyWhenChanged()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor())
      {
        // The selection is cleared between BeginInit and EndInit, and EndInit selects octet 1 all
        // the same.
        editor.BeginInit();
        editor.SelectedField = null;
        editor.EndInit();
        Assert.Same(Octet(editor, 1), editor.SelectedField);

        Assert.False(editor.ShouldSerializeCultureInfo());
        // The culture counts as changed only if it differs from the current one, so the test picks
        // de-DE when the current culture is fr-FR.
        editor.CultureInfo = new CultureInfo(CultureInfo.CurrentCulture.Name == "fr-FR" ? "de-DE" : "fr-FR");
        Assert.True(editor.ShouldSerializeCultureInfo());
      }
    }

    [Fact]
    public void OutOfRangeDigitsAreDroppedAndDeleteIsRefusedUnlessAccepted()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { Value = 0x01020304u })
      using (Ui.Show(editor))
      {
        editor.SelectFirstEditableField();
        // 300 is above 255, so those digits are dropped and octet 1 keeps its 1.
        Ui.Type(editor, "300");
        Assert.Equal(0x01020304u, editor.Value);

        // Without AcceptsDeleteKey, Delete and Backspace leave the value as it was.
        Ui.Press(editor, Keys.Delete);
        Ui.Press(editor, Keys.Back);
        Assert.Equal(0x01020304u, editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void AClickOnADisabledPackDoesNotMoveTheSelection()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { ShowCheckBox = true })
      using (Ui.Show(editor))
      {
        FieldPack box = editor.GetFieldPack(CheckBoxFieldPack.FieldPackName);
        // Unchecking the box disables the address pack, so a later click on octet 3 leaves the
        // check box selected.
        box.Value = false;
        editor.SelectedField = box.GetField(0);
        Ui.Click(editor, Centre(Octet(editor, 3)));
        Assert.Same(box.GetField(0), editor.SelectedField);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void RemoveButtonRemovesThatButtonAndTheLastOneTakesThePack()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor())
      using (Ui.Show(editor))
      {
        // Buttons are added in this order: Go, the text box button, Stop, then the check box.
        // After Go is removed, two fields remain, the text box button first and Stop second.
        ButtonField go = editor.AddButton("Go");
        editor.ShowTextBoxButton = true;
        ButtonField stop = editor.AddButton("Stop");
        editor.ShowCheckBox = true;

        editor.RemoveButton(go);
        Assert.Equal(2, Buttons(editor).Count);
        Assert.IsType<TextBoxButtonField>(Buttons(editor).GetField(0));
        Assert.Same(stop, Buttons(editor).GetField(1));
        // When the last button goes, the whole button pack is removed and GetFieldPack returns
        // null, while the check box pack stays.
        editor.ShowTextBoxButton = false;
        editor.RemoveButton(stop);
        Assert.Null(Buttons(editor));
        Assert.NotNull(editor.GetFieldPack(CheckBoxFieldPack.FieldPackName));
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void TogglingTheTextBoxButtonCheckBoxAndTextBoxRemovesEachTimeTheRightPack()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { ShowTextBoxButton = true })
      using (Ui.Show(editor))
      {
        // Hiding the text box button while the check box shows removes the button pack but not the
        // check box pack.
        editor.ShowCheckBox = true;
        editor.ShowTextBoxButton = false;
        Assert.Null(Buttons(editor));
        Assert.NotNull(editor.GetFieldPack(CheckBoxFieldPack.FieldPackName));

        editor.ShowCheckBox = false;
        editor.ShowTextBoxButton = true;
        // Opening the text box, adding the check box and closing the text box again removes the
        // TextboxFieldPack and makes the address pack visible again.
        editor.ShowTextBox = true;
        editor.ShowCheckBox = true;
        editor.ShowTextBox = false;
        Assert.Null(editor.GetFieldPack(TextboxFieldPack.FieldPackName));
        Assert.True(Address(editor).Visible);

        // The same sequence with the check box hidden while the text box is open also leaves the
        // editor with two packs.
        editor.ShowTextBox = true;
        editor.ShowCheckBox = false;
        editor.ShowTextBox = false;
        Assert.Null(editor.GetFieldPack(TextboxFieldPack.FieldPackName));
        Assert.Equal(2, editor.Count);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void ACheckBoxPackCanBeUncheckedBeforeItJoinsAnEditor()
    {
      using (new TestLicence())
      using (FieldPackEditor editor = new FieldPackEditor())
      using (Ui.Show(editor))
      {
        CheckBoxFieldPack box = new CheckBoxFieldPack();
        // A value set before the pack joins an editor is kept when it joins, and still holds after
        // a repaint.
        box.Value = false;
        editor.AddFieldPack(box);
        Assert.False((bool)box.Value);
        editor.Refresh();
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void APackWorksWithoutAnEditorAndCanBeTakenOutOfOne()
    {
      using (new TestLicence())
      using (FieldPackEditor editor = new FieldPackEditor())
      using (Ui.Show(editor))
      {
        IpAddrSegmentFieldPack pack = new IpAddrSegmentFieldPack { NullString = "(none)" };
        // Even without an editor, the pack builds its EmptyFieldPack, which shows NullString.
        Assert.Equal("(none)", pack.EmptyFieldPack.Text);
        editor.AddFieldPack(pack);
        editor.Refresh();
        Ui.CheckNoErrors();

        // The pack is removed and its OwnerEditor cleared, and the editor's font is then changed.
        // This sequence is checked to raise no error.
        editor.RemoveFieldPack(0);
        pack.OwnerEditor = null;
        editor.Font = new Font(editor.Font, FontStyle.Bold);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void AnchoredAndTabableCanBeTurnedOffAgain()
    {
      using (new TestLicence())
      using (FieldPackEditor editor = new FieldPackEditor { Width = 300, TabKeyNavigationMode = FieldPackEditor.TabKeyNavigationModes.EachPack })
      using (Ui.Show(editor))
      {
        IpAddrSegmentFieldPack first = new IpAddrSegmentFieldPack();
        IpAddrSegmentFieldPack second = new IpAddrSegmentFieldPack();
        editor.AddFieldPack(first);
        editor.AddFieldPack(second);
        first.Value = 0u;
        second.Value = 0u;

        // Anchored is set and cleared again before the layout is recalculated. The first field of
        // the first pack is then still the first one selected.
        first.Anchored = true;
        first.Anchored = false;
        editor.RecalcLayout();
        editor.SelectFirstEditableField();
        Assert.Same(first.GetField(0), editor.SelectedField);

        // With the second pack no longer Tabable, Tab in EachPack mode stays in the first pack.
        second.Tabable = false;
        Ui.Press(editor, Keys.Tab);
        Assert.Same(first, editor.SelectedField.OwnerFieldPack);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void TabInPackModeWithNothingSelectedLeavesTheEditor()
    {
      using (new TestLicence())
      using (FieldPackEditor editor = new FieldPackEditor { TabKeyNavigationMode = FieldPackEditor.TabKeyNavigationModes.EachPack })
      using (Ui.Show(editor))
      {
        FieldPack label = new FieldPack { IsValued = false, IsNull = false };
        label.AddField(new StaticField("no input"));
        editor.AddFieldPack(label);
        // The only pack is a label, so nothing is selected, and Tab in EachPack mode has no pack
        // to move to.
        Assert.Null(editor.SelectedField);
        Ui.Press(editor, Keys.Tab);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void TheWheelLeavesAReadOnlyFieldAlone()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { Value = 0x01020304u })
      using (Ui.Show(editor))
      {
        // A read-only field can still be selected by a click.
        Octet(editor, 1).ReadOnly = true;
        Ui.Click(editor, Centre(Octet(editor, 1)));
        Assert.Same(Octet(editor, 1), editor.SelectedField);
        // OnMouseWheel is protected, so it is called through reflection with a delta of 120, one
        // notch. The read-only octet keeps its 1.
        typeof(Control).GetMethod("OnMouseWheel", BindingFlags.Instance | BindingFlags.NonPublic)
          .Invoke(editor, new object[] { new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120) });
        Assert.Equal(0x01020304u, editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void F4OnAnOpenDropDownKeepsItOpenOnceAndItClosesCleanly()
    {
      using (new TestLicence())
      using (FieldPackEditor editor = new FieldPackEditor { ShowDropDown = true })
      using (Ui.Show(editor))
      {
        DroppingAddressPack pack = new DroppingAddressPack { CanBeEditedWithDropDown = true };
        editor.AddFieldPack(pack);
        pack.Value = 0u;
        DropDownContainer container = null;
        int dropped = 0;
        editor.DropDown += (sender, e) => { container = e.DropDownContainer; dropped++; };
        DropDownButtonField button = (DropDownButtonField)Buttons(editor).GetField(DropDownButtonField.FieldName);

        // F4 goes straight to the drop-down button's OnKeyDown twice. The second press, made while
        // the drop-down is open, raises no further DropDown, so the count stays at 1.
        button.OnKeyDown(new KeyEventArgs(Keys.F4));
        button.OnKeyDown(new KeyEventArgs(Keys.F4));
        Assert.Equal(1, dropped);
        container.DropDownContent.Value = 0x0A000001u;
        // Closing with true writes the picked value into the pack, and IsDroppedDown then reports
        // false.
        container.FireMustBeClosedEvent(true);
        Assert.Equal(0x0A000001u, pack.Value);
        Assert.False(button.IsDroppedDown());
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void DoDropDownWithNoPackToEditOpensNothing()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor { ShowDropDown = true })
      using (Ui.Show(editor))
      {
        bool dropped = false;
        editor.DropDown += (sender, e) => dropped = true;
        // No pack here is marked CanBeEditedWithDropDown by the test. DoDropDown raises no
        // DropDown, and CloseDropDown(true) is also run with nothing open.
        editor.DoDropDown();
        editor.CloseDropDown(true);
        Assert.False(dropped);
        Ui.CheckNoErrors();
      }
    }
  }
}
