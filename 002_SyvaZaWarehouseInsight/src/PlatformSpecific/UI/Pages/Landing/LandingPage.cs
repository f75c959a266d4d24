/*
 * Runs the app's landing screen as a master-detail page. The master is a menu list, and the detail
 * is a navigation stack whose root is LandingPageDetailPage. Choosing a menu item closes the
 * popover, logs the item's title and dispatches on its Tag. Login and sign-out both rerun the
 * detail page's DoLogin. Configuration is guarded by ValidateConfigPassword, and About and Log
 * push their own pages. A failure while the page is being built is reported through
 * WMDMExceptionHandle instead of escaping the constructor.
 */
using System;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Miscellaneous;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Landing
{
    public class LandingPage : MasterDetailPage
    {
        #region control events

        private LandingPageMasterPage _masterPage;

        public LandingPage()
        {
            try
            {
                //Hide the navigation bar for the ContentPage for the entirety of the Hierarchy navigation hierarchy tree
                NavigationPage.SetHasNavigationBar(this, false);

                _masterPage = new LandingPageMasterPage();
                _masterPage.ListView.ItemSelected += OnMenuItemSelected;

                Master = _masterPage;
                // The detail page receives this page in its constructor. ReloadConfiguration later
                // reaches the detail page again through Detail's RootPage, so Detail must stay a
                // NavigationPage rooted at a LandingPageDetailPage or that cast fails.
                Detail = new NavigationPage(new LandingPageDetailPage(this));

                //This will cause the hamburger to display for the user and every derived ContentPage
                MasterBehavior = MasterBehavior.Popover;
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "Error initializing the Landing Page", ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Clearing SelectedItem at the end raises ItemSelected again with a null item, and the
        /// null check turns that second call into a no-op. The clearing also lets the same item be
        /// picked again. Tags not listed in the switch only close the menu and log.
        /// </summary>
        private void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            WMDMMasterPageItem item = e.SelectedItem as WMDMMasterPageItem;

            if (item != null)
            {
                // Closes the popover menu before any navigation or login work starts.
                IsPresented = false;

                App.Logger.Debug($"Menu: [{item.Title}] selected");

                switch (item.Tag)
                {
                    case MasterMenu.Login:
                        ReloadConfiguration();
                        break;
                    case MasterMenu.Configuration:
                        LaunchConfiguration();
                        break;
                    case MasterMenu.About:
                        ShowAbout();
                        break;
                    case MasterMenu.Log:
                        ShowLog();
                        break;
                    case MasterMenu.SignOut:
                        SignOut();
                        break;
                }
                
                _masterPage.ListView.SelectedItem = null;
            }
        }

        private async void ReloadConfiguration()
        {
            // The cast depends on the NavigationPage-around-LandingPageDetailPage structure set up
            // in the constructor.
            LandingPageDetailPage detailPage = (LandingPageDetailPage)((NavigationPage)Detail).RootPage;

            // Waits 400 ms after the menu was closed in OnMenuItemSelected before the detail
            // page's login runs.
            await Task.Delay(400);

            await detailPage.DoLogin();
        }

        private void SignOut()
        {
            // Sign-out reuses the reload path, so DoLogin runs on the detail page right after the
            // current user is cleared.
            UserManager.SignOut();
            ReloadConfiguration();
        }

        private async void LaunchConfiguration()
        {
            // The configuration page is pushed only when the check returns true. A cancelled or
            // wrong entry leaves the landing page as it is.
            if (await ValidateConfigPassword())
            {
                await Navigation.PushAsync(new WMDMConfigurationPage(), ConfigManager.Instance.ShowPageAnimations);
            }
        }

        private async void ShowAbout()
        {
            await Navigation.PushAsync(new AboutPage(), ConfigManager.Instance.ShowPageAnimations);
        }

        private async void ShowLog()
        {
            await Navigation.PushAsync(new LogPage(), ConfigManager.Instance.ShowPageAnimations);
        }

        /// <summary>
        /// Returns true without prompting when no configuration password is set, whether null or
        /// empty. Otherwise it shows a text dialog. OK with text that exactly matches
        /// (case-sensitive Equals) returns true. A wrong entry shows an error and returns false,
        /// and any other dialog result returns false without a message.
        /// </summary>
        public async Task<bool> ValidateConfigPassword()
        {
            bool validated = false;

            if (string.IsNullOrEmpty(ConfigManager.Instance.ConfigPassword))
            {
                validated = true;
            }
            else
            {
                var r = await EnterTextDialog.ShowEnterTextDialog(Application.Current.MainPage.Navigation, TranslationManager.Instance.GetTranslation("config_password_title"), TranslationManager.Instance.GetTranslation("config_password_prompt"), "", 1000, false, true, true, false, TranslationManager.Instance.GetTranslation("login_password"), false);
                
                if (r.DialogResult == DialogResult.OK)
                {
                    if (r.Text.Equals(ConfigManager.Instance.ConfigPassword))
                    {
                        validated = true;
                    }
                    else
                    {
                        await Messages.ShowError(this, "Configuration password incorrect");
                    }
                }
            }

            return validated;
        }
        #endregion
    }
}
