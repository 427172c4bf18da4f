/*
 * Holds the frame number within the current second of a time span, from 0 to the rounded frame
 * rate minus one. The format's first character selects plain output ('V') or zero-padding to
 * MaxChars digits. When the owning pack allows changes at field bounds, stepping past either end
 * moves the whole span instead.
 */
using System.Drawing;
using System;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
	public class TimeSpanFrameField : TimeSpanField
	{
		private double _framesPerSecond;
		
		public TimeSpanFrameField(string customFormat, double framesPerSecond)
			: base(FieldName, customFormat, ((int)framesPerSecond).ToString().Length, 0, (int)Math.Round(framesPerSecond) - 1)
		{
			_framesPerSecond = framesPerSecond;
		}

		public static readonly string FieldName = "Frame";
		
		public double FramesPerSecond
		{
			get { return _framesPerSecond; }
		}
		
		public override Field.TextAlignments TextAlignment
		{
			get { return TextAlignments.Left; }
		}

		public override Size GetSize(Graphics graphics)
		{
			if (!OwnerFieldPack.FixedWidth || CustomFormat[0] == 'V')
				return base.GetSize(graphics);

			if (MaxSize == Size.Empty)
			{
				if (CustomFormat[0] == 'v')
					MaxSize = this.GetSize(graphics, new string('0', this.MaxChars));
			}
			return MaxSize;
		}
	
		public override string GetText(object value)
		{
			if (CustomFormat[0] == 'V')
				return value.ToString();

			string format = new string('0', this.MaxChars);
			format = "{0:" + format + "}";

			// With MaxChars 2 the format is "{0:00}", so 7 prints as "07".
			return string.Format(format, (int)value);
		}

		public override string Text
		{
			get 
			{
				if (this.EditionInProgress)
					return base.Text;
				return this.GetText(this.Value);
			}
		}
		
		public override void Increment()
		{
			if (((TimeSpanFieldPack)OwnerFieldPack).ChangeValueAtFieldBounds)
			{
				if ((int)Value == MaxValue)
				{
					TimeSpan timeSpan = (TimeSpan)OwnerFieldPack.Value;
					// Rebuilding from whole seconds drops the sub-second part, so the frame
					// restarts at zero.
					timeSpan = new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds + 1);
					OwnerFieldPack.Value = timeSpan;
					return;
				}
			}

			base.Increment();
		}
		
		public override void Decrement()
		{
			if (((TimeSpanFieldPack)OwnerFieldPack).ChangeValueAtFieldBounds)
			{
				if ((int)Value == MinValue)
				{
					if ((TimeSpan)OwnerFieldPack.Value > new TimeSpan((long)((1.0 / FramesPerSecond) * TimeSpan.TicksPerSecond)))
					{
						TimeSpan timeSpan = (TimeSpan)OwnerFieldPack.Value;
						// Subtracting one frame from the truncated second lands on the previous
						// second's last frame; at 25 fps this is 40 ms earlier.
						timeSpan = new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds) - new TimeSpan((long)((1.0 / FramesPerSecond) * TimeSpan.TicksPerSecond));
						OwnerFieldPack.Value = timeSpan;
						return;
					}
				}
			}

			base.Decrement();
		}
	}
}
