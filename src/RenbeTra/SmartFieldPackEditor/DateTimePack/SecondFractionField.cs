/*
 * Edits the fraction-of-second part of a date-time pack, one digit per format letter. With
 * lowercase 'f' every digit is shown, zero-padded. With 'F' trailing zeros are trimmed and zero
 * shows as "*". For 'F', Increment and Decrement step at the precision currently shown, keeping
 * that digit count in currPos and the stepped number in currValue so GetText keeps the same width;
 * deselecting or typing clears that state. Stepped and typed numbers are scaled back to full width
 * before being handed to the owner pack.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	public class SecondFractionField : DateTimeField
	{
		public static readonly string FieldName = "SecondFraction";

		/// <summary>
		/// -1 means no stepping is in progress; otherwise it is the digit count GetText pads
		/// currValue to.
		/// </summary>
		private int currPos = -1;
		private int currValue = -1;

		/// <summary>
		/// One digit per format letter: "fff" is 0..999. A single letter comes prefixed with "0"
		/// ("0f"), which is not counted.
		/// </summary>
		public SecondFractionField(string customFormat)
			: base(FieldName, customFormat, customFormat.TrimStart('0').Length, 0, (int)Math.Pow(10, customFormat.TrimStart('0').Length) - 1)
		{
		}

		public override Size GetSize(Graphics graphics)
		{
			if (CustomFormat[0]=='f')
			{
				if (MaxSize==Size.Empty)
				{
					// Caches the widest of the ten one-digit runs in MaxSize, so the field width
					// does not change as the digits do.
					for (char c='0'; c<='9'; c++)
					{
						Size size=GetSize(graphics, new string(c, MaxChars));
						if (MaxSize.Width<size.Width)
							MaxSize=size;
					}
				}
				return MaxSize;
			}
			return base.GetSize (graphics);
		}

		public override TextAlignments TextAlignment
		{
			get
			{
				return TextAlignments.Left;
			}
		}

		protected override void CommitChanges()
		{
			currValue = ValueCurrentlyInEdition;

			// Typed digits are left-aligned: with three letters and one digit typed, 5 becomes 5 *
			// 10^2 = 500.
			int v = ValueCurrentlyInEdition * (int)Math.Pow(10, MaxChars - CurrentTypePos);
			OwnerFieldPack.ComputeAndSetValueFromField(this, v);
			EditionInProgress = false;
		}

		public override string GetText(object value)
		{
			if (CustomFormat[0] == 'F')
			{
				if (currPos != -1)     
					return currValue.ToString(new string('0', currPos));

				if ((int)value == 0)
					return "*";

				// E.g. three letters, value 50: "050" trimmed to "05".
				string format = "{0:D" + MaxChars  + "}";
				string s = string.Format(format, (int)value);
				return s.TrimEnd('0');
			}
			else
			{
				string format = "{0:D" + MaxChars + "}";
				return string.Format(format, (int)value);
			}
		}

		public override string Text
		{
			get
			{
				if (EditionInProgress)
					return base.Text;
				else
					return GetText(Value);
			}
		}

		public override int Parse(string str)
		{
			if (CustomFormat[0] == 'F')
			{
				// Left-out trailing digits count as zeros: "5" with three letters gives 500.
				return Int32.Parse(str) * (int)Math.Pow(10, MaxChars - str.Length);
			}
			else
				return base.Parse(str);
		}

		public override void Increment()
		{
			int nextValue;
			if (CustomFormat[0] == 'f')
			{
				nextValue = Int32.Parse(Text);
				nextValue++;
				if (nextValue == MaxValue + 1)
					nextValue = MinValue;

				OwnerFieldPack.ComputeAndSetValueFromField(this, nextValue);
			}
			else if (CustomFormat[0] == 'F')
			{
				// d is the place value of the last shown digit: value 250 in three letters shows
				// "25", so d is 10 and a step goes 25 to 26, sent as 260.
				double d = Math.Pow(10, MaxChars - Text.Length);
				// At the highest value reachable at this precision (990 when d is 10), wrap to
				// zero.
				if (Value.Equals((int)(MaxValue / d) * (int)d))
				{
					nextValue =(int)(MinValue / d);
				}
				else if (currPos != -1) //In edition
				{
					nextValue = currValue + 1;
				}
				else
				{
					// Taken from the value, since Text shows zero as "*".
					nextValue = (int)((int)Value / d);
					nextValue++;
				}

				if (currPos == -1)
					currPos = Text.Length;
				currValue = nextValue;

				nextValue = nextValue * (int)d;
				OwnerFieldPack.ComputeAndSetValueFromField(this, nextValue);
				// If the pack stored a different value, resync currValue from it and repaint.
				if ((int)Value != nextValue)
				{
					currValue = (int)((int)Value / d);
					OwnerFieldPack.OwnerEditor.Invalidate();
				}
			}
			else
				base.Increment();
		}
		public override void Decrement()
		{
			int prevValue;
			if (CustomFormat[0] == 'f')
			{
				prevValue = Int32.Parse(Text);
				prevValue--;
				if (prevValue == MinValue - 1)
					prevValue = MaxValue;

				OwnerFieldPack.ComputeAndSetValueFromField(this, prevValue);
			}
			else if (CustomFormat[0] == 'F')
			{
				double d = Math.Pow(10, MaxChars - Text.Length);
				if (Value.Equals(MinValue))
				{
					prevValue = (int)(MaxValue / d);	
				}
				else if (currPos!=-1) //In edition
				{
					prevValue = currValue - 1;	
				}
				else
				{
					prevValue = Int32.Parse(Text);
					prevValue--;
				}

				if (currPos == -1)
					currPos = Text.Length;
				currValue = prevValue;

				prevValue = prevValue * (int)d;
				OwnerFieldPack.ComputeAndSetValueFromField(this, prevValue);

				if ((int)Value != prevValue)
				{
					currValue = (int)((int)Value / d);
					OwnerFieldPack.OwnerEditor.Invalidate();
				}
			}
			else
				base.Decrement();
		}

		public override void OnDeselect()
		{
			// Leaving the field drops the stepping precision, so the next display is derived from
			// the value again.
			currPos = -1;
			base.OnDeselect();
		}

		public override void OnKeyPress(KeyPressEventArgs e, out bool outOfEdition)
		{
			currPos = -1;
			base.OnKeyPress(e, out outOfEdition);
		}
	}
}
