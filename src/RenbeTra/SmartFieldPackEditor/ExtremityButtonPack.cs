/*
 * Lays out the pack's fields from right to left against the right edge of the area it is given,
 * shrinking that area after each field. The span the fields cover becomes the pack's own
 * rectangle, and Draw paints each field there.
 */
using System.Drawing;
namespace RenbeTra.SmartFieldPackEditor
{
	/// <summary>
	/// An anchored FieldPack that lays out its fields from the right edge
	/// of the available area.
	/// </summary>
	public class ExtremityButtonPack : FieldPack {
		public static readonly string FieldPackName = "ExtremityButtonPack";
		public ExtremityButtonPack() {
			this.Anchored = true;
			this.IsValued = false;
			this.Name = FieldPackName;
		}

    public override void RepositionFields(Graphics graphics , Rectangle availableRect)
    {
	    Rectangle r = availableRect;

      foreach (Field f in this)
      {
			Size sz = f.GetSize(graphics);

			if (sz.Width > 0)
			{
				  // With a right edge of 200 and widths 16 then 20, the first field goes at x 184
				  // and the second at x 164, which leaves the pack rectangle at x 164 with width
				  // 36. Zero-width fields take no space.
				  f.CurrentlyDisplayedAtRect = new Rectangle(availableRect.Right - sz.Width , 0 , sz.Width , sz.Height);

          availableRect =  
            new Rectangle(availableRect.Left , availableRect.Top , 
                          availableRect.Width - sz.Width , availableRect.Height);
        }
      }

      CurrentlyDisplayedAtRect = new Rectangle(availableRect.Right, availableRect.Top, 
        r.Right - availableRect.Right, availableRect.Height);
    }

    public override void Draw(Graphics graphics)
    {
      // Call the field's redraw method
      foreach (Field f in this)
      {
        if (CurrentlyDisplayedAtRect.Width > 0) {
          f.Draw(graphics, f.CurrentlyDisplayedAtRect, 
                          (f == OwnerEditor.SelectedField && OwnerEditor.Focused));
        }
      }
    }
	}
}
