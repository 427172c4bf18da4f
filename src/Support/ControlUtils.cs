/*
 * Static helpers for controls plus two small holder types. DrawThreeDBorder draws a two-pixel
 * border with four system pens. GetTypeByName resolves a type name, and ComputeXorHash combines
 * string hashes. ObjectPair holds two objects. NullableBoolean adds an unset state that throws
 * when read.
 */
using RenbeTra.SmartFieldPackEditor;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Support
{
  internal class ControlUtils
  {


    public ControlUtils()
    {
      
    }

    public static void DrawThreeDBorder(System.Drawing.Graphics graphics, Rectangle bounds)
    {
            // The outer ring is light-light on the left and bottom and dark on the top and right.
            // The inner ring, one pixel in, uses light and dark-dark. Right and Bottom lie just
            // outside the rectangle, which is why -1 and -2 are used.
            graphics.DrawLine(SystemPens.ControlLightLight, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom - 1);
            graphics.DrawLine(SystemPens.ControlLightLight, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
            graphics.DrawLine(SystemPens.ControlLight, bounds.Left + 1, bounds.Top + 1, bounds.Left + 1, bounds.Bottom - 3);
            graphics.DrawLine(SystemPens.ControlLight, bounds.Left + 1, bounds.Bottom - 2, bounds.Right - 2, bounds.Bottom - 2);
            graphics.DrawLine(SystemPens.ControlDark, bounds.Left + 1, bounds.Top, bounds.Right - 1, bounds.Top);
            graphics.DrawLine(SystemPens.ControlDark, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 2);
            graphics.DrawLine(SystemPens.ControlDarkDark, bounds.Left + 2, bounds.Top + 1, bounds.Right - 2, bounds.Top + 1);
            graphics.DrawLine(SystemPens.ControlDarkDark, bounds.Right - 2, bounds.Top + 1, bounds.Right - 2, bounds.Bottom - 3);
    }

    public static Type GetTypeByName(
      string typeName,
      Type referenceType)
    {
            // A null or empty name returns null instead of being looked up.
            if (typeName == null || typeName.Length == 0)
                return null;
            Type type = Type.GetType(typeName);
            if ((object) type != null)
                return type;
            // If Type.GetType fails, everything from the first comma on is dropped, so "A.B, Lib"
            // becomes "A.B". That name is then looked up in referenceType's assembly, which
            // returns null when it finds nothing.
            int commaIndex = typeName.IndexOf(',');
            if (commaIndex != -1)
                typeName = typeName.Substring(0, commaIndex);
            return referenceType.Assembly.GetType(typeName);
    }

    public static int ComputeXorHash(
      string[] values)
    {
            int hash = 0;
            // XOR ignores order, so the same strings in any order give the same hash. A string
            // that appears twice cancels itself out, and an empty array gives 0.
            foreach (string value in values)
                hash ^= value.GetHashCode();
            return hash;
    }

    public static ControlStyles DoubleBufferStyle
    {
      get => ControlStyles.OptimizedDoubleBuffer;
    }

    internal class ObjectPair
    {
      private object first;
      private object second;

      public ObjectPair(object first, object second)
      {
                this.second = second;
                this.first = first;
      }

      public object First => this.first;

      public object Second => this.second;
    }

    internal class NullableBoolean
    {
      private bool value;
      private bool isUnset;

      /// <summary>
      /// A new instance starts unset.
      /// </summary>
      public NullableBoolean() => this.isUnset = true;

      public NullableBoolean(bool value)
      {
                this.isUnset = false;
                this.value = value;
      }

      public bool Value
      {
        get
        {
          // Reading the value while unset throws NullReferenceException.
          if (this.isUnset)
            throw new NullReferenceException(StringTable.GetString(5136));
          return this.value;
        }
        set
        {
          // Any assignment clears the unset state.
          this.isUnset = false;
          this.value = value;
        }
      }

      public bool IsUnset
      {
        get => this.isUnset;
        // Setting this to false without assigning a value exposes the last stored bool, which is
        // false if none was ever stored.
        set => this.isUnset = value;
      }
    }
  }
}
