/*
 * Holds the one-character sign of a latitude/longitude pack: Text shows the pack's SignChar,
 * IsValidChar accepts the pack's SignChars, and stepping either way or typing a different sign
 * sends the negated field value to the pack.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RenbeTra.SmartFieldPackEditor;

namespace RenbeTra.SmartFieldPackEditor.LatitudeLongitude
{
	/// <summary>
	/// Number Field used for Latitude and Longitude sign
	/// </summary>
	public class LatLongSignField: Field
	{
		public static readonly string	LatLongSignFieldName = "LatLongSign";
		public LatLongSignField()
		{
			Name = LatLongSignFieldName;
			MaxChars = 1;
		}

		#region Size determination

		/// <summary>
		/// With a fixed width, the width is that of the widest sign character, measured once and
		/// kept in MaxSize while it is not Size.Empty, so the field does not resize when the sign
		/// changes.
		/// </summary>
		public override Size GetSize(Graphics graphics)
		{
			if (!OwnerFieldPack.FixedWidth)
				return base.GetSize(graphics);
				
			// the measurements are done only one (as long as this has not been invalidated)
			if (this.MaxSize == Size.Empty)
			{
				if (!OwnerFieldPack.FixedWidth)
					MaxSize = GetSize(graphics, this.Text);
				else
				{
					char[] signs = ((LatLongFieldPack)OwnerFieldPack).SignChars;
					for (int i = 0; i < signs.Length; i++)
					{
						Size size = GetSize(graphics, new string(signs[i], 1));
						if (this.MaxSize.Width < size.Width)
							this.MaxSize = size;
					}
				}
			}
			return this.MaxSize;
		}
		#endregion

		public override void Increment()
		{
			// While the pack's value is zero, nothing is sent to the pack.
			if ((decimal)((LatLongFieldPack)OwnerFieldPack).Value != (decimal)0.0)
				OwnerFieldPack.ComputeAndSetValueFromField(this, -1 * (decimal)Value);
		}

		public override void Decrement()
		{
			// Both directions negate the value in the same way.
			Increment();
		}

		public override bool IsValidChar(char c)
		{
			char[] signs = ((LatLongFieldPack)OwnerFieldPack).SignChars;
			for (int i = 0; i < signs.Length; i++)
			{
				// Only the typed char is upper-cased, so 'n' matches a stored 'N'.
				if (char.ToUpper(c) == signs[i])
					return true;
			}
			return false;
		}

		public override void OnKeyPress(KeyPressEventArgs e, out bool outOfEdition) 
		{
			// One key always ends the edit; a key that already matches the current sign leaves the
			// value unchanged.
			outOfEdition = true;
			
			//warning norwegian or swedish chars
			if (((LatLongFieldPack)OwnerFieldPack).SignChar != char.ToUpper(e.KeyChar) )
				Increment();
		}

		public override string Text
		{
			get 
			{
				return new String(((LatLongFieldPack)OwnerFieldPack).SignChar, 1);
			}
		}
	}
}
