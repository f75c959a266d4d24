/*
 * An empty class with a constructor and no members.
 */
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects
{
    public class WMDMDataGridStyle
    {
        public WMDMDataGridStyle()
        {
        }
    }
}
