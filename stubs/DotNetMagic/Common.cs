// Stand-in for Crownwood.DotNetMagic written for this project: shared enums and the Office extender.
using System.ComponentModel;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Common
{
    /// <summary>Theme selector; the stand-in draws the plain WinForms look for every value.</summary>
    public enum VisualStyle { IDE, Office2003 }

    public enum LayoutDirection { Horizontal }
}

namespace Crownwood.DotNetMagic.Controls
{
    public enum Office2003Color { Default, Normal, Window }

    /// <summary>Office 2003 colouring extender; accepted without effect.</summary>
    public class OfficeExtender : Component
    {
        public OfficeExtender(IContainer container)
        {
            if (container != null)
                container.Add(this);
        }

        public void SetOffice2003BackColor(Control control, Office2003Color color) { }
    }
}
