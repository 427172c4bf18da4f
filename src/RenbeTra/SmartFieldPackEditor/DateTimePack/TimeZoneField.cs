/*
 * Shows the owning date-time pack's whole value, formatted with this field's custom format and the
 * pack's culture.
 */
using System;
using System.Windows.Forms;
using RenbeTra.SmartFieldPackEditor;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	public class TimeZoneField: SpecialDateTimeField
	{
		public static readonly string	FieldName = "timeZone";
	
		public TimeZoneField(string customFormat): base(FieldName, customFormat)
		{
		}

		public override string Text
		{
			get 
			{
				// Unboxing throws if the pack's value is null or not a DateTime.
				DateTime val = (DateTime)OwnerFieldPack.Value;
				return val.ToString(CustomFormat, ((DateTimeFieldPack)OwnerFieldPack).CultureInfo);
			}
		}
	}
}
