/*
 * Android layout resource IDs for the Tabbar and Toolbar layouts, as constants.
 */
namespace SyvaZa.WarehouseInsight.Droid
{
    public partial class Resource
    {
        public class Layout
        {
            public const int Tabbar = 2131427328;

            public const int Toolbar = 2131427329;
        }
    }
}
