using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor
{
	/// <summary>
	/// A bizarre FieldPack used to contain empty values. A FieldPackEditor which
	/// initial value is null, it displays a <see cref="RenbeTra.SmartFieldPackEditor.EmptyFieldPack">EmptyFieldPack</see>.
	/// </summary>
	public class EmptyFieldPack : FieldPack {
		private FieldPack parentFieldPack;

		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="parentFieldPack">This <see cref="RenbeTra.SmartFieldPackEditor.FieldPack">FieldPack</see>'s parent</param>
		/// <param name="nullString">The string to display when this FieldPackEditor's
		/// value is null</param>
		public EmptyFieldPack(FieldPack parentFieldPack, string nullString) {
			this.parentFieldPack = parentFieldPack;

			// This pack never holds a value, so it takes no part in computing the editor's value.
			this.IsValued = false;

			this.NullString = nullString;
		}

		

    /// <summary>
    /// Gets the filedpack's parent
    /// </summary>
		public FieldPack ParentFieldPack
			{
				get {return parentFieldPack;}
			}

		/// <summary>
		/// The single field is built here rather than in the constructor because the owner editor
		/// must be set before a field is added.
		/// </summary>
		public override FieldPackEditor OwnerEditor 
		{ 
			set 
			{ 
				base.OwnerEditor = value; 

        // You can't have separators in a single field pack
        SeparatorWidth = 0;
					
        // A null or empty null string falls back to the "<num>" placeholder.
        string sToDisplay;

        // If there's a string available, display it, else display <num>
        if (this.NullString != null && this.NullString.Length > 0)
          sToDisplay = this.NullString;
        else
          sToDisplay = "<num>";

        StaticField theStaticField = new StaticField(sToDisplay);
        AddField(theStaticField);
        // Unlike an ordinary static field, this one can be selected so the empty editor can still
        // take focus and input.
        theStaticField.Selectable = true;
			}
		}


		/// <summary>
		/// Value
		/// </summary>
		public override object Value {
			// Always null, and writes are ignored, because this pack stands for the empty value.
			get { return null; }
			set {}
		}

    public override Color ForeColor
    {
      get
      {
        // The placeholder is always drawn in the disabled colour, whatever colour was set.
        return OwnerEditor.DisabledForeColor;
      }
      set 
      {
        base.ForeColor = value;
      }
    }
	}
}
