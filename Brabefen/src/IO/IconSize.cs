using System.Drawing;

namespace Brabefen.IO
{
    /// <summary>
    /// Size of an Icon
    /// </summary>
    public enum IconSize { Large, Small }
}
