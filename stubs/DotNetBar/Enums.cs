// Stand-in for the DevComponents DotNetBar enumerations and colour schemes the console names
// (eDotNetBarStyle, eColorSchemePart, eOffice2007ColorScheme, ...), with the values it uses.
using System.Drawing;

namespace DevComponents.DotNetBar
{
    // The stand-in draws one look; the style enums only carry the values the console names.
    public enum eDotNetBarStyle { Office2007 }
    public enum ePopupAnimation { SystemDefault }
    public enum eTooltipColor { Default, Gray }
    public enum eItemAlignment { Near, Far }
    public enum eHorizontalItemsAlignment { Left, Center }
    public enum eVerticalItemsAlignment { Top, Middle }
    public enum eButtonStyle { Default, ImageAndText }
    public enum eBorderType { None, SingleLine }
    public enum eStyleBorderType { None, Solid }
    public enum eCornerType { Square, Rounded }
    public enum eStyleTextAlignment { Near }
    public enum eBackgroundImagePosition { TopLeft, TopRight }
    public enum eTipPosition { Left, Right, Top, Bottom }

    /// <summary>Named colours of the current scheme; ColorScheme maps each to a colour.</summary>
    public enum eColorSchemePart { None, PanelBackground, PanelBackground2, PanelBorder, PanelText, BarDockedBorder }

    /// <summary>Colours for the scheme parts (Office 2007 blue look).</summary>
    public class ColorScheme
    {
        public Color ItemDesignTimeBorder { get; set; }

        public Color GetColor(eColorSchemePart part)
        {
            switch (part)
            {
                case eColorSchemePart.PanelBackground: return Color.FromArgb(227, 239, 255);
                case eColorSchemePart.PanelBackground2: return Color.FromArgb(175, 210, 255);
                case eColorSchemePart.PanelBorder: return Color.FromArgb(101, 147, 207);
                case eColorSchemePart.BarDockedBorder: return Color.FromArgb(101, 147, 207);
                case eColorSchemePart.PanelText: return Color.FromArgb(21, 66, 139);
                default: return Color.Empty;
            }
        }

        internal static readonly ColorScheme Default = new ColorScheme();
    }
}

namespace DevComponents.DotNetBar.Rendering
{
    /// <summary>Colour schemes of the 2007 look.</summary>
    public enum eOffice2007ColorScheme { Blue, Black, Silver }
}

namespace DevComponents.Tree.Adapters
{
    // The console names this namespace in a using directive only; a namespace needs one public type
    // to exist for another assembly.
    public static class NamespaceMarker { }
}
