/*
 * Edits a single DateTime by splitting a .NET date/time format string into editable fields and
 * literal text fields. Setting CustomFormat or OwnerEditor rebuilds the fields in
 * RefreshCustomFormat, which then fills them through UpdateFields. Setting Value clamps the date
 * to the pack's bounds and refreshes the fields when the stored date changes. When one field is
 * edited, ComputeAndSetValueFromField rebuilds the whole date with that part replaced and proposes
 * it to the owning DateTimePicker's changing event. The new date is stored only if no handler
 * cancels it.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	public class DateTimeFieldPack : FieldPack
	{
		#region Properties & Fields
		/// <summary>
		/// Default lower bound copied into MinValue by the constructor; the Value setter and the
		/// drop-down calendar read the instance bounds, not these statics.
		/// </summary>
		private static DateTime minimumDateTime = new DateTime(1753, 1, 1);
		private static DateTime maximumDateTime = new DateTime(9998, 12, 31);

		public static readonly string FieldPackName = "DateTime Pack";
		#endregion

		/// <summary>
		/// The format is stored directly, so no fields are built and CustomFormatChanged is not
		/// raised here; fields appear once OwnerEditor or CustomFormat is set.
		/// </summary>
		public DateTimeFieldPack(string format)
		{
			PreviousValue = DateTime.Now;
			MaxValue = MaximumDateTime;
			MinValue = MinimumDateTime;

			mCustomFormat = format; 
			Name = FieldPackName;
			CanBeEditedWithDropDown = true;
		}
		
		#region MaximumDateTime, MinumumDateTime
		public static DateTime MaximumDateTime
		{
			get{return maximumDateTime;}
		}
		
		public static DateTime MinimumDateTime
		{
			get{return minimumDateTime;}
		}
		#endregion

		#region Value get/set

		/// <summary>
		/// BeginValueSet and EndValueSet wrap both branches, so every assignment, even an unchanged
		/// one, is bracketed.
		/// </summary>
		public override object Value
		{
			get
			{
				return mValue;
			}
			set
			{
				BeginValueSet();

				// Entered when the incoming value differs from the stored one; assigning null over
				// null goes to the layout-only branch instead.
				if((mValue == null && value != null) || (mValue != null && !mValue.Equals(value)))
				{
					object oldValue = mValue;
					// Only a boxed DateTime is kept; null, DBNull or any other type clears the
					// pack and marks it null.
					if(value != null && value != System.DBNull.Value && value.GetType() == typeof(System.DateTime))
					{
						DateTime val = (DateTime)value;

						// Out-of-range dates are clamped, not rejected: with the default bounds,
						// 1700-05-05 is stored as 1753-01-01.
						if(val > (DateTime)MaxValue)
							mValue = (DateTime)MaxValue;
						else if(val < (DateTime)MinValue)
							mValue = (DateTime)MinValue;
						else
							mValue = val;

						IsNull = false;
					}
					else
					{
						ResetEmptyFieldPack();
						mValue = null;
						IsNull = true;
					}

					// Clamping can make the stored value equal the old one, e.g. a second date
					// past MaxValue when MaxValue is already stored, and then no field refresh
					// happens; a null result always refreshes.
					if(IsNull || (mValue != null && (oldValue == null || !mValue.Equals(oldValue))))
						UpdateFields();

					// The base value is assigned only when the stored value really changed, so
					// DBNull assigned over null does not reach base.Value.
					if((mValue == null && oldValue != null) || (mValue != null && (oldValue == null || !mValue.Equals(oldValue))))
						base.Value = mValue;
				}
				else
				{
					// With variable-width fields the owner's layout is recomputed even though the
					// value did not change.
					if (!FixedWidth)
					{
						OwnerEditor.CalculateHorizontalOffset();
						OwnerEditor.RecalcLayout();
					}
				}

				EndValueSet();
			}
		}
		private object mValue;
		#endregion
        
		#region CustomFormat
		private string mCustomFormat;
		public event EventHandler CustomFormatChanged;

		/// <summary>
		/// The fields are rebuilt before CustomFormatChanged is raised, so handlers see the new
		/// field list.
		/// </summary>
		public string CustomFormat
		{
			get{return mCustomFormat;}
			set
			{
				mCustomFormat = value;
				RefreshCustomFormat();

				if(CustomFormatChanged != null)
					CustomFormatChanged(this, EventArgs.Empty);
			}
		}
#endregion

		#region CultureInfo
		[TypeConverterAttribute(typeof(CultureInfoConverter))]
		public override CultureInfo CultureInfo
		{
			get
			{
				// The "r"/"R" format uses en-US regardless of the base culture, so its RFC1123
				// pattern and names are formatted with en-US.
				if(CustomFormat.ToLower().Equals("r"))
					return new CultureInfo("en-US");
				else
					return base.CultureInfo;
			}
		}
		#endregion
		
		#region RefreshCustomFormat
		/// <summary>
		/// Maps a one-letter standard specifier to the culture's full pattern, "o"/"O" to a fixed
		/// round-trip pattern, and a two-character "%x" to the bare letter x; any other string is
		/// returned unchanged.
		/// </summary>
		string TransformFormat(string format)
		{
			if(format == "d")
				format = CultureInfo.DateTimeFormat.ShortDatePattern;
			else if(format == "D")
				format = CultureInfo.DateTimeFormat.LongDatePattern;
			else if(format == "f")
				format = CultureInfo.DateTimeFormat.LongDatePattern + " " + CultureInfo.DateTimeFormat.ShortTimePattern;
			else if(format == "F")
				format = CultureInfo.DateTimeFormat.FullDateTimePattern;
			else if(format == "g")
				format = CultureInfo.DateTimeFormat.ShortDatePattern + " " + CultureInfo.DateTimeFormat.ShortTimePattern;
			else if(format == "G")
				format = CultureInfo.DateTimeFormat.ShortDatePattern + " " + CultureInfo.DateTimeFormat.LongTimePattern;
			else if(format == "m" || format == "M")
				format = CultureInfo.DateTimeFormat.MonthDayPattern;
			else if(format == "y" || format == "Y")
				format = CultureInfo.DateTimeFormat.YearMonthPattern;
			else if(format == "r" || format == "R")
				format = CultureInfo.DateTimeFormat.RFC1123Pattern;
			else if(format == "s")
				format = CultureInfo.DateTimeFormat.SortableDateTimePattern;
			else if(format == "t")
				format = CultureInfo.DateTimeFormat.ShortTimePattern;
			else if(format == "T")
				format = CultureInfo.DateTimeFormat.LongTimePattern;
			else if(format == "u")
				format = CultureInfo.DateTimeFormat.UniversalSortableDateTimePattern;
			else if(format == "U")
				format = CultureInfo.DateTimeFormat.FullDateTimePattern;
			else if(format == "o" || format == "O")
				format = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK";
			else if(format.Length == 2)
				if(format[0] == '%')
					format = format.Substring(1);

			return format;
		}

		/// <summary>
		/// The owner's update is suspended while the fields are cleared, rebuilt from left to
		/// right, and filled with the current value.
		/// </summary>
		private void RefreshCustomFormat()
		{
			if (OwnerEditor != null)
				OwnerEditor.BeginUpdate();

			ClearFields();
			String format = TransformFormat(mCustomFormat);

			// Group 1 is "%x", group 2 is a single- or double-quoted literal, groups 3 and 4 are
			// the ":" and "/" separators, and group 5 is a run of one format letter or V/v with
			// digits. Each letter alternative is greedy and capped, so "mmm" matches "mm" then
			// "m".
			Regex re = new Regex("(%[dfFghHKmMsStTyz])" + //simple formats
								  @"|('[^']*?'" +			 //quoted strings
								  "|\"[^\"]*?\")"+ 		 //double quote strings
								  "|(:)" +					 // time separator
								  "|(/)" +                   //date separator
								  "|(dd?d?d?" +			 // day formats
								  "|MM?M?M?" +			 // month formats
								  "|yy?y?y?" +			 // year formats
								  "|hh?" +				 // hour 12h format
								  "|HH?" +				 // hour 24h format
								  "|mm?" +				 // minutes
								  "|ff?f?f?f?f?f?" +     // seconds fractions
								  "|FF?F?F?F?F?F?" +     // seconds fractions : maxChars = 7
								  "|ss?" +                 // seconds
								  "|zz?z?z?z?" +           // time zone
								  "|tt?" +				 // ampm
								  "|gg?" +				 // era
								  "|KK?K?K?K?K?K?K?" +     // date kind : DateTimeKind
								  "|(V|v)[0-9]*)"			 // frames
									); 

			MatchCollection matches = re.Matches(format);
			string buildingStatic = "";

			// Marks the end of the previous match; text between matches is unrecognized and is
			// kept as literal text.
			int startIndex = 0;
			foreach (Match m in matches)
			{					
				// Inside a longer format, "%x" produces the literal character x, collected into
				// the pending static text without starting a new field.
				if (m.Groups[1].Success) // Simple format
				{
					if (m.Index > startIndex)
						buildingStatic += format.Substring(startIndex, m.Index - startIndex);

					buildingStatic += m.Value[1];
				}
				else if(m.Groups[2].Success) // Quoted string
				{
					if(m.Index > startIndex)
						buildingStatic += format.Substring(startIndex, m.Index - startIndex);

					// Quotes are stripped and the content joins the pending static text, so "dd
					// 'de' MM" keeps " de " as literal text.
					buildingStatic += m.Value.Substring(1, m.Value.Length-2);
				}
				else if(m.Groups[3].Success) // Time separator
				{
					// Pending literals plus any gap text are flushed as one StaticField before the
					// separator, so literals never merge across a field.
					if( buildingStatic.Length > 0 || m.Index > startIndex )
					{			
						buildingStatic += format.Substring(startIndex, m.Index - startIndex);
						AddField(new StaticField(buildingStatic));
						buildingStatic = "";
					}

					// The separator gets its own StaticField holding the culture's TimeSeparator,
					// not the literal ":".
					AddField(new StaticField(m.Value.Replace((new String(':',1)), CultureInfo.DateTimeFormat.TimeSeparator)));
				}
				else if(m.Groups[4].Success) // Date separator
				{
					if( buildingStatic.Length > 0 || m.Index > startIndex )
					{			
						buildingStatic += format.Substring(startIndex, m.Index - startIndex);
						AddField(new StaticField(buildingStatic));
						buildingStatic = "";
					}

					AddField(new StaticField(m.Value.Replace((new String('/',1)), CultureInfo.DateTimeFormat.DateSeparator)));
				}
				else if(m.Groups[5].Success) // Standard formats (hour,day,time zone...)
				{
					if( buildingStatic.Length > 0 || m.Index > startIndex )
					{			
						buildingStatic += format.Substring(startIndex, m.Index - startIndex);
						AddField(new StaticField(buildingStatic));
						buildingStatic = "";
					}

					// One-letter tokens are mostly widened or prefixed: "d" becomes "dd", "M"
					// becomes "MM", "t" becomes "tt", "H" becomes "0H" and "y" becomes "0y".
					// Matched tokens with no branch here, such as "zzzz" or "KK", add no field,
					// and their text is skipped.
					if(m.Value == "h" || m.Value == "hh")
						AddField(new HourField(m.Value));
					else if(m.Value == "H" || m.Value == "HH")
						AddField(new HourField("0" + m.Value));
					else if(m.Value == "m")
						AddField(new MinuteField("m"));
					else if(m.Value == "mm")
						AddField(new MinuteField("mm"));
					else if(m.Value == "s")
						AddField(new SecondField("s"));
					else if(m.Value == "ss")
						AddField(new SecondField("ss"));
					else if(m.Value == "t")
						AddField(new AmPmField("tt"));
					else if(m.Value == "tt")
						AddField(new AmPmField(m.Value));
					else if(m.Value == "zzz")
						AddField(new TimeZoneField("zzz"));
					else if(m.Value == "z" || m.Value == "zz")
						AddField(new TimeZoneField(m.Value == "z" ? "%z" : m.Value));
					else if(m.Value == "f" || m.Value == "F" )
						AddField(new SecondFractionField("0" + m.Value));
					else if(m.Value == "ff" || m.Value == "fff" || m.Value == "ffff" || m.Value == "fffff" || m.Value == "ffffff" || m.Value == "fffffff" || m.Value == "FF" || m.Value == "FFF" || m.Value == "FFFF" || m.Value == "FFFFF" || m.Value == "FFFFFF" || m.Value == "FFFFFFF" )
						AddField(new SecondFractionField(m.Value));
					else if(m.Value == "d")
						AddField(new DayOfMonthField("dd"));
					else if(m.Value == "dd")
						AddField(new DayOfMonthField(m.Value));
					else if(m.Value == "ddd" || m.Value == "dddd")
						AddField(new DayNameField(m.Value));
					else if(m.Value == "K")
						AddField(new DateKindField("0" + m.Value));
					else if(m.Value == "M")
						AddField(new MonthField("MM"));
					else if(m.Value == "MM")
						AddField(new MonthField(m.Value));
					else if(m.Value == "MMM" || m.Value == "MMMM")
						AddField(new MonthNameField(m.Value));
					else if(m.Value == "y")
						AddField(new YearField("0" + m.Value));
					else if(m.Value == "yy")
						AddField(new YearField(m.Value));
					else if(m.Value == "yyy" || m.Value == "yyyy")
						AddField(new YearField("yyyy"));
					else if(m.Value == "g")
						AddField(new EraField("gg"));
					else if(m.Value == "gg")
						AddField(new EraField(m.Value));
					else if(m.Value.Length > 1)
					{
						// "V25" creates a FrameField at 25 frames per second; a bare "V" has
						// length 1 and adds nothing.
						if(m.Value[0] == 'v' || m.Value[0] == 'V')
						{
							AddField(new FrameField(m.Value, double.Parse(m.Value.Substring(1))));
						}
					}						
				}

				// Text after the last match is added once the loop ends.
				startIndex = m.Index + m.Length;
			}

			// The literal text that ends the format, e.g. " h" of "HH:mm 'h'", is the last field.
			buildingStatic += format.Substring(startIndex);
			// Literal text pending when the loop ends, from quotes or "%x", also lands in this
			// final field.
			if (buildingStatic.Length > 0)
				AddField(new StaticField(buildingStatic));
			
			// Fills the new fields from the current value; a null value leaves them as built.
			UpdateFields();

			if(OwnerEditor != null)
				OwnerEditor.EndUpdate();
		}
		#endregion

		#region OwnerEditor
		/// <summary>
		/// Attaching an owner rebuilds the fields, which lets the rebuild use the owner's update
		/// bracketing.
		/// </summary>
		public override FieldPackEditor OwnerEditor
		{
			get
			{
				return base.OwnerEditor;
			}
			set
			{
				base.OwnerEditor = value;
				RefreshCustomFormat();
			}
		}
		#endregion

		#region UpdateFields
		/// <summary>
		/// Each field is matched by its Name and given the matching part of the date; nothing is
		/// assigned while the pack is null.
		/// </summary>
		protected override void UpdateFields()
		{
			BeginUpdateFields();

			if(!IsNull)
			{
				DateTime dt = (DateTime)Value;

				foreach(Field f in this)
				{
					if(f.Name == HourField.FieldName)
					{
						f.Value = dt.Hour;
					}
					else if(f.Name == MinuteField.FieldName)
					{
						f.Value = dt.Minute;
					}
					else if(f.Name == SecondField.FieldName)
					{
						f.Value = dt.Second;
					}
					else if(f.Name == DateKindField.FieldName)
					{
						f.Value = dt.Kind;
					}
					else if(f.Name == DayNameField.FieldName)
					{
						f.Value = dt.Day;
					}
					else if(f.Name == DayOfMonthField.FieldName)
					{
                        f.Value = dt.Day;
					}
					else if(f.Name == MonthField.FieldName)
					{
						f.Value = dt.Month;
					}
					else if(f.Name == MonthNameField.FieldName)
					{
						f.Value = dt.Month;
					}
					else if(f.Name == SecondFractionField.FieldName)
					{
						// Keeps MaxChars digits of the sub-second ticks: with MaxChars 3, ticks /
						// 10^4 % 1000 gives milliseconds, so 0.2505 s shows 250.
						f.Value = (int)((dt.Ticks / (int)Math.Pow(10, 7 - f.MaxChars)) % (int)Math.Pow(10, f.MaxChars));
					}
					else if(f.Name == YearField.FieldName)
					{
						f.Value = dt.Year;
					}
					else if(f.Name == AmPmField.FieldName)
					{
						f.Value = dt.Hour < 12 ? CultureInfo.DateTimeFormat.AMDesignator : CultureInfo.DateTimeFormat.PMDesignator;
					}
					else if(f.Name == FrameField.FieldName)
					{
						FrameField frameField = f as FrameField;
						// The sub-second ticks are scaled to frames: 0.4 s, or 4,000,000 ticks, at
						// 25 frames per second gives frame 10.
						long ticksOfLastDay = dt.Ticks % TimeSpan.TicksPerDay;
						int subSecondTicks = (int)(ticksOfLastDay % TimeSpan.TicksPerSecond);
						f.Value = (int)Math.Round((subSecondTicks * frameField.FramesPerSecond / TimeSpan.TicksPerSecond));
					}
				}
				
				// These run after the loop, so the AM/PM value set above is replaced by the
				// field's own text, as are the time zone and era values.
				GetField(TimeZoneField.FieldName).Value = GetField(TimeZoneField.FieldName).Text;
				GetField(AmPmField.FieldName).Value = GetField(AmPmField.FieldName).Text;
				GetField(EraField.FieldName).Value = GetField(EraField.FieldName).Text;
			}

			EndUpdateFields();
		}
		#endregion
		
		#region GetDropDownContent
		/// <summary>
		/// The calendar drop-down is limited to the pack's current MinValue and MaxValue.
		/// </summary>
		public override IDropDownContent GetDropDownContent()
		{
			return new MonthCalendarDropDown((DateTime)this.MinValue, (DateTime)this.MaxValue);
		}
		#endregion

		#region ComputeAndSetValueFromField
		/// <summary>
		/// Returns true only when a new date was built, not cancelled, and assigned; a null pack
		/// cannot be edited field by field.
		/// </summary>
		public override bool ComputeAndSetValueFromField(Field editedField, object value)
		{
			if(Value == null)
				return false;

			// Holds the last valid day when a month or year change would overflow the current day:
			// Jan 31 with month 2 in 2023 becomes Feb 28, and Feb 29 2024 with year 2023 becomes
			// Feb 28.
			int dayUpdateOnSetMonth = 0;
			try
			{
				if(editedField is MonthField || editedField is MonthNameField)
				{
					// An invalid month or year throws here; the exception is swallowed, and the
					// same value then fails when the date is rebuilt below, which returns false.
					int daysInMonth = DateTime.DaysInMonth(((DateTime)Value).Year, (int)value);
					if(((DateTime)Value).Day > daysInMonth)
						dayUpdateOnSetMonth = daysInMonth;
				}
				else if(editedField is YearField)
				{
					int daysInMonth = DateTime.DaysInMonth((int)value, ((DateTime)Value).Month);
					if(((DateTime)Value).Day > daysInMonth)
						dayUpdateOnSetMonth = daysInMonth;
				}				
			}
			catch(ArgumentOutOfRangeException)
			{}

			// Each branch rebuilds the date to whole seconds with one part replaced, then adds
			// back the sub-second ticks. A DateTime built this way has DateTimeKind.Unspecified.
			DateTime editedDate = (DateTime)Value;
			long ticksOfLastDay = editedDate.Ticks % TimeSpan.TicksPerDay; // Every 10 ticks are 1 microsecond
			int subSecondTicks = (int)(ticksOfLastDay % TimeSpan.TicksPerSecond);
			object newValue = null;			

			try
			{
				if(editedField is DayOfMonthField)
				{
					DateTime dt = new DateTime(editedDate.Year,editedDate.Month,(int)value,editedDate.Hour,editedDate.Minute,editedDate.Second);
					newValue = dt + new TimeSpan(subSecondTicks);
				}
				else if(editedField is MonthNameField || editedField is MonthField)
				{
					DateTime dt = new DateTime(editedDate.Year,(int)value,dayUpdateOnSetMonth > 0 ? dayUpdateOnSetMonth : editedDate.Day,editedDate.Hour,editedDate.Minute,editedDate.Second);
					newValue = dt + new TimeSpan(subSecondTicks);
				}
				else if(editedField is YearField)
				{
					DateTime dt = new DateTime((int)value,editedDate.Month,dayUpdateOnSetMonth > 0 ? dayUpdateOnSetMonth : editedDate.Day,editedDate.Hour,editedDate.Minute,editedDate.Second);
					newValue = dt + new TimeSpan(subSecondTicks);
				}
				else if(editedField is HourField)
				{
					DateTime dt = new DateTime(editedDate.Year,editedDate.Month,editedDate.Day,(int)value,editedDate.Minute,editedDate.Second);
					newValue = dt + new TimeSpan(subSecondTicks);
				}
				else if(editedField is MinuteField)
				{
					DateTime dt = new DateTime(editedDate.Year,editedDate.Month,editedDate.Day,editedDate.Hour,(int)value,editedDate.Second);
					newValue = dt + new TimeSpan(subSecondTicks);
				}
				else if(editedField is SecondField)
				{
					DateTime dt = new DateTime(editedDate.Year,editedDate.Month,editedDate.Day,editedDate.Hour,editedDate.Minute,(int)value);
					newValue = dt + new TimeSpan(subSecondTicks);
				}
				else if(editedField is SecondFractionField )
				{
					DateTime dt = new DateTime(editedDate.Year,editedDate.Month,editedDate.Day,editedDate.Hour,editedDate.Minute,editedDate.Second);
					// The edited digits replace the fraction: with MaxChars 3, the value 250
					// becomes 250 × 10^4 = 2,500,000 ticks, or 0.25 s.
					newValue = dt + new TimeSpan( (int)value * (int)Math.Pow(10, 7 -editedField.MaxChars) );
				}
				else if(editedField is FrameField)
				{
					DateTime dt = new DateTime(editedDate.Year,editedDate.Month,editedDate.Day,editedDate.Hour,editedDate.Minute,editedDate.Second);
					// Replaces the sub-second part with the time of the given frame at the field's
					// frame rate.
					newValue = dt + new TimeSpan( (long)((int)value / (editedField as FrameField).FramesPerSecond * TimeSpan.TicksPerSecond) );
				}
			
				// Fields with no branch above, such as day name, AM/PM, era, time zone and kind,
				// leave newValue null and return false.
				if(newValue != null)
				{
					ValueChangingEventArgs args = new ValueChangingEventArgs(newValue);
					(OwnerEditor as DateTimePicker).OnValueChanging(this, args);
					if(!args.Cancel)
					{
						// Goes through the Value setter, so a handler's replacement value is still
						// clamped to the bounds.
						Value = args.NewValue;
						return true;
					}
					else
						return false;
				}
				else
					return false;		
			}
			catch
			{
				// Any failure, such as an invalid date component or an error from the change
				// notification, reports the edit as not applied.
				return false;
			}
		}
		#endregion

		#region GoHome
		/// <summary>
		/// Proposes the current local time through the same cancellable changing event; unlike
		/// field edits, exceptions here are not caught.
		/// </summary>
		public override void GoHome()
		{
			ValueChangingEventArgs args = new ValueChangingEventArgs(DateTime.Now);
			(OwnerEditor as DateTimePicker).OnValueChanging(this, args);
			if(!args.Cancel)
				Value = args.NewValue;
		}
		#endregion
	}
}
