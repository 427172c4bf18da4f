/*
 * Degree part of a latitude or longitude pack, a whole number from 0 to maxValue. maxValue itself
 * is allowed only when the pack's fractional degrees are zero. Each edit works out a whole degree
 * and hands it to OwnerFieldPack.ComputeAndSetValueFromField.
 */
using System;
using System.Drawing.Imaging;

namespace RenbeTra.SmartFieldPackEditor.LatitudeLongitude
{
	/// <summary>
	/// Summary description for LatLongDegreeField.
	/// </summary>
	public class LatLongDegreeField: NumericField
	{
    public static readonly string FieldName="LatLongDegreeField";

    /// <summary>
    /// Range 0 to maxValue, as many characters as maxValue has digits (2 for 90, 3 for 180).
    /// </summary>
    public LatLongDegreeField(int maxValue)
      : base(FieldName, maxValue.ToString().Length, 0, maxValue)
    {
    }

    /// <summary>
    /// Fraction of the absolute pack value, so -45.5 gives 0.5; anything below the pack's
    /// Resolution counts as zero. It needs a decimal Value and a LatLongFieldPack owner, or the
    /// casts throw.
    /// </summary>
    protected decimal FloatingValue {
      get {
	      decimal v = (decimal)OwnerFieldPack.Value;
	      int iValue = (int) v;
	      decimal floatingValue = Math.Abs(v) - Math.Abs(iValue);
	      if (floatingValue < ((LatLongFieldPack)OwnerFieldPack).Resolution)
		      floatingValue = decimal.Parse("0.0", System.Globalization.CultureInfo.InvariantCulture);
        return floatingValue;
      }
    }

    public override String Text
    {
      get
      {
	      if (EditionInProgress || !OwnerFieldPack.FixedWidth)
		      return base.Text;

	      // With MaxChars 3, the format "{0:000}" turns 7 into "007".
	      string formatString = new String('0' , MaxChars);
	      formatString = "{0:" + formatString + "}";			
	      return String.Format(formatString , Value);
      }
    }

    public override void Increment()
    {
	    int iValue = ValueCurrentlyInEdition;
	    decimal floatingValue = FloatingValue;

      iValue++;

      // With MaxValue 90, a result of 90 stays only when the fraction is zero and otherwise wraps
      // to 0; a result of 91 always wraps.
      if (iValue >= MaxValue)
        if (floatingValue != decimal.Parse("0.0", System.Globalization.CultureInfo.InvariantCulture) || iValue > MaxValue)
          iValue = 0;

      OwnerFieldPack.ComputeAndSetValueFromField(this , iValue);
    }

    public override void Decrement()
    {
	    decimal v = (decimal)OwnerFieldPack.Value;
	    int iValue;
	    decimal floatingValue = FloatingValue;

	    // Works from the pack value, not the edit buffer. From 0.5 with MaxValue 90 it wraps to
	    // 89, and from 0 it wraps to 90.
	    iValue = (int) Math.Abs(v) - 1;
	    
	    if (iValue == -1)
		    if (floatingValue != decimal.Parse("0.0", System.Globalization.CultureInfo.InvariantCulture))
			    iValue = MaxValue - 1;
		    else
			    iValue = MaxValue;

	    OwnerFieldPack.ComputeAndSetValueFromField(this , iValue);
    }

    public override void GoEnd()
    {
      decimal floatingValue = FloatingValue;
      int iValue;

	    if (floatingValue == decimal.Parse("0.0", System.Globalization.CultureInfo.InvariantCulture))
        iValue = MaxValue;
      else
        iValue = MaxValue - 1;

      OwnerFieldPack.ComputeAndSetValueFromField(this , iValue);
    }

    protected override void CommitChanges()
    {
	    decimal floatingValue = FloatingValue;			
	    int iValue = ValueCurrentlyInEdition;
	    int maxValue;

	    if (floatingValue == decimal.Parse("0.0", System.Globalization.CultureInfo.InvariantCulture))
		    maxValue = MaxValue;
	    else
		    maxValue = MaxValue - 1;

	    // A typed value above the allowed maximum is clamped before the pack is updated, and only
	    // then does the base commit run.
	    if (iValue > maxValue)
		    iValue = maxValue;

	    OwnerFieldPack.ComputeAndSetValueFromField(this , iValue);
	
	    base.CommitChanges();						
    }
	}
}
