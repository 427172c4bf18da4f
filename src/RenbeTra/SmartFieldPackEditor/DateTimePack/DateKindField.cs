/*
 * Shows the Kind of the owner's DateTime as unselectable text. Unspecified shows empty, Utc shows
 * one table string, and any other kind formats the value with a table format in the owner pack's
 * culture.
 */
using Support;
using RenbeTra.SmartFieldPackEditor;
using System;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
  public class DateKindField : SpecialDateTimeField
  {
    public static readonly string FieldName = StringTable.GetString(5036);

    public DateKindField(string customFormat)
      : base(DateKindField.FieldName, customFormat)
    {
    }

    public override bool Selectable
    {
      // It always reports false and ignores assignment.
      get => false;
      set
      {
      }
    }

    public override string Text
    {
      get
      {
        DateTime dateTime = (DateTime) this.OwnerFieldPack.Value;
        if (dateTime.Kind == DateTimeKind.Unspecified)
          return "";
        return dateTime.Kind == DateTimeKind.Utc ? StringTable.GetString(5033) : dateTime.ToString(StringTable.GetString(3126), ((DateTimeFieldPack) this.OwnerFieldPack).CultureInfo);
      }
    }
  }
}
