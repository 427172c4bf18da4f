namespace RenbeTra.SmartFieldPackEditor.IpAddressPack
{
	/// <summary>
	/// One numeric segment (octet) of an IPv4 address, 0 to 255, named NumericFieldName plus its
	/// number 1 to 4.
	/// </summary>
	public class FieldNames : NumericField
	{
		public static readonly string NumericFieldName = "RenbeTra.SmartFieldEditor.Specific.IpAddress.Segment";
		public static readonly string SegmentPrefix = NumericFieldName;

		public FieldNames(int segmentNumber)
			: base(NumericFieldName + segmentNumber, 3, 0, 255)
		{
		}
	}
}
