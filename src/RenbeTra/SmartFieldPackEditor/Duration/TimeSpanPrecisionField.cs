/*
 * Edits the sub-second digits of a TimeSpan in a field pack, with behaviour chosen by the first
 * letter of its custom format: 'f' shows fixed-width zero-padded digits, 'F' a fraction with
 * trailing zeros trimmed and "*" for zero, and 'T' the raw value. Increment and Decrement step the
 * value and, when the pack's ChangeValueAtFieldBounds is set, carry past the bounds into the
 * seconds. While an 'F' field is stepped, _CurTextLengthAtFractionCreation and
 * _CurValueAtFractionCreation fix the shown digit count; OnDeselect and OnKeyPress reset them to
 * -1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
	/// <summary>
	/// TimeSpanPrecisionField is a specialized TimeSpanField dedicated to
	/// handling TimeSpan's precision.
	/// </summary>
	public class TimeSpanPrecisionField : TimeSpanField 
	{
		public static readonly string FieldName = "RenbeTra.SmartFieldPackEditor.Specific.TimeSpan.1";

		/// <summary>
		/// Text shown for a zero fraction in an 'F' format.
		/// </summary>
		public const string EmtyChar = "*";

		/// <summary>
		/// The format length sets MaxChars and the range 0 to 10^length - 1, so "fff" allows 0 to
		/// 999.
		/// </summary>
		public TimeSpanPrecisionField(string customFormat, bool isFraction)
			: base(FieldName, customFormat, (customFormat.Length), 0, Convert.ToInt32(Math.Pow(10.0, (double)customFormat.Length) - 1.0))
		{
			_IsFraction = isFraction;
		}

		public bool IsFraction
		{
			get { return _IsFraction; }
		}

		private bool _IsFraction;

		public override Field.TextAlignments TextAlignment
		{
			get {	return (!this.IsFraction) ? TextAlignments.Right : TextAlignments.Left;}
		}

		public override Size GetSize(Graphics graphics)
		{

			// 'f' and 't' formats cache the width of MaxChars zeros in MaxSize on the first call.
			if (CustomFormat[0] == 'f' || CustomFormat[0] == 't')
			{
				if (MaxSize == Size.Empty)
					MaxSize = GetSize(graphics, new string('0', MaxChars));
				return MaxSize;
			}
			else
				return base.GetSize (graphics);
		}

		public override string GetText(object value)
		{
			if (CustomFormat[0] == 'T')
				return value.ToString();
			else
			{
				string format;
				// During stepping the step value is padded to the recorded length; otherwise, with
				// MaxChars 3, a value of 500 pads to "500" and trims to "5".
				if (CustomFormat[0] == 'F')
				{
					//
					// Fraction handling
					//
					if (_CurTextLengthAtFractionCreation != -1)
						 return _CurValueAtFractionCreation.ToString(new string('0', _CurTextLengthAtFractionCreation));
					else
					{
						// In the case the fraction seconds equal 0 => we have an empty field
						if ((int)value == 0)
							return EmtyChar;
						format = "{0:" + new string('0', this.MaxChars) + "}";
						string text = string.Format(format, (int)value);// Format in order to pad with 0 if necessary
						return text.TrimEnd('0');
					}
				}
				else
				{
					//
					// For milliseconds, micross. and nanosec...
					//
					format = "{0:" + new string('0', this.MaxChars) + "}";
					return string.Format(format, (int)value);
				}
			}
		}
		
		public override int Parse(string str)
		{
			if (CustomFormat[0] == 'F')
			{	//when "F" it is a fractionnal and we must fullfill to 7 characters (Ex: 35 means 3500000 ticks in the display)
				// With MaxChars 3, "5" becomes 500 and "05" becomes 50.
				return Int32.Parse(str) * (int)Math.Pow(10.0, (double)(MaxChars - str.Length));
			}

			else
				return base.Parse (str);
		}

		public override string Text
		{
			get 
			{
				if (EditionInProgress)
					return base.Text;
				else
					return this.GetText(Value);
			}
		}

		public override void Increment()
		{
			if (((TimeSpanFieldPack)OwnerFieldPack).ChangeValueAtFieldBounds)
			{
				// Rebuilding from whole seconds drops the sub-second part, so 1.999 s steps to
				// 2.000 s.
				if ((int)Value == MaxValue)
				{
					TimeSpan newTS = (TimeSpan)OwnerFieldPack.Value;
					newTS = new TimeSpan(newTS.Days, newTS.Hours, newTS.Minutes, newTS.Seconds + 1);
					OwnerFieldPack.Value = newTS;
					return;
				}
			}
			if(CustomFormat[0] == 'f')
			{
				int nextValue = Int32.Parse(this.Text)+1;
				if (nextValue == MaxValue+1)
						nextValue = MinValue;
				OwnerFieldPack.ComputeAndSetValueFromField(this, nextValue);
			}
			else if(CustomFormat[0] == 'F')
			{
				//increment for the Fraction seconds.
				double scale = Math.Pow(10.0, (double)(MaxChars - Text.Length));
				// scale weighs the last shown digit and stays fixed while stepping because Text
				// keeps the recorded length: MaxChars 3 with text "5" gives scale 100, so 500
				// steps to 600, and 900, the largest multiple, wraps to 0.
				if (Value.Equals(((int)(MaxValue / scale)) * (int)scale) || OwnerFieldPack.Value.Equals(OwnerFieldPack.MaxValue))
					_CurValueAtFractionCreation = (int)(MinValue / scale);
				else
				{
					if (_CurTextLengthAtFractionCreation != -1)
						_CurValueAtFractionCreation = _CurValueAtFractionCreation + 1;
					else
						_CurValueAtFractionCreation = Int32.Parse(this.Text)+1;
				}
				if (_CurTextLengthAtFractionCreation == -1)
					_CurTextLengthAtFractionCreation = Text.Length;

				int newValue = _CurValueAtFractionCreation*(int)scale;
				OwnerFieldPack.ComputeAndSetValueFromField(this, newValue);
				// If the pack adjusted the value, the step counter is resynchronised from it and
				// the editor repainted.
				if ((int)Value != newValue)
				{
					_CurValueAtFractionCreation = (int)((int)Value / scale);
					OwnerFieldPack.OwnerEditor.Invalidate();
				}
			}
			else
				base.Increment();
		}

		public override void Decrement()
		{
			if (((TimeSpanFieldPack)OwnerFieldPack).ChangeValueAtFieldBounds)
			{
				if ((int)Value == MinValue)
				{
					// 10^(7 - MaxChars) ticks is one unit of this field, a second being 10^7
					// ticks; with MaxChars 3 it is 1 ms, so 2.000 s steps down to 1.999 s.
					if ((TimeSpan)OwnerFieldPack.Value > new TimeSpan((long)(Math.Pow(10.0, (double)(7 - MaxChars)))))
					{
						TimeSpan newTS = (TimeSpan)OwnerFieldPack.Value;
						newTS = new TimeSpan(newTS.Days, newTS.Hours, newTS.Minutes, newTS.Seconds) - new TimeSpan((long)(Math.Pow(10.0, (double)(7 - MaxChars))));
						OwnerFieldPack.Value = newTS;
						return;
					}
				}
			}

			if(CustomFormat[0] == 'f')
			{
				int nextValue = Int32.Parse(this.Text)-1;
				if (nextValue == MinValue-1)
						nextValue = MaxValue;
				OwnerFieldPack.ComputeAndSetValueFromField(this, nextValue);
			}
			else if(CustomFormat[0] == 'F')
			{
				double scale = Math.Pow(10.0, (double)(MaxChars - Text.Length));
				// At MinValue the fraction wraps to MaxValue / scale, e.g. 999 / 100 = 9, giving
				// 900.
				if (Value.Equals(MinValue))
					_CurValueAtFractionCreation = (int)(MaxValue / scale);
				else
				{
					if (_CurTextLengthAtFractionCreation != -1)
						_CurValueAtFractionCreation = _CurValueAtFractionCreation - 1;
					else
						_CurValueAtFractionCreation = Int32.Parse(this.Text)-1;
				}
				if (_CurTextLengthAtFractionCreation == -1)
					_CurTextLengthAtFractionCreation = this.Text.Length;

				int newValue = _CurValueAtFractionCreation*(int)scale;
				OwnerFieldPack.ComputeAndSetValueFromField(this, newValue);
				if ((int)Value != newValue)
				{
					_CurValueAtFractionCreation = (int)((int)Value / scale);
					OwnerFieldPack.OwnerEditor.Invalidate();
				}
			}
			else
				base.Decrement();
		}

		public override void OnDeselect()
		{
			// -1 marks no stepping in progress; the next step records the current text length
			// again.
			_CurTextLengthAtFractionCreation = -1;
			base.OnDeselect ();
		}

		public override void OnKeyPress(KeyPressEventArgs e, out bool outOfEdition)
		{
			_CurTextLengthAtFractionCreation = -1;
			base.OnKeyPress (e, out outOfEdition);
		}
		
		protected override void CommitChanges()
		{
			// Typed fraction digits are scaled by the untyped places: "5" typed in one position
			// with MaxChars 3 commits 500.
			if (IsFraction)
				OwnerFieldPack.ComputeAndSetValueFromField(this, ValueCurrentlyInEdition * (int)Math.Pow(10.0, (double)(MaxChars - CurrentTypePos)));
			else
				OwnerFieldPack.ComputeAndSetValueFromField(this, ValueCurrentlyInEdition);
			
			EditionInProgress = false;
		}


		int _CurTextLengthAtFractionCreation = -1;
		int _CurValueAtFractionCreation = -1;
	}
}
