/*
 * Builds the item-tracking screen as a master-detail page. The detail is an ItemTrackingDialog
 * that receives the caller's task source and tracking settings, wrapped in a NavigationPage, and
 * the master is the menu that drives it. Both pages receive this page. The outer navigation bar is
 * hidden, and the menu behaviour comes from configuration. A failure during setup is written to
 * debug output and not rethrown.
 */
using System;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;
using System.Diagnostics;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class ItemTrackingMasterDetail : MasterDetailPage
    {
        public ItemTrackingMasterDetail(TaskCompletionSource<bool> tcs, bool requireSerialNumbers, bool requireLotNumbers, bool autoGenerateTracking, int numLabels, WfInterpreter interpreter)
        {
            try
            {
                NavigationPage.SetHasNavigationBar(this, false);

                var detailPage = new ItemTrackingDialog(tcs, requireSerialNumbers, requireLotNumbers, autoGenerateTracking, numLabels, interpreter, this);
                Master = new ItemTrackingDialogMenu(detailPage, this);
                Detail = new NavigationPage(detailPage);
                MasterBehavior = (MasterBehavior)ConfigManager.Instance.MenuBehavior;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("ItemTrackingMasterDetail :  " + ex.Message);
                Debug.WriteLine(ex.StackTrace);
            }        }
    }
}
