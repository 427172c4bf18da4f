/*
 * Builds a longitude pack by rebuilding its fields in a fixed order. RecreateFields adds the sign,
 * then degrees up to 180, then minutes and seconds as VisibleFields allows, then a precision field
 * when Precision is positive, and last a closing static field chosen by the mode. It also sets the
 * value range and the resolution. SignChar maps the value to 'E' or 'W'.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.LatitudeLongitude
{
#pragma warning disable 1591 // missing comment

	/// <summary>Field pack for longitude values.</summary>
	public class LongitudeFieldPack : LatLongFieldPack
	{
		/// <summary>The name of the longitude field pack.</summary>
		public static readonly string FieldPackName = "Longitude";
		/// <summary>Constructor.</summary>
		public LongitudeFieldPack(LatLongEditor.VisibleFieldsMode visibleFields, int precision)
			: base( visibleFields, precision )
		{
			Name = FieldPackName;
		}

		/// <summary>Recreates the fields.</summary>
		protected override void RecreateFields()
		{
			// OwnerEditor is null until the pack is attached to an editor, so BeginUpdate and
			// EndUpdate run only as a pair.
			if( OwnerEditor != null )
			{
				OwnerEditor.BeginUpdate();
			}

			// Clearing first means that calling this again replaces the fields instead of adding
			// them twice.
			ClearFields();

			// Longitude range: −180.0 to 180.0.
			MinValue = new decimal(1800,0,0,true,1);
			MaxValue = new decimal(1800,0,0,false,1);


			AddField(new LatLongSignField());
			AddField(new LatLongDegreeField(180));
			if( VisibleFields != LatLongEditor.VisibleFieldsMode.Deg )
			{
				AddField( new StaticField(Support.StringTable.GetString(193)) );
				AddField( new LatLongMinuteField() );
				if( VisibleFields == LatLongEditor.VisibleFieldsMode.DegMinSec )
				{
					AddField( new StaticField(Support.StringTable.GetString(198)) );
					AddField( new LatLongSecondField() );
				}
			}

			if( Precision > 0 )
			{
				AddField(new StaticField(Support.StringTable.GetString(203)));
				AddField( new LatLongPrecisionField(Precision) );
				// Each decimal place of precision divides the step by ten; for example, Precision
				// 2 makes it one hundredth of the value set in the else branch.
				Resolution = new Decimal(-1564009358, -1567373449, 150583, false, 28) / (Decimal)Math.Pow(10, Precision);
			}
			else
			{
				Resolution = new Decimal(-1564009358, -1567373449, 150583, false, 28);
			}

			// The closing static field follows the last unit shown, and it reuses the string-table
			// entry that comes after that unit in the longer modes.
			if( VisibleFields == LatLongEditor.VisibleFieldsMode.Deg )
			{
				AddField( new StaticField(Support.StringTable.GetString(193)) );
			}
			else if( VisibleFields == LatLongEditor.VisibleFieldsMode.DegMin )
			{
				AddField( new StaticField(Support.StringTable.GetString(198)) );
			}
			else
			{
				AddField( new StaticField(Support.StringTable.GetString(206)) );
			}


			// Runs only after every field has been added, so it works on the complete list.
			UpdateFields();

			if( OwnerEditor != null )
			{
				// Layout is recalculated before EndUpdate ends the update.
				OwnerEditor.RecalcLayout();
				OwnerEditor.EndUpdate();
			}
		}

		/// <summary>
		/// Shared by every instance, with east listed first.
		/// </summary>
		private static char [] signChars = new char [] { 'E', 'W' };

		/// <summary>Returns the relevant sign character, based on the current value.</summary>
		public override char SignChar
		{
			get
			{
				// Zero counts as east.
				if( (decimal)Value >= new decimal(0,0,0,false,1) )
					return 'E';
				else
					return 'W';
			}
		}

		/// <summary>Returns the sign characters, used by the configured geographic system.</summary>
		public override char [] SignChars
		{
			get
			{
				return signChars;
			}
		}
	}
#pragma warning restore 1591 // missing comment
}
