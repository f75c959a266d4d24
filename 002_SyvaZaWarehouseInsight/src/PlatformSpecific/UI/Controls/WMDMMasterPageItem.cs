/*
 * Data for one menu row: a title, an icon source and an integer Tag.
 */
namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls
{
    public class WMDMMasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public int Tag { get; set; }
    }
}
