/*
 * Holds one static font size value, Normal, set to 17.
 */
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects
{
    public class FontCollections
    {
        public FontCollections()
        {
            
        }

        public static int Normal = 17;
    }
}
