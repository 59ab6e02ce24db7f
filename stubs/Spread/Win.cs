// Stand-in for FarPoint Spread written for this project (from the project's callers, not the vendor's code).
// Namespace FarPoint.Win: the picture wrapper and the two enums GridWidget uses.
using System.Drawing;

namespace FarPoint.Win
{
    /// <summary>Wraps an image; MultiOptionCellType shows it as the cell background.</summary>
    public class Picture
    {
        public Picture(Image image) { Image = image; }
        public Image Image { get; private set; }
    }

    /// <summary>Placement of a button cell's text against its picture (the project's spelling).</summary>
    public enum ButtonTextAlign { TextBottomPictureTop }

    /// <summary>Layout of a MultiOptionCellType's radio buttons.</summary>
    public enum RadioOrientation { Horizontal, Vertical }
}
