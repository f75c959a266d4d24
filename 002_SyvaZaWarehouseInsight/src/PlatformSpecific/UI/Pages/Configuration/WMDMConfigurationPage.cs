/*
 * The configuration screen as a master-detail page. It creates the System settings page first and
 * gives that same instance both to the menu, as its ActivePage, and to the Detail. Its own
 * navigation bar is hidden. The hardware back button is consumed, so the screen is left through
 * the menu's Close item.
 */
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration
{
    public class WMDMConfigurationPage : MasterDetailPage
    {
        private Page _activePage;
        public WMDMConfigurationPage()
        {
            // One instance is shared by the master and the Detail so that the first CheckSave
            // reaches the page on screen.
            _activePage = new WMDMConfigurationSystemPage(this);

            // Hide the Navbar
            NavigationPage.SetHasNavigationBar(this, false);

            // Set up the master page
            Master = new WMDMConfigurationMasterPage(this, _activePage);
            Detail = new NavigationPage(_activePage);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true tells Xamarin.Forms the back press was handled, so it does not
            // navigate.
            return true;
        }
    }
}
