using System;
using System.Windows.Forms;
using System.Globalization;
using System.Text.RegularExpressions;
using RenbeTra.SmartFieldPackEditor;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
	/// <summary>
	/// Create a TimeSpan type field pack. 
	/// </summary>
	public class TimeSpanFieldPack: FieldPack
	{
		public static readonly string FieldPackName = "TimeSpan";
		public static readonly string StaticFieldNameDays = "Days";
		public static readonly string StaticFieldNameHours = "Hours";
		public static readonly string StaticFieldNameMinutes = "Minutes";
		public static readonly string StaticFieldNameSeconds = "Seconds";
		public static readonly string StaticFieldNamePrecision = "Precision";
		public static readonly string StaticFieldNameFrames = "Frames";
		public static readonly string StaticFieldNameLeading = "Leading";

		private int precisionSize = 0;
		private	bool changeValueAtFieldBounds = false;
		private	NumericField dayField = null;
		private	NumericField hourField = null;
		private	NumericField	minuteField = null;
		private	NumericField	secondField = null;
		private	NumericField	precisionField = null;
		private	NumericField	frameField = null;
		private string	customFormat = null;
		private object	val;
		private event EventHandler	customFormatChanged;

		/// <summary>
		/// Creates a TimeSpanFieldPack with no restriction about min and max values.
		/// </summary>
		public TimeSpanFieldPack(string customFormat)
		{
			// The value starts at zero so a newly built pack has a TimeSpan to show and compare
			// against.
			PreviousValue = TimeSpan.Zero;
			Name = FieldPackName;
			FixedWidth = false;
			CustomFormat = customFormat;
		}

		/// <summary>
		/// Creates a TimeSpanFieldPack with a specific min and max values.
		/// </summary>
		public TimeSpanFieldPack(string customFormat, TimeSpan minValue, TimeSpan maxValue)
		{
			PreviousValue = TimeSpan.Zero;
			Name = FieldPackName;
			FixedWidth = false;
			// MinValue and MaxValue are set before CustomFormat because that setter calls
			// RecreateFields, which reads MaxValue to bound the most significant field.
			MinValue = minValue;
			MaxValue = maxValue;
			CustomFormat = customFormat;
		}

		public bool ChangeValueAtFieldBounds { get { return changeValueAtFieldBounds;} set {changeValueAtFieldBounds = value;}}
		public event EventHandler CustomFormatChanged {add {customFormatChanged += value;} remove {customFormatChanged -= value;}}

		#region FieldPack

		/// <summary>
		/// Overrides FieldPack.OwnerEditor setter to update fields.
		/// </summary>
		public override FieldPackEditor OwnerEditor { 
			get {return base.OwnerEditor;}
			set
			{
				base.OwnerEditor = value;
				// A new owner editor rebuilds the fields, so the layout always follows the current
				// CustomFormat.
				RecreateFields();
			}
		}

		/// <summary>
		/// Indicates if the hour field is the most significant. 
		/// It could be that if the days are not displayed in the editor's format.
		/// </summary>
		public bool HourIsMostSignificantField { get { return (dayField == null && hourField != null); } }

		/// <summary>
		/// Indicates if the minute field is the most significant. 
		/// It could be that if hours and days are not displayed in the editor's format.
		/// </summary>
		public bool MinuteIsMostSignificantField { get { return (dayField == null && hourField == null && minuteField != null); } }

		/// <summary>
		/// Indicates if the second field is the most significant. 
		/// It could be that if minutes, hours and days are not displayed in the editor's format.
		/// </summary>
		public bool SecondIsMostSignificantField { get { return (dayField == null && hourField == null && minuteField == null && secondField != null); } }

		/// <summary>
		/// Indicates if the precision field is the most significant. 
		/// It could be that if seconds, minutes, hours and days are not displayed in the editor's format.
		/// </summary>
		public bool PrecisionIsMostSignificantField { get { return (dayField == null && hourField == null && minuteField == null && secondField == null && precisionField != null); } }

		#endregion

		#region CustomFormat

		/// <summary>
		/// Recreate fields as a function of this.CustomFormat.
		/// </summary>
		public void RecreateFields()
		{
			dayField = null;
			hourField = null;
			minuteField = null;
			secondField = null;
			precisionField = null;

			// BeginUpdate here is paired with EndUpdate at the end of the method, so the editor
			// redraws once after all fields are rebuilt.
			if (OwnerEditor != null) OwnerEditor.BeginUpdate();
			
			ClearFields();
		
			// decompose the format as a collection of tokens
			Regex rgx = new Regex(@"(?<nonQuote>'[^']*'|""[^""]*"")|(?<escape>\\[dDhHmMsSfFtTvV/%])|(?<recongnizedAbbrev>d+|D+|h+|H+|m+|M+|s+|S+|f+|F+|t+|T+|[vV][0-9]*)|(?<unknowAbbrev>[/%])");
			// A null CustomFormat makes Regex.Matches throw, so the format must be set to a string
			// before the fields can be built.
			MatchCollection	tokens = rgx.Matches(customFormat);

			string		leadingText = "";
			int				lastPos = 0;
			string		leadingTextFieldName = StaticFieldNameLeading;

			foreach (Match token in tokens)
			{
				if (token.Groups["escape"].Success)
				{
					if (token.Index > lastPos)
						leadingText += customFormat.Substring(lastPos, token.Index - lastPos);
					leadingText += token.Value[1];
				}
				else if (token.Groups["nonQuote"].Success)
				{
					if (token.Index > lastPos)
						leadingText += customFormat.Substring(lastPos, token.Index - lastPos);
					leadingText += token.Value.Substring(1, token.Value.Length - 2);
				}
				else if (token.Groups["unknowAbbrev"].Success)
				{
					if (leadingText.Length > 0 || token.Index > lastPos)
					{
						leadingText += customFormat.Substring(lastPos, token.Index - lastPos);
						AddField(new StaticField(leadingText, leadingTextFieldName));
						leadingTextFieldName = "";
						leadingText = "";
					}
					AddField(new StaticField(token.Value.Replace(new String(':', 1), CultureInfo.DateTimeFormat.TimeSeparator)));
				}
				else if (token.Groups["recongnizedAbbrev"].Success)
				{
					if (leadingText.Length > 0 || token.Index > lastPos)
					{
						leadingText += customFormat.Substring(lastPos, token.Index - lastPos);
						AddField(new StaticField(leadingText, leadingTextFieldName));
						leadingTextFieldName = "";
						leadingText = "";
					}
					if (token.Value.Length > 0)
					{
						switch (token.Value[0])
						{
							case 'H':
							case 'h':
								hourField = new TimeSpanHourField(token.Value);
						AddField(hourField);
						leadingTextFieldName = StaticFieldNameHours;
								break;
							case 'm':
							case 'M':
								minuteField = new TimeSpanMinuteField(token.Value);
						AddField(minuteField);
						leadingTextFieldName = StaticFieldNameMinutes;
								break;
							case 's':
							case 'S':
								secondField = new TimeSpanSecondField(token.Value);
						AddField(secondField);
						leadingTextFieldName = StaticFieldNameSeconds;
								break;
							case 'd':
							case 'D':
								dayField = new TimeSpanDayField(token.Value);
								AddField(dayField);
								leadingTextFieldName = StaticFieldNameDays;
								break;
							case 'f':
							case 'F':
								precisionSize = token.Value.Length;
								precisionField = new TimeSpanPrecisionField(token.Value, true);
								AddField(precisionField);
								leadingTextFieldName = StaticFieldNamePrecision;
								break;
							case 't':
							case 'T':
								precisionSize = token.Value.Length;
								precisionField = new TimeSpanPrecisionField(token.Value, false);
								AddField(precisionField);
								leadingTextFieldName = StaticFieldNamePrecision;
								break;
							case 'v':
							case 'V':
								// The frame rate is the rest of the token, parsed with the current
								// culture: "v25" gives 25 fps. A bare "v" throws a
								// FormatException.
								double fps = double.Parse(token.Value.Substring(1));
						frameField = new TimeSpanFrameField(token.Value, fps);
						AddField(frameField);
						leadingTextFieldName = StaticFieldNameFrames;
						break;
						}
					} 
				}
				// lastPos marks the end of the last token, so the next token's leading text starts
				// here.
				lastPos = token.Index + token.Length;
			}
			// The text that ends the format, e.g. " min" of "M' min'", is the last field.
			if (leadingText.Length > 0 || customFormat.Length > lastPos)
				AddField(new StaticField(leadingText + customFormat.Substring(lastPos), leadingTextFieldName));
			if (MaxValue != null)
			 {
			  	// Only the most significant field gets MaxValue as a total count in its own unit,
			  	// at most int.MaxValue. For example, a maximum of 1 day 2 hours with no day field
			  	// gives hours 26 and MaxChars 2.
			  	TimeSpan maxTimeSpan = (TimeSpan)MaxValue;
				if (HourIsMostSignificantField)
				{
					((TimeSpanHourField)hourField).MaxValue = (int)maxTimeSpan.TotalHours;
					((TimeSpanHourField)hourField).MaxChars = ((int)maxTimeSpan.TotalHours).ToString().Length;
				}
				else if (MinuteIsMostSignificantField)
				{
					((TimeSpanMinuteField)minuteField).MaxValue = (int)Math.Min(maxTimeSpan.TotalMinutes, int.MaxValue);
					((TimeSpanMinuteField)minuteField).MaxChars = ((int)Math.Min(maxTimeSpan.TotalMinutes, int.MaxValue)).ToString().Length;
				}
				else if (SecondIsMostSignificantField)
				{
					((TimeSpanSecondField)secondField).MaxValue = (int)Math.Min(maxTimeSpan.TotalSeconds, int.MaxValue);
					((TimeSpanSecondField)secondField).MaxChars = ((int)Math.Min(maxTimeSpan.TotalSeconds, int.MaxValue)).ToString().Length;
				}
				else if (PrecisionIsMostSignificantField)
				{
					precisionField.MaxValue = (int)Math.Min(maxTimeSpan.Ticks / Math.Pow(10, 7 - precisionSize), int.MaxValue);
				}
				else if (dayField != null)
				{
					dayField.MaxValue = (int)maxTimeSpan.TotalDays;
					dayField.MaxChars = ((int)maxTimeSpan.TotalDays).ToString().Length;
				}

			}
			UpdateFields();
			if (OwnerEditor != null) OwnerEditor.EndUpdate();
		}
			
		/// <summary>
		/// Sets/gets a custom string that defines the layout of the fieldPack
		/// </summary>
		/// <remarks>
		/// Time field characters:
		/// d: days
		/// h: hours
		/// m: minutes
		/// s: seconds
		/// f, F, t, T: fractions of second, the number of digits being the length of the token
		/// v: frames, followed by the number of frames per second
		/// NOTE:
		/// Other chars are print.
		/// Carriage '\' could be used to type one of the above char.
		/// Single and double quotes delimit non field text which will be printed.
		/// </remarks>
		/// <value>The custom format.</value>
		public string CustomFormat
		{
			get {return customFormat;}
			set 
			{ 
				customFormat = value;
				RecreateFields();
				if (customFormatChanged != null)
					customFormatChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets and sets the value held by the field pack
		/// </summary>
		public override object Value 
		{
			get {return val;}
			set 
			{
				BeginValueSet();
				// Nothing is done when the new value equals the current one, so repeated sets
				// raise no updates.
				if (val == null && value != null || val != null && !val.Equals(value) ) 
				{
					object oldValue = val;

					// Only an exact TimeSpan counts as a value. Null, DBNull or any other type
					// empties the pack.
					bool isTimeSpan = (value != null && value != System.DBNull.Value && value.GetType() == typeof(System.TimeSpan));

					if (isTimeSpan) 
					{
						TimeSpan ts = (TimeSpan)value;

						if (MaxValue != null)
						{
							// The maximum is checked before the minimum, so the value is clamped
							// into [MinValue, MaxValue] when either bound is set.
							if (ts > (TimeSpan)MaxValue)
								val = (TimeSpan)MaxValue;
							else if (MinValue != null  && ts < (TimeSpan)MinValue)
								val = (TimeSpan)MinValue;
							else 
								val = ts;
						}
						else if (MinValue != null  && ts < (TimeSpan)MinValue)
							val = (TimeSpan)MinValue;
						else 
							val = ts;


						IsNull = false;
					}
					else 
					{
						ResetEmptyFieldPack();
						val = null;
						IsNull = true;
					}

					if (IsNull)
						UpdateFields();
					else if (val != null && (oldValue == null || !val.Equals(oldValue)) )
						UpdateFields();

					// base.Value is assigned only when the stored value actually changed, for
					// example not when a clamp gives back the old value.
					if (val == null && oldValue != null || val != null && (oldValue == null || !val.Equals(oldValue)) )
						base.Value = val;
				}
				EndValueSet();
			}
		}

		protected override void UpdateFields()
		{
			long		ticksInDay;

			BeginUpdateFields();
			if (!IsNull)
			{
				TimeSpan	ts = (TimeSpan)val;

				foreach (Field field in this)
				{
					if (field.Name == TimeSpanDayField.FieldName)
						field.Value = ts.Days;
					else if (field.Name == TimeSpanHourField.FieldName)
					{
						// As the most significant field, hours show the whole duration truncated:
						// 1 day 2 hours 30 minutes shows 26.
						if (HourIsMostSignificantField)
							field.Value = (int)ts.TotalHours;
						else
							field.Value = ts.Hours;
					}
					else if (field.Name == TimeSpanMinuteField.FieldName)
					{
						if (MinuteIsMostSignificantField)
							field.Value = (int)ts.TotalMinutes;
						else
							field.Value = ts.Minutes;
					}
					else if (field.Name == TimeSpanSecondField.FieldName)
					{
						if (SecondIsMostSignificantField)
							field.Value = (int)ts.TotalSeconds;
						else
							field.Value = ts.Seconds;
					}
					else if (field.Name == TimeSpanPrecisionField.FieldName)
					{
						TimeSpanPrecisionField tsp = field as TimeSpanPrecisionField;
						ticksInDay = ts.Ticks % TimeSpan.TicksPerDay;
						// ticksInSecond holds the ticks within the current second, 0 to 9,999,999. For
						// example, 0.1234567 s with MaxChars 3 gives 1234567 / 10^4, which is
						// truncated to 123.
						int ticksInSecond = (int)(ticksInDay % TimeSpan.TicksPerSecond);
						// keep only as many digits of the second's fraction as the field displays
						field.Value = (int)((decimal)ticksInSecond / (decimal)Math.Pow(10, 7 - tsp.MaxChars));
					}
					else if (field.Name == TimeSpanFrameField.FieldName)
					{
						TimeSpanFrameField frame = field as TimeSpanFrameField;
						ticksInDay = ts.Ticks % TimeSpan.TicksPerDay;
						int ticksInSecond = (int)(ticksInDay % TimeSpan.TicksPerSecond);
						//Frame = ms * fps / 1000
						field.Value = (int)(Math.Round((double)ticksInSecond * frame.FramesPerSecond / TimeSpan.TicksPerSecond));
					}
				}
			}
			EndUpdateFields();

		}
		#endregion
		
		#region Value computation

		public override bool ComputeAndSetValueFromField(Field editedField, object value)
		{
			// An empty pack cannot be edited one field at a time, so the edit is refused.
			if (this.val == null) return false;
			TimeSpan	ts = (TimeSpan)this.val;
			long		ticksInDay;
			ticksInDay = ts.Ticks % TimeSpan.TicksPerDay;

			// The sub-second ticks are kept so that editing a larger field does not lose the
			// fraction.
			int normalizedPrecision = (int)(ticksInDay % TimeSpan.TicksPerSecond);

			try
			{
				if (editedField is TimeSpanFrameField)
					Value = new TimeSpan(ts.Days, ts.Hours, ts.Minutes, ts.Seconds) + new TimeSpan((long)(((int)value / (editedField as TimeSpanFrameField).FramesPerSecond) * TimeSpan.TicksPerSecond));
				else if (editedField is TimeSpanPrecisionField)
					Value = new TimeSpan(ts.Days, ts.Hours, ts.Minutes, ts.Seconds) + TimeSpan.FromTicks((int)value * (long)Math.Pow(10, 7 - precisionSize));
				else if (editedField is TimeSpanSecondField)
				{
					if (SecondIsMostSignificantField)
					{
						// Since we are editing the seconds field and it is the most significant one. We have
						// to conserve all the old values for the smaller significant fields.
						// Hour, minutes and day will be lost! (except for the precision field).
						Value = new TimeSpan(0, 0, (int)value) + TimeSpan.FromTicks((long)normalizedPrecision);
					}
					else
						Value = new TimeSpan(ts.Days, ts.Hours, ts.Minutes, (int)value) + TimeSpan.FromTicks((long)normalizedPrecision);
				}
				else if (editedField is TimeSpanMinuteField)
				{
					if (MinuteIsMostSignificantField)
					{
						// Since we are editing the minutes field and it is the most significant one. We have
						// to conserve all the old values for the smaller significant fields.
						// Hour and day will be lost!, except precision.
						Value = new TimeSpan(0, (int)value, ts.Seconds) + TimeSpan.FromTicks((long)normalizedPrecision);}
					else
						Value = new TimeSpan(ts.Days, ts.Hours, (int)value, ts.Seconds) + TimeSpan.FromTicks((long)normalizedPrecision);
				}
				else if (editedField is TimeSpanHourField)
				{
					if (HourIsMostSignificantField)
					{
						// Since we are editing the hours field and it is the most significant one. We have
						// to conserve all the old values for the smaller significant fields.
						// Day will be lost!
						Value = new TimeSpan((int)value, ts.Minutes, ts.Seconds) + TimeSpan.FromTicks((long)normalizedPrecision);
					}
					else
						Value = new TimeSpan(ts.Days, (int)value, ts.Minutes, ts.Seconds) + TimeSpan.FromTicks((long)normalizedPrecision);
				}
				else if (editedField is TimeSpanDayField)
					Value = new TimeSpan((int)value, ts.Hours, ts.Minutes, ts.Seconds) + TimeSpan.FromTicks((long)normalizedPrecision);
				
			}
			catch
			{
				// Any failure, such as an overflowing TimeSpan or a value of the wrong type,
				// leaves the value unchanged and reports false.
				return false;
			}
			return true;
		}

		#endregion
		#region Move & jump methods
		public override void GoHome()
		{
			// Home jumps to MinValue. When MinValue is null, this empties the pack.
			this.Value = this.MinValue;
		}
		
		#endregion		

		/// <summary>
		/// Method to parse a string and create a TimeSpan value.
		/// Throws a format exception is the string does not match the TimeSpanFieldPack format.
		/// </summary>
		/// <param name="str">String containing the value.</param>
		/// <returns>A TimeSpan value.</returns>
		public TimeSpan Parse(string str)
		{
			try
			{
				// Parsing runs on a separate pack so this pack's value is never touched. A MinValue
				// or MaxValue left unset stands for no limit.
				TimeSpanFieldPack tsp = new TimeSpanFieldPack(this.CustomFormat, (TimeSpan)(this.MinValue ?? TimeSpan.MinValue), (TimeSpan)(this.MaxValue ?? TimeSpan.MaxValue));
				tsp.Value = TimeSpan.Zero;
				foreach (Field field in tsp)
				{
					if (field is StaticField)
					{
						string staticFieldStr = (field.Value as string);
						if (!(str.Substring(0, staticFieldStr.Length).Equals(staticFieldStr)) )
							throw new FormatException("TimeSpan string is badly formatted according to the custom format.");
						str = str.Substring(staticFieldStr.Length);
					}
					else if (field is NumericField)
					{
						// The pattern can match zero characters, so a missing number is read as an
						// empty string rather than rejected here.
						Regex rgx = new Regex(@"^\d*");
						System.Text.RegularExpressions.Match match = rgx.Match(str);
						if (!match.Success)
							throw new FormatException("TimeSpan string is badly formatted according to the custom format.");
						str = str.Substring(match.Value.Length);
						if (!tsp.ComputeAndSetValueFromField(field, ((NumericField)field).Parse(match.Value)))
							throw new FormatException("TimeSpan string is badly formatted according to the custom format.");
					}
					// Parsing stops once the input is used up. Later fields keep the zero they
					// started with.
					if (str.Length == 0)
						break;
				}
				return (TimeSpan)tsp.Value;
			}
			catch
			{
				// Every failure, including a too-short input in Substring, surfaces as the same
				// FormatException.
				throw new FormatException("TimeSpan string is badly formatted according to the custom format.");
			}
		}
	}
}
