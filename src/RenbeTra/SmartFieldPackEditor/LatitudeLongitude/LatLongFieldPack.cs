using System;


namespace RenbeTra.SmartFieldPackEditor.LatitudeLongitude
{
	/// <summary>
	/// A <see cref="FieldPack"/> for LatitudeLongitude object
	/// </summary>
	public class LatLongFieldPack : FieldPack
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="visibleFields"><see cref="VisibleFieldsMode">VisibleFieldsMode</see> fields to show</param>
		/// <param name="precision"><see cref="Precision">Precision</see> of the value between 0 and 4</param>
		public LatLongFieldPack(LatLongEditor.VisibleFieldsMode visibleFields, int precision):base()
		{
			// The starting value is decimal zero, not null.
			PreviousValue = (decimal)0;
			this.Precision = precision;
			this.VisibleFields = visibleFields;
		}

		#region Properties
		private int precision;
		/// <summary>
		/// <see cref="FieldPack"/> precision, eg. number of maximun digits after "1/10th" char
		/// </summary>
		public int Precision
		{
			get
			{
				return precision;
			}
			set
			{
				// The precision is limited to 0 through 4 because it sets the digit count of the
				// fraction field and the Math.Pow(10, Precision) scaling.
				if (value>4 || value<0) throw new ArgumentException("Precision");
				precision = value;
				this.RecreateFields();
			}
		}

		private decimal resolution;
		/// <summary>
		/// Values whose magnitude is below this resolution are reported as zero
		/// </summary>
		public decimal Resolution
		{
			get
			{
				return resolution;
			}
			set
			{
				resolution = value;
			}
		}

		private LatLongEditor.VisibleFieldsMode visibleFields;
		/// <summary>
		/// Visible fields of the FieldPack
		/// </summary>
		public LatLongEditor.VisibleFieldsMode VisibleFields
		{
			get
			{
				return visibleFields;
			}
			set
			{
				visibleFields = value;
				RecreateFields();
			}
		}

		private object _Value;
        
		/// <summary>
		/// This is the current value of the field pack. The value is parsed
		/// from the fields.
		/// </summary>
		public override object Value
		{
			get
			{
                // A magnitude below Resolution reads as zero, but the stored value stays
                // unchanged.
                if (Object.Equals (_Value, null) != true) {
                    if (Math.Abs( ((decimal) _Value) ) < Resolution) {
						return ((decimal)0);
					}
				}
                
				return _Value;
			}
			set
			{
				BeginValueSet();
	            object valueToSet = null;
                if (value != null) {
                        try 
                        {
                            // Input that cannot be converted is treated as null instead of
                            // throwing.
                            valueToSet = Convert.ToDecimal(value);
                        }
                        catch (System.Exception e) when (e is System.FormatException || e is System.InvalidCastException || e is System.OverflowException)
                        {
                             valueToSet = null;            
                        }
                }
                // Fields are refreshed and base.Value is set only when the converted value differs
                // from the stored one, so setting the same value twice has no effect.
                if ((_Value == null && valueToSet != null)|| (_Value != null  && !_Value.Equals(valueToSet)))
                    {
                        // DBNull also counts as null.
                        IsNull = valueToSet == null || valueToSet == DBNull.Value;
                        object _LastValue = _Value;
                        if (!IsNull)
                            _Value = valueToSet;
                        else
                            _Value = null;
                        if( ( ( _Value == null && _LastValue != null) || (_Value != null && _LastValue == null) || (_Value != null && !_Value.Equals(_LastValue)))) 
                        {
                            // This guard stops UpdateFields and the Value setter from calling each
                            // other recursively.
                            if (!IsInsideUpdateFields)
                            {
                                UpdateFields();
                            }
                            base.Value = valueToSet;
                        }
                    }
 				EndValueSet();
			}
		}

		/// <summary>
		/// This method will be called when the OwnerEditor is set. For FieldPacks
		/// under Editor control, this will happen when the pack is added to the
		/// FieldPacks collection. This means you will have access to the Editor
		/// and its Fields collection.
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
				this.RecreateFields();
				// NullString is cleared after the fields are recreated for the new editor.
				this.NullString = "";
			}
		}

		/// <summary>
		/// Recreate the Fields of the FieldPack
		/// </summary>
		protected virtual void RecreateFields()
		{
		}

		/// <summary>
		/// Sign char accessor, will be called by the Sign field
		/// </summary>
		public virtual char SignChar
		{
			get
			{
				return '\0';
			}
		}

		/// <summary>
		/// If numeric, positive, negative sign chars
		/// </summary>
		public virtual char[] SignChars
		{
			get
			{
				return null;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Computes a new value for the FieldPack, sets the Field that triggered the change to the
		/// new value AND sets the entire FieldPack with the new value. Returns <c>true</c> if the
		/// Field is valid with all other fields, and <c>false</c> otherwise.
		/// </summary>
		public override bool ComputeAndSetValueFromField(Field editedField, object value)
		{
			// A null pack has no numeric fields to combine, so the edit is rejected.
			if (Value == null) return false;
            decimal newValue = 0;

			Field f;  

			// compute Degrees portion first
			if (editedField is LatLongDegreeField)
				newValue = (int)value;
			else
			{
				f = GetField(LatLongDegreeField.FieldName);
				newValue = (int)f.Value;
			}

			// add minutes portion
			if (editedField is LatLongMinuteField)
				newValue += Convert.ToDecimal((int)value)/(decimal)60.0;
			else
			{
				f = GetField(LatLongMinuteField.FieldName);
				// Hidden fields come back as EmptyField and contribute nothing.
				if (f != this.EmptyField)
					newValue += Convert.ToDecimal((int)f.Value)/(decimal)60;
			}

			// add seconds portion
			if (editedField is LatLongSecondField)
				newValue += Convert.ToDecimal((int)value)/(decimal)3600.0;
			else
			{
				f = GetField(LatLongSecondField.FieldName);
				if (f != this.EmptyField)
					newValue += Convert.ToDecimal((int)f.Value)/(decimal)3600;
			}

			// add fractional part
			decimal divider;
			// The fraction field counts fractions of the last visible unit, so it is scaled back
			// to degrees. With DegMinSec and Precision 2, a fraction of 50 adds 50/3600/100
			// degrees.
			if (VisibleFields == LatLongEditor.VisibleFieldsMode.Deg) 
				divider = (decimal)1.0;
			else if (VisibleFields == LatLongEditor.VisibleFieldsMode.DegMin)
				divider = (decimal)60.0;
			else
				divider = (decimal)3600.0;
			
			if (editedField is LatLongPrecisionField)
				newValue += Convert.ToDecimal((int)value)/divider/(decimal)Math.Pow(10, Precision);
			else
			{
				f = GetField(LatLongPrecisionField.FieldName);
				if (f != this.EmptyField)
					newValue += Convert.ToDecimal((int)f.Value)/divider/(decimal)Math.Pow(10, Precision);
			}

			// add sign portion
			if (editedField is LatLongSignField)
				newValue *= (decimal)value;
			else
			{
				// The sign field holds +1 or -1 as a decimal, so the magnitude is built first and
				// the sign is applied last.
				LatLongSignField field = (LatLongSignField)GetField(LatLongSignField.LatLongSignFieldName);
				newValue *= (decimal)field.Value;
			}

            
            // The update bracket stops the Value setter from calling UpdateFields while this field
            // edit is in progress.
            BeginUpdateFields();
            // An out-of-range result is dropped. Neither the edited field nor Value changes, and
            // the method returns false.
            bool isValid = newValue >=  Convert.ToDecimal(MinValue) && newValue <= Convert.ToDecimal(MaxValue );
            if (isValid)
            {
                editedField.Value = value;
                this.Value = newValue;
            }
            EndUpdateFields();
			return isValid;
		}

		/// <summary>
		/// Updates the fields of the <c>LatitudeLongitudeFieldPack</c> based on the current
		/// value of the entire <c>LatitudeLongitudeFieldPack</c>.
		/// </summary>
		protected override void UpdateFields()
		{
			BeginUpdateFields();
			if (!IsNull)
			{
                decimal theValue = (decimal)Value;
				decimal absValue = Math.Abs(theValue);
				int degreePart = (int)absValue;
				// Minutes are rounded to Precision+3 places so a value such as 0.5 degrees gives
				// exactly 30 minutes instead of 29.999..., which would truncate to 29.
				decimal minutePart = Math.Round( (absValue - degreePart)*60, Precision+3);
				int wholeMinutes = (int)minutePart;
				// Seconds are rounded to Precision places before truncation. For example, 10.5
				// degrees gives degreePart 10, minutePart 30, secondPart 0.
				decimal secondPart = decimal.Round((minutePart - wholeMinutes)*60, Precision);
				int wholeSeconds = (int)secondPart;

				foreach(Field f in this)
				{
					if (f.Name == LatLongDegreeField.FieldName)
						f.Value = degreePart;
					else if (f.Name == LatLongMinuteField.FieldName)
						f.Value = wholeMinutes;
					else if (f.Name == LatLongSecondField.FieldName)
						f.Value = wholeSeconds;
					else if (f.Name == LatLongSignField.LatLongSignFieldName)
						f.Value = theValue == 0 ? (decimal)1 : (decimal)Math.Sign(theValue);
					else if (f.Name == LatLongPrecisionField.FieldName)
						if (VisibleFields == LatLongEditor.VisibleFieldsMode.Deg)
							f.Value = (int)((absValue-degreePart)*(decimal)(Math.Pow(10, ((LatLongPrecisionField)f).MaxChars)));
						else if (VisibleFields == LatLongEditor.VisibleFieldsMode.DegMin)
							f.Value = (int)((minutePart-wholeMinutes)*(decimal)(Math.Pow(10, ((LatLongPrecisionField)f).MaxChars)));
						else
							f.Value = (int)((secondPart-wholeSeconds)*(decimal)(Math.Pow(10, ((LatLongPrecisionField)f).MaxChars)));
				}
			}
			EndUpdateFields();
		}

		/// <summary>
		/// [en] Set FieldPack to default value
		/// [fr] Met le FieldPack à sa valeur par défaut
		/// </summary>
		public override void GoHome()
		{
			this.Value = ((decimal)0);
		}

		#endregion Methods
	}
}
