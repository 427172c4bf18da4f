/*
 * Holds an IPv4 address as a boxed uint shown as four numeric segment fields separated by "."
 * static fields. Assigning OwnerEditor rebuilds those fields; setting Value splits the address
 * into segments through UpdateFields, and editing a segment repacks all four through
 * ComputeAndSetValueFromField. Only int or uint values are kept; anything else, including null and
 * DBNull, empties the pack.
 */
namespace RenbeTra.SmartFieldPackEditor.IpAddressPack
{
	using System;
	using Support;

	public class IpAddrSegmentFieldPack : FieldPack
	{
		public static readonly string FieldPackName = "RenbeTra.SmartFieldEditor.Specific.IpAddress.1";

		public IpAddrSegmentFieldPack()
		{
			PreviousValue = 0;
			Name = FieldPackName;
		}

		public override FieldPackEditor OwnerEditor
		{
			get 
			{
				return base.OwnerEditor;
			}

			set
			{
				base.OwnerEditor = value;
				Initialize();
			}
		}

		private void Initialize()
		{
			if (OwnerEditor != null)
				OwnerEditor.BeginUpdate();
			
			// Clearing first keeps a second editor assignment from adding a second set of fields.
			ClearFields();

			// Add the fields
			AddField(new FieldNames(1));
			AddField(new StaticField("."));
			AddField(new FieldNames(2));
			AddField(new StaticField("."));
			AddField(new FieldNames(3));
			AddField(new StaticField("."));
			AddField(new FieldNames(4));
			UpdateFields();

			if (OwnerEditor != null)
				OwnerEditor.EndUpdate();
		}

		protected override void UpdateFields()
		{
			BeginUpdateFields();
			if (!IsNull)
			{			
				uint val = (uint)_Value;
				foreach (Field f in this)
				{
					if (f.Name == FieldNames.NumericFieldName + "1")
					{
						// Segment 1 is the most significant byte: 0xC0A80001 yields 192, 168, 0
						// and 1; a byte outside a segment's range leaves that field unchanged.
						int i = (int)((val & 0xFF000000) >> 24);
						if (i >= ((NumericField)f).MinValue && i <= ((NumericField)f).MaxValue)
							f.Value = i;
					}
					else if (f.Name == FieldNames.NumericFieldName + "2")
					{
						int i = (int)(val & 0x00FF0000) >> 16;
						if (i >= ((NumericField)f).MinValue && i <= ((NumericField)f).MaxValue)
							f.Value = i;						
					}
					else if (f.Name == FieldNames.NumericFieldName + "3")
					{
						int i = (int)(val & 0x0000FF00) >> 8;
						if (i >= ((NumericField)f).MinValue && i <= ((NumericField)f).MaxValue)
							f.Value = i;
					}
					else if (f.Name == FieldNames.NumericFieldName + "4")
					{
						int i = (int)(val & 0x000000FF);
						if (i >= ((NumericField)f).MinValue && i <= ((NumericField)f).MaxValue)
							f.Value = i;
					}
				}
			}
			EndUpdateFields();
		}

		public override object Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				this.BeginValueSet();
				// A boxed int never equals the stored boxed uint, so an int always enters here;
				// the later checks compare the converted value with the old one.
				if ((this._Value == null && value != null) || (this._Value != null && !this._Value.Equals(value)))
				{
					object oldValue = this._Value;
					bool valueIsIpAddress = !(value == null || value == DBNull.Value || (value.GetType() != typeof(int) && value.GetType() != typeof(uint)));

					if (valueIsIpAddress)
					{
						// A negative int makes Convert.ToUInt32 throw OverflowException.
						this._Value = Convert.ToUInt32(value);
						IsNull = false;
					}	
					else
					{
						this.ResetEmptyFieldPack();
						this._Value = null;
						IsNull = true;
					}
					if (IsNull || ( this._Value != null && ( oldValue == null || !this._Value.Equals(oldValue))))
						this.UpdateFields();
					if ((this._Value == null && oldValue != null) || ( this._Value != null && ( oldValue == null || !this._Value.Equals(oldValue))))
						base.Value = this._Value;
				}
				this.EndValueSet();
			}
		}

		public override void GoHome()
		{
			// Leaves the empty state with address 0, every segment zero.
			this.Value = 0;
		}


		public override bool ComputeAndSetValueFromField(Field editedField, object value)
		{
			// An empty pack ignores segment edits and reports false.
			if (Value == null)
				return false;

			uint result = 0;
			foreach (Field field in this)
			{
				if (field is NumericField)
				{
					int fieldValue = 0;
					// The edited field contributes its new value and the others their current
					// ones; segments 10, 0, 0, 2 pack to 0x0A000002.
					if (field == editedField)
						fieldValue = (int)value;
					else
						fieldValue = (int)field.Value;
					if (field.Name.Equals(FieldNames.NumericFieldName + "1"))
						result += (uint)(fieldValue << 24);
					else if (field.Name.Equals(FieldNames.NumericFieldName + "2"))
						result += (uint)(fieldValue << 16);
					else if (field.Name.Equals(FieldNames.NumericFieldName + "3"))
						result += (uint)(fieldValue << 8);
					else if (field.Name.Equals(FieldNames.NumericFieldName + "4"))
						result += (uint)fieldValue;
				}
			}

			this.Value = result;
			return true;
		}

		private object _Value;
	}
}
