/*
 * Turns the checkbox pack into a switch for the rest of its editor. Once an owner editor is
 * assigned, it listens to its own checkbox and to the editor's removal notices. Each checkbox
 * change is first offered to the editor's OnCheckboxChanged, and only when that returns false does
 * the pack copy the checked state into Enabled on every other pack and its EmptyFieldPack. When
 * this pack itself is removed while unchecked, it enables the others again and stops listening for
 * removals.
 */
namespace RenbeTra.SmartFieldPackEditor
{
    public class DisablingCheckBoxFieldPack : CheckBoxFieldPack
    {
        public DisablingCheckBoxFieldPack()
        {
            // Nothing to do here
        }

        public override FieldPackEditor OwnerEditor
        {
            get
            {
                return base.OwnerEditor;
            }
            set
            {
                // The base setter runs first because it creates and adds the checkbox field that
                // GetField(0) expects to find here.
                base.OwnerEditor = value;
                GetField(0).ValueChanged += new Field.ValueChangedEventHandler(DisablingCheckBoxFieldPack_ValueChanged);
                if (OwnerEditor != null)
                    OwnerEditor.FieldPackRemoving +=new FieldPackEditor.FieldPackRemovingEventHandler(DisablingCheckBoxFieldPack_FieldPackRemoving);
            }
        }

        void DisablingCheckBoxFieldPack_FieldPackRemoving(object sender, FieldPackRemovingEventArgs e)
        {
            if (e.FieldPack == this)
            {
                bool disablingCheckboxValue = (bool)CheckboxField.Value;

                // Unchecked means this pack disabled the others, so without this step they would
                // stay disabled after it is gone.
                if (disablingCheckboxValue == false)
                {
                    // we have to enable the other fieldpacks
                    foreach (FieldPack fldPack in OwnerEditor.FieldPackCollection)
                    {
                        // skip this field pack
                        if (fldPack != this)
                        {
                            fldPack.Enabled = true;
                            fldPack.EmptyFieldPack.Enabled = true;
                        }
                    }
                }

                // get out
                OwnerEditor.FieldPackRemoving -= new FieldPackEditor.FieldPackRemovingEventHandler(DisablingCheckBoxFieldPack_FieldPackRemoving);
            }
        }

        void DisablingCheckBoxFieldPack_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Give it a chance to change value
            // Issue #30
            CheckboxField box = sender as CheckboxField;

            if (OwnerEditor.OnCheckboxChanged(box) == false)
            {
                // retreive the disabling checkbox value
                bool disablingCheckboxValue = (bool)box.Value;

                foreach (FieldPack fldPack in OwnerEditor.FieldPackCollection)
                {
                    // skip this field pack
                    if (fldPack != this)
                    {
                        fldPack.Enabled = disablingCheckboxValue;
                        fldPack.EmptyFieldPack.Enabled = disablingCheckboxValue;
                    }
                }
            }
        }
    }
}
