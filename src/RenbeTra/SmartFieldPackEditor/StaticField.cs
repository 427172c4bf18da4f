using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RenbeTra.SmartFieldPackEditor
{
	/// <summary>
	/// Displays an unselectable string in a field.
	/// </summary>
	public class StaticField : Field {
		/// <summary>The name of this field</summary>
		public static readonly string StaticFieldName = "StaticField";

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="staticString">String to display</param>
		public StaticField(string staticString) {
			Name = StaticFieldName;
			Value = staticString;
			// Static fields are skipped when moving the selection between fields.
			Selectable = false;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="staticString">String to display</param>
		/// <param name="fieldName">Name of the static field.</param>
		public StaticField(string staticString, string fieldName) {
			Name = fieldName;
			Value = staticString;
			Selectable = false;
		}

		/// <summary>
		/// ReadOnly is inherently true;
		/// </summary>
		public override bool ReadOnly { 
			get { return true; } 
			set {} 
		}
    public override void Draw(Graphics graphics , Rectangle rect, bool selected)
    {
      Color fc;

      // The disabled colour is used when either the pack or the whole editor is disabled.
      if (!OwnerFieldPack.Enabled || !OwnerFieldPack.OwnerEditor.Enabled)
        fc = OwnerFieldPack.OwnerEditor.DisabledForeColor;
      else
        fc = ForeColor;

      // Mirror the rectangle first so the text lands on the correct side in right-to-left layout.
      Rectangle r = TranformRectIfRTL(rect);

      Win32Calls.DrawText(graphics , Text , ref r , OwnerFieldPack.Font, 
        fc , Win32Calls.DT_CENTER | Win32Calls.DT_VCENTER | 
        Win32Calls.DT_SINGLELINE |
        (OwnerFieldPack.OwnerEditor.IsRightToLeft ? Win32Calls.DT_RTLREADING : 0)
      );

      // A dotted line under the field marks it as selected, since the text itself is not
      // highlighted.
      if (selected)
      {
	      // This pen is created on every selected draw and disposed after it.
	      Pen pen = new Pen(SystemColors.ControlText);
	      pen.DashStyle = DashStyle.Dot;
		    graphics.DrawLine(pen, 
			    rect.Left, rect.Bottom, rect.Right + 1, rect.Bottom);
	      pen.Dispose();
      }
    }
	}

}
