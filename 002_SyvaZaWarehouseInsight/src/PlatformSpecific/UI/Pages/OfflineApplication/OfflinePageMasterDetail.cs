/*
 * Makes an OfflinePage the detail, wrapped in a navigation page, and makes an OfflinePageMenu
 * bound to that same page the master, so menu choices act on the shown grid. The menu behaviour is
 * cast from the configured setting, and any construction error is reported instead of thrown.
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.OfflineApplication
{
    public class OfflinePageMasterDetail : MasterDetailPage
    {
        public OfflinePageMasterDetail(OfflineApplicationHeader app, string title)
        {
            try
            {
                NavigationPage.SetHasNavigationBar(this, false);

                OfflinePage detailPage = new OfflinePage(app, title, this);
                Master = new OfflinePageMenu(detailPage, this);
                Detail = new NavigationPage(detailPage);
                MasterBehavior = (MasterBehavior)ConfigManager.Instance.MenuBehavior;
            }
            catch (System.Exception e)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "OfflinePageMasterDetail", e, true);
            }
        }
    }
}
