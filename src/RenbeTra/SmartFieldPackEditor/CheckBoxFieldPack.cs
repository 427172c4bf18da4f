using System;

namespace RenbeTra.SmartFieldPackEditor
{
    /// <summary>
    /// A field pack holding a single checkbox field and a boolean value that defaults to true.
    /// </summary>
    public class CheckBoxFieldPack : FieldPack
    {
        public static readonly string FieldPackName = "RenbeTra.SmartFieldPackEditor.CheckBox.CheckboxFieldPack";

        private CheckboxField m_CheckboxField;
        private bool m_Value = true;

        public CheckBoxFieldPack()
        {
            Name = FieldPackName;
        }

        /// <summary>
        /// Always false and ignores assignments, so tabbing skips this pack.
        /// </summary>
        public override bool Tabable
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        protected CheckboxField CheckboxField
        {
            get
            {
                return m_CheckboxField;
            }
        }
        public override FieldPackEditor OwnerEditor
        {
            get
            {
                return base.OwnerEditor;
            }
            set
            {
                base.OwnerEditor = value;

                // The checkbox field is created once, when an owner editor is first assigned, so
                // CheckboxField is null until then. It shows the stored value.
                SeparatorWidth = 5;
                IsNull = false;

                if (m_CheckboxField == null)
                {
                    m_CheckboxField = new CheckboxField(m_Value);

                    AddField(m_CheckboxField);
                }

            }
        }

        public event EventHandler CheckedChanged;

        public override object Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                BeginValueSet();

                // The event and base update fire only on an actual change; assigning the same
                // value does nothing between the begin and end calls.
                if (m_Value != (bool)value)
                {
                    m_Value = (bool)value;
                    // Before an owner editor is assigned there is no field yet; it is created
                    // with the stored value.
                    if (m_CheckboxField != null)
                        m_CheckboxField.Value = m_Value;
                    
                    if (CheckedChanged != null)
                    {
                        CheckedChanged(this, EventArgs.Empty);
                    }
                    
                    // The base value is set after CheckedChanged, so handlers run before the base
                    // sees the new value.
                    base.Value = m_Value;
                }

                EndValueSet();
            }
        }
    }
}
