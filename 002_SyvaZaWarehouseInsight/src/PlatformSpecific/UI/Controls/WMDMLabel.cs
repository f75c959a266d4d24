/*
 * A bold, black Label whose font size comes from the configured default label size. The second
 * constructor also sets the text.
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable;

using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls
{
    public class WMDMLabel: Label
    {
        public WMDMLabel()
        {
            FontAttributes = FontAttributes.Bold;
            TextColor = Color.Black;
            FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the styling is applied before Text is set.
        /// </summary>
        public WMDMLabel(string text): this()
        {
            Text = text;
        }
    }
}
