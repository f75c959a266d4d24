/*
 * Shared palette of static Color fields for the UI. They are grouped as general colors, panel and
 * bar backgrounds, and data grid colors. Several roles reuse the same hex value, so each can be
 * changed on its own. The fields are public and not readonly, so code can reassign them at
 * runtime. Any change then affects only colors read after that point.
 */
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects
{
    public class ColorCollections
    {
        public ColorCollections()
        {
            
        }

        public static Color LightGrey = Color.FromRgb(240,240,240);
        public static Color DarkGrey = Color.FromRgb(128, 128, 128);
        public static Color Blue = Color.Blue;
        public static Color LightBlue = Color.FromHex("#1aa1d6");
        public static Color Black = Color.Black;
        public static Color White = Color.White;
        /// <summary>
        /// The alpha argument of 128 on the 0–255 scale makes this color about half transparent.
        /// </summary>
        public static Color LightBrown = Color.FromRgba(180, 130, 80, 128);

        public static Color MenuBarColor = Color.FromRgb(26, 161, 214);

        public static Color ButtonBG = Color.FromHex("2196F3");
        public static Color PanelBorder = Color.FromHex("2196F3");
        public static Color TitleBarBG = Color.FromHex("2196F3");
        public static Color MenuBG = Color.White;
        public static Color StatusBarBG = Color.FromRgb(240, 240, 240);
        public static Color HeaderPanelBG = Color.FromHex("#d6eaf8");
        public static Color FooterPanelBG = Color.FromHex("#d6eaf8");
        public static Color ActivityIndicator = Color.FromHex("#f68822");
        public static Color SelectionColor = Color.FromHex("2196F3");

        public static Color GridHeaderBackgroundColor = Color.FromRgb(240, 240, 240);
        public static Color GridHeaderForegroundColor = Color.FromRgb(0, 0, 0);
        public static Color GridCellForegroundColor = Color.FromRgb(0, 0, 0);
        public static Color GridSelectionBackgroundColor = Color.FromRgb(42, 159, 214);
    }
}
