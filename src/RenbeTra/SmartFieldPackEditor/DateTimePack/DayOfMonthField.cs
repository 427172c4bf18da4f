/*
 * Day-of-month field of a date field pack. Its range starts at 1 and ends at the number of days in
 * the owner's current month. That range is recomputed when an owner is assigned and each time the
 * owner raises ValueChanged. A format starting with '%' shows the bare number; any other format
 * pads to two digits.
 */
using System;
using System.Drawing;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	public class DayOfMonthField : DateTimeField
	{
		// For look up control purpose mainly
		public static readonly string FieldName = "DayOfMonth";

		#region Creation / Destruction

		public DayOfMonthField(string customFormat)
			: base(FieldName, customFormat, 2)
		{
		}

		#endregion

		private void UpdateRange()
		{
			MinValue = 1;

			// MaxValue keeps its previous bound when there is no owner or the owner has no value.
			// For a February in a leap year DaysInMonth gives 29, so 30 becomes out of range.
			if (OwnerFieldPack != null)
			{
				if (OwnerFieldPack.Value != null)
				{
					DateTime val = (DateTime)OwnerFieldPack.Value;
					MaxValue = DateTime.DaysInMonth(val.Year, val.Month);
				}
			}
		}

		public override FieldPack OwnerFieldPack
		{
			get
			{
				return base.OwnerFieldPack;
			}
			set
			{
				// The handler is removed from the old owner first, so a pack this field has left
				// can no longer reset its range.
				if (OwnerFieldPack != null)
					OwnerFieldPack.ValueChanged -= new EventHandler(owner_ValueChanged);
				base.OwnerFieldPack = value;

				UpdateRange();

				OwnerFieldPack.ValueChanged += new EventHandler(owner_ValueChanged);
			}
		}

		private void owner_ValueChanged(object sender, EventArgs e)
		{
			UpdateRange();
		}

		public override Size GetSize(Graphics graphics)
		{
			// Only fixed-width '%' formats use a cached size. It is measured once from "99", the
			// widest text, so the field keeps its width as the value changes.
			if (!OwnerFieldPack.FixedWidth || CustomFormat[0] != '%')
				return base.GetSize(graphics);

			if (MaxSize == Size.Empty)
			{
				if (CustomFormat[0] == '%')
					MaxSize = GetSize(graphics, "99");
			}

			return MaxSize;
		}

		#region Interface - overrided virtual properties

		public override RenbeTra.SmartFieldPackEditor.Field.TextAlignments TextAlignment
		{
			get
			{
				if (OwnerFieldPack.FixedWidth)
				{
					if (CustomFormat[0] == '%')
						return TextAlignments.Right;
				}

				return base.TextAlignment;
			}
		}

		#endregion

		#region Interface - overrided virtual methods

		public override string GetText(object value)
		{
			// For example, 7 gives "07" with a padded format and "7" with '%'. Values of 10 and
			// above are never padded.
			if (CustomFormat[0] == '%' || (int)value >= 10)
				return value.ToString();

			return string.Format("0{0}", value);
		}

		#endregion

		#region Interface - overrided virtual properties

		public override string Text
		{
			get
			{
				// During editing the raw typed text is shown instead of the formatted value.
				if (EditionInProgress)
					return base.Text;

				return GetText(Value);
			}
		}

		#endregion
	}
}
