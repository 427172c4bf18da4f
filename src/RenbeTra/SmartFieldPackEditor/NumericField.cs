/*
 * Integer field edited digit by digit: key presses fill an edit buffer until MaxChars digits are
 * typed. Range checks, wrap-around stepping and home/end jumps all hand the new number to the
 * owning field pack, which computes and sets its overall value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor
{
	public class NumericField : Field
	{
		public NumericField(string fieldName, int maxChars, int minValue, int maxValue)
		{
			Name = fieldName;
			MaxChars = maxChars;
			m_minValue = minValue;
			m_maxValue = maxValue;
			Value = 0;
		}

		/// <summary>
		/// Leaves the minimum and maximum at zero.
		/// </summary>
		public NumericField(string fieldName, int maxChars)
		{
			Name = fieldName;
			MaxChars = maxChars;
			Value = 0;
		}

		public int MinValue { get { return m_minValue; } set { m_minValue = value; } }
		public int MaxValue { get { return m_maxValue; } set { m_maxValue = value; } }

		public override bool IsValidChar(char c)
		{
			return Char.IsDigit(c);
		}

		public override  void OnKeyPress(KeyPressEventArgs e, out bool outOfEdition)
		{
			outOfEdition = false;
			EditionInProgress = true;
            // Stores the digit's numeric value, not its character: typing '5' puts (char)5 in the
            // buffer, which Text turns back into "5".
            EditionBuffer[CurrentTypePos] = (char)int.Parse(Char.ToString(e.KeyChar));
			CurrentTypePos++;
			// Typing the last allowed digit ends the edit and tells the caller through
			// outOfEdition.
			if (CurrentTypePos == MaxChars)
			{
				EditionInProgress = false;
				outOfEdition = true;
			}
		}

		public override Size GetSize(Graphics graphics)
		{
			if (!OwnerFieldPack.FixedWidth)
				return base.GetSize(graphics);

			if (MaxSize == Size.Empty)
			{
				// Measures each digit repeated MaxChars times and caches the widest, since digit
				// widths can differ in proportional fonts.
				for (char c = '0'; c <= '9'; c++)
				{
                    Size size = GetSize(graphics, new string(c, MaxChars));
					if (MaxSize.Width < size.Width)
						MaxSize = size;
				}
			}

			return MaxSize;
		}

		public override TextAlignments TextAlignment
		{
			get
			{
				if (EditionInProgress)
					return TextAlignments.Right ;

				return base.TextAlignment;
			}
		}

		public override string Text
		{
			get
			{
				if (EditionInProgress)
				{
					// Display whats in the buffer
					string text = "";
					for (int i = 0; i < CurrentTypePos; i++)
						text += ((int)EditionBuffer[i]).ToString();
					return text;
				}
				else
					return base.Text;
			}
		}

		protected override void CommitChanges()
		{
			int intValue = ValueCurrentlyInEdition;
			// Out-of-range numbers are dropped without changing the value; the base commit still
			// runs.
			if ((intValue >= m_minValue) && (intValue <= m_maxValue))
                OwnerFieldPack.ComputeAndSetValueFromField(this, intValue);

			base.CommitChanges();
		}

		public override void Increment()
		{
			int intValue = ValueCurrentlyInEdition;
			intValue += 1;
			// Wraps around: with range 0–59, incrementing 59 gives 0.
			if (intValue == m_maxValue + 1)
				intValue = m_minValue;
            OwnerFieldPack.ComputeAndSetValueFromField(this, intValue);
		}

		public override void Decrement()
		{
			int intValue = ValueCurrentlyInEdition;
			intValue -= 1;
			// Decrementing the minimum wraps to the maximum.
			if (intValue == m_minValue - 1)
				intValue = m_maxValue;
            OwnerFieldPack.ComputeAndSetValueFromField(this, intValue);
		}

		public override void GoHome()
		{
            OwnerFieldPack.ComputeAndSetValueFromField(this, m_minValue);
		}

		public override void GoEnd()
		{
            OwnerFieldPack.ComputeAndSetValueFromField(this, m_maxValue);
		}

        public virtual int Parse(string str)
        {
            return int.Parse(str);
        }

		#region members

		private int m_minValue;
		private int m_maxValue;

		#endregion
	}
}
