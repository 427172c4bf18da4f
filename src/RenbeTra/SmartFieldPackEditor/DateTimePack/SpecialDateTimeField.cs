using System;
using System.Windows.Forms;
using RenbeTra.SmartFieldPackEditor;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	public class SpecialDateTimeField: Field
	{
		private string 	customFormat = "";
	
		public SpecialDateTimeField(string name, string customFormat)
		{
			this.Name = name;
			this.customFormat = customFormat;
		}

		protected string CustomFormat
		{
			get {return customFormat;}
		}

		#region Value computation

		protected override int ValueCurrentlyInEdition
		{
			get
			{
				if (this.CurrentTypePos == -1)
					return (int)this.Value;
				else
				{
					int value = 0;
					// The buffer holds digit values, not character codes: [1, 2] at position 2
					// gives 1*10 + 2 = 12.
					for (int i = 0; i < this.CurrentTypePos; i++)
						value += ((int)this.EditionBuffer[i] * (int)Math.Pow(10, this.CurrentTypePos - i - 1));
					return value;
				}
			}
		}

		protected override void CommitChanges()
		{
			// Compute the new value and we are done !
			this.OwnerFieldPack.ComputeAndSetValueFromField(this, this.ValueCurrentlyInEdition);
			base.CommitChanges();
		}

		#endregion

		#region Edition routines

		/// <summary>
		/// This method is called when a Keypress is dispatched to the field.
		/// </summary>
		/// <param name="e">The Keypress event arguments.</param>
		/// <param name="outOfEdition">Indicates if the field is already completed so that we are out of the edition.</param>
		public override void OnKeyPress(KeyPressEventArgs e, out bool outOfEdition) 
		{
			outOfEdition = false;
			this.EditionInProgress = true;
			// A non-digit key makes int.Parse throw. The digit's numeric value is stored, not its
			// character.
			this.EditionBuffer[this.CurrentTypePos] = (char)int.Parse(char.ToString(e.KeyChar));
			this.CurrentTypePos = this.CurrentTypePos + 1;
			// The edit ends by itself once MaxChars digits have been typed.
			if (this.CurrentTypePos == this.MaxChars)
			{
				this.EditionInProgress = false;
				outOfEdition = true;
			}
		}
		#endregion
	}
}
