/*
 * Edits the AM/PM part of a date-time value by moving the owner pack's DateTime by twelve hours.
 * The field stores nothing itself: every change is read from and written to OwnerFieldPack.Value.
 * Increment and Decrement toggle between the halves, and GoHome and GoEnd force AM or PM. Key
 * presses and enumerated choices reduce to those moves.
 */
using Support;
using RenbeTra.SmartFieldPackEditor;
using System;
using System.Globalization;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
  public class AmPmField : SpecialDateTimeField, IEnumeratedField
  {
    public static readonly string FieldName = StringTable.GetString(5193);

    public AmPmField(string customFormat)
      : base(AmPmField.FieldName, customFormat)
    {
    }

    public override void Increment()
    {
      // Hours 0–11 move forward twelve hours and hours 12–23 move back, so 09:30 becomes 21:30 and
      // 21:30 becomes 09:30. The date does not change.
      DateTime dateTime = (DateTime) this.OwnerFieldPack.Value;
      if (dateTime.Hour < 12)
        this.OwnerFieldPack.Value = dateTime.AddHours(12.0);
      else
        this.OwnerFieldPack.Value = dateTime.AddHours(-12.0);
    }

    /// <summary>
    /// With only two states, stepping down is the same toggle as stepping up.
    /// </summary>
    public override void Decrement() => this.Increment();

    public override void GoHome()
    {
      DateTime dateTime = (DateTime) this.OwnerFieldPack.Value;
      // An AM value is left as it is, and a PM value moves back twelve hours.
      if (dateTime.Hour < 12)
        return;
      this.OwnerFieldPack.Value = dateTime.AddHours(-12.0);
    }

    public override void GoEnd()
    {
      DateTime dateTime = (DateTime) this.OwnerFieldPack.Value;
      // A PM value is left as it is, and an AM value moves forward twelve hours.
      if (dateTime.Hour >= 12)
        return;
      this.OwnerFieldPack.Value = dateTime.AddHours(12.0);
    }

    public override bool IsValidChar(char c)
    {
      CultureInfo cultureInfo = (this.OwnerFieldPack as DateTimeFieldPack).CultureInfo;
      char amDesignator = cultureInfo.DateTimeFormat.AMDesignator[0];
      char pmDesignator = cultureInfo.DateTimeFormat.PMDesignator[0];
      // The typed char and the first letter of each designator are all lowered, so 'a' and 'A'
      // match. Only the first character of each designator is checked.
      c = char.ToLower(c);
      return char.ToLower(amDesignator) == c || char.ToLower(pmDesignator) == c;
    }

    public override void OnKeyPress(KeyPressEventArgs e, out bool outOfEdition)
    {
      // This is set to true whatever key was pressed.
      outOfEdition = true;
      CultureInfo cultureInfo = (this.OwnerFieldPack as DateTimeFieldPack).CultureInfo;
      char amDesignator = cultureInfo.DateTimeFormat.AMDesignator[0];
      char pmDesignator = cultureInfo.DateTimeFormat.PMDesignator[0];
      char ch = ((string) this.Value)[0];
      // It toggles only when the key names the other half. The shown text's first char must equal
      // one designator's first char exactly, and the key must match the other designator as is or
      // lowered. Typing the half already shown changes nothing.
      if (ch.Equals(amDesignator) && (e.KeyChar == pmDesignator || e.KeyChar == char.ToLower(pmDesignator)) || ch.Equals(pmDesignator) && (e.KeyChar == amDesignator || e.KeyChar == char.ToLower(amDesignator)))
        this.Increment();
    }

    /// <summary>
    /// The culture's AM and PM designators, from which typing a prefix picks one.
    /// </summary>
    public string[] GetValues()
    {
      CultureInfo cultureInfo = (this.OwnerFieldPack as DateTimeFieldPack).CultureInfo;
      return new string[2]{ cultureInfo.DateTimeFormat.AMDesignator, cultureInfo.DateTimeFormat.PMDesignator };
    }

    public void SetEnumeratedValue(string value)
    {
      // Any string other than the exact AM designator, including null, selects PM.
      if (value == (this.OwnerFieldPack as DateTimeFieldPack).CultureInfo.DateTimeFormat.AMDesignator)
        this.GoHome();
      else
        this.GoEnd();
    }
  }
}
