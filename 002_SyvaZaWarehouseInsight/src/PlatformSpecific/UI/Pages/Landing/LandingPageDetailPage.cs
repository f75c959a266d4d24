/*
 * Builds the app's start screen. The screen has a logo, a grid of menu tiles and a two-label
 * status bar, with a centred activity indicator over them. The first time the page appears, it
 * either opens configuration (when no company name is set) or loads cached offline-application
 * menus and runs the login sequence. A successful login checks for an update, reloads
 * configuration, translations and menus from NAV, and saves the offline-application menu entries
 * to file; if the menu list is still empty afterwards, the cached entries fill it. Tapping a tile
 * starts a workflow or an offline application, and both a scanned configuration barcode and the
 * closing of the configuration page re-run login.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Miscellaneous;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.OfflineApplication;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Landing
{
    /// <summary>
    /// Detail half of the LandingPage master-detail screen; the constructor keeps a reference to
    /// that master so it can switch its swipe gesture and ask it for the configuration password.
    /// </summary>
    public class LandingPageDetailPage : ContentPage
    {
        #region properties

        #region visual elements
        /// <summary>
        /// Left label, filled by UpdateStatusBar with the user id, or the Windows user id when the
        /// user id is empty.
        /// </summary>
        public Label StatusBar1 { get; set; }
        /// <summary>
        /// Right label, filled by UpdateStatusBar with the configured company name.
        /// </summary>
        public Label StatusBar2 { get; set; }

        /// <summary>
        /// Holds only the menu FlowListView, which CreateMainMenu adds after clearing it.
        /// </summary>
        public StackLayout _slContent = new StackLayout();
        public StackLayout _slMenu = new StackLayout();

        /// <summary>
        /// Becomes the page content: stackLayout fills it and activityIndicator is drawn centred on
        /// top of it.
        /// </summary>
        public AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        public ActivityIndicator activityIndicator = new ActivityIndicator();
        public StackLayout stackLayout = new StackLayout();
        #endregion

        /// <summary>
        /// Created once in the constructor; every later method assumes it exists.
        /// </summary>
        protected FlowListView listView;
        /// <summary>
        /// Item source of the list view; emptied at the start of each login and refilled from NAV
        /// or, as a fallback, from OfflineMenus.
        /// </summary>
        protected List<MenuOption> MenuList = new List<MenuOption>();
        /// <summary>
        /// Offline-application menus read from file on first appearance, used when login leaves
        /// MenuList empty.
        /// </summary>
        protected List<MenuOption> OfflineMenus = new List<MenuOption>();
        protected LandingPage _masterDetailPage;
        /// <summary>
        /// Guards the one-time startup in OnAppearing, which otherwise runs each time the page is
        /// shown again.
        /// </summary>
        protected bool loaded;

        public Image _logo;

        /// <summary>
        /// 4 columns on a tablet idiom, 3 on anything else, set in CreateMainMenu.
        /// </summary>
        protected int _numColumns;
        #endregion

        #region constructors
        /// <summary>
        /// Layout is built top to bottom as logo, menu content, then status bar. CreateMainMenu
        /// must run here, because DoLogin, ClearMainMenu and PopulateMainMenu all use listView.
        /// Exceptions are shown as a message rather than thrown, so the page can be left partly
        /// built.
        /// </summary>
        public LandingPageDetailPage(LandingPage masterDetailPage)
        {
            try
            {
                _masterDetailPage = masterDetailPage;
                Title = "Warehouse Insight";
                _slContent.VerticalOptions = LayoutOptions.FillAndExpand;
                _logo = new Image
                {
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 10),
                    Aspect = Aspect.AspectFit,
                };

                stackLayout.Children.Add(_logo);
                stackLayout.Children.Add(_slContent);
                var slStatus = new StackLayout { Orientation = StackOrientation.Horizontal };
                slStatus.Padding = new Thickness(5, 0, 5, 0);
                slStatus.BackgroundColor = ColorCollections.ButtonBG;
                StatusBar1 = new Label
                {
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                };
                StatusBar2 = new Label
                {
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                };
                slStatus.Children.Add(StatusBar1);
                slStatus.Children.Add(StatusBar2);
                stackLayout.Children.Add(slStatus);

                _slContent.Children.Clear();
                DependencyService.Get<IPlatformSpecificCommonFunctions>().GetScreenSize();

                CreateMainMenu();

                // Lets the configuration page's closing message trigger OnConfigurationClosing,
                // which logs in again with the new settings.
                MessagingCenter.Subscribe<WMDMConfigurationPage>(this, "ConfigurationClosing", OnConfigurationClosing);

                // Proportional bounds (0,0,1,1) make the stack fill the whole absolute layout.
                AbsoluteLayout.SetLayoutFlags(stackLayout, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(stackLayout, new Rectangle(0, 0, 1, 1));

                // Only the position is proportional: (.5,.5) with auto size centres the indicator
                // whatever its measured size.
                AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(.5, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                activityIndicator.Color = ColorCollections.ActivityIndicator;

                absoluteLayout.Children.Add(stackLayout);
                absoluteLayout.Children.Add(activityIndicator);

                Content = absoluteLayout;
            }
            catch (Exception e)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "LandingPageDetailPage", e);
            }

        }
        #endregion

        #region methods

        //--------------------------------------------------------------------------------
        private async Task<bool> CheckForUpdate()
        {
            App.Logger.Trace("Start LandingPage::CheckForUpdate");

            var install = false;

            try
            {
                if (await AutoUpdater.Instance.CheckUpdateAvailable())
                {
                    install = await AutoUpdateDialog.ShowDialog();
                    if (install)
                    {
                        activityIndicator.IsRunning = true;
                        AutoUpdater.Instance.InstallDownloadedVersion();
                    }
                }
            }
            finally
            {
                activityIndicator.IsRunning = false;
            }
            App.Logger.Trace("Stop LandingPage::CheckForUpdate");

            return install;
        }

        //--------------------------------------------------------------------------------
        private async Task LoadData()
        {
            App.Logger.Trace("Start LandingPage::LoadData");

            WorkflowManager.Instance.ClearWorkflows();
            MenuManager.Instance.ClearMenus();

            var install = await CheckForUpdate();

            if (!install)
            {
                await ConfigManager.Instance.GetDeviceConfigFromNAV();
                await TranslationManager.Instance.LoadTranslationsFromNAV();
                await QuantityExtensionManager.Instance.LoadQuantityExtensionsFromNAV();
                await ItemTrackingCodeManager.Instance.GetTrackingCodesFromNAV();
                await WorkflowOverrideManager.Instance.LoadOverridesFromNAV();
                await OfflineApplicationManager.Instance.LoadOfflineApplicationsFromNAV(FileManager.Instance);
                await LoadMainMenuFromNAV();

                // Runs after LoadMainMenuFromNAV so the freshly loaded menu set is what gets
                // written to file.
                await SaveOfflineMenus();
            }

            App.Logger.Trace("Stop LandingPage::LoadData");
        }

        //--------------------------------------------------------------------------------
        public async Task DoLogin()
        {
            try
            {
                activityIndicator.IsRunning = true;
                // Awaiting short delays returns control to the UI thread, so the indicator and the
                // emptied list can be drawn before the slower work continues.
                await Task.Delay(10);

                ClearMainMenu();
                await Task.Delay(10);

                // Without a company name no sign-in is attempted; the sign-out leaves the data
                // load below to happen only when the login mode is None.
                if (string.IsNullOrEmpty(ConfigManager.Instance.CompanyName))
                {
                    UserManager.SignOut();
                }
                else
                {
                    UserManager.ClearLoggedInState();
                    await UserManager.DoWindowsSignIn();

                    // User sign-in is tried only after the Windows sign-in succeeded.
                    if (UserManager.WindowsLoggedIn)
                    {
                        await UserManager.DoUserSignIn();
                    }
                }

                // Data is loaded when both sign-ins succeeded, or unconditionally when the login
                // mode is None.
                if ((UserManager.UserLoggedIn && UserManager.WindowsLoggedIn) || ConfigManager.Instance.LoginMethod == ConfigManager.LoginMode.None)
                {
                    App.Logger.Info("Configuration loaded");
                    activityIndicator.IsRunning = true;

                    await LoadData();
                    SetLogo();
                }

                UpdateStatusBar();

            }
            catch (Exception e)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "doLogin", e);
            }
            finally
            {
                // Runs after failures too. Because ClearMainMenu emptied MenuList above, a failed
                // login or a skipped load shows only the cached offline menus.
                if (MenuList.Count == 0)
                {
                    UseOfflineMenus();
                }

                PopulateMainMenu();
                activityIndicator.IsRunning = false;
                // Camera overlay visibility follows the current configuration after every login.
                DependencyService.Get<ICameraScannerOverlay>().SetOverlayVisible(ConfigManager.Instance.UseCameraScanner);

            }
        }

        //--------------------------------------------------------------------------------
        private void UpdateStatusBar()
        {
            // An empty or null UserId falls back to the Windows user id.
            if (!string.IsNullOrEmpty(UserManager.UserId))
            {
                StatusBar1.Text = UserManager.UserId;
            }
            else
            {
                StatusBar1.Text = UserManager.WindowsUserId;
            }
            StatusBar2.Text = ConfigManager.Instance.CompanyName;
        }

        //--------------------------------------------------------------------------------
        protected async void OnConfigurationClosing(object sender)
        {
            DependencyService.Get<IConfigurationChanged>().ConfigurationChanged();

            await Task.Delay(200);
            App.SetGridTheme();
            App.Logger.UpdateLogLevel();

            UserManager.ClearLoggedInState();
            await DoLogin();
        }


        //--------------------------------------------------------------------------------
        protected override async void OnAppearing()
        {
            try
            {
                // Subscribed on every appearance and removed in OnDisappearing, so the handler is
                // attached only while this page is shown.
                App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;
                if (!loaded)
                {
                    // Set before the first await, so an OnAppearing that runs while startup is
                    // still awaiting does not start it a second time.
                    loaded = true;

                    // True only when no company name is set and the initial configuration page
                    // reports that configuration is needed.
                    var newConfig = await HandleInitialInstall();

                    if (newConfig)
                    {
                        // No login happens on this path; OnConfigurationClosing runs it when the
                        // configuration page closes.
                        await Navigation.PushAsync(new WMDMConfigurationPage(),
                            ConfigManager.Instance.ShowPageAnimations);
                    }
                    else
                    {
                        // try loading offline applications from file
                        await OfflineApplicationManager.Instance.LoadOfflineApplicationsFromFile(FileManager.Instance);

                        // Offline applications are loaded from file before their menus, so offline
                        // tiles have applications to open even if login fails.
                        await LoadMainMenuOfflineApps();

                        await DoLogin();
                    }
                }

                // Swipe opening of the master menu is enabled while this page is visible and
                // disabled again in OnDisappearing.
                _masterDetailPage.IsGestureEnabled = true;
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "LandingPageDetailPage", ex);
            }
            base.OnAppearing();
        }

        //--------------------------------------------------------------------------------
        private async void KeyManager_BarcodeEntered(object sender, BarcodeScannedEventArgs e)
        {
            try
            {
                var stack = Application.Current.MainPage.Navigation.NavigationStack;
                var detailStack = Navigation.NavigationStack;
                // Requires this page to be last on the detail navigation stack and the main
                // navigation stack to hold one page. For example, after RunOfflineApplication
                // pushes a page onto the main stack, its count is 2 and scans are ignored here.
                if (detailStack[detailStack.Count - 1] == this && stack.Count == 1)
                {
                    // Parses the last scan with its letter case kept; any result that is not a
                    // ConfigurationBarcode is ignored.
                    var lastScan = await BarcodeFactory.GetBarcode(App.KeyManager.LastScannedBarcodeWithCase, false);
                    if (lastScan is ConfigurationBarcode)
                    {
                        ProcessConfigBarcode(lastScan as ConfigurationBarcode);
                    }
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "LandingPageDetailPage", ex);
            }
        }

        //--------------------------------------------------------------------------------
        protected override void OnDisappearing()
        {
            try
            {
                _masterDetailPage.IsGestureEnabled = false;
                App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "LandingPageDetailPage", ex);
            }
            base.OnDisappearing();
        }

        //--------------------------------------------------------------------------------
        private void SetLogo()
        {
            // An empty Logo string hides the image and leaves its source unchanged.
            var pictureString = ConfigManager.Instance.Logo;
            if (pictureString.Equals(""))
            {
                _logo.IsVisible = false;
                return;
            }

            // The bytes are fetched inside the stream factory, so they are read when the image
            // loads the source rather than at this line.
            _logo.Source = ImageSource.FromStream(() => { return new MemoryStream(ImageManager.GetCustomImageBytes(pictureString)); });
            _logo.IsVisible = true;
            _logo.HeightRequest = ConfigManager.Instance.LogoHeight;
        }

        #region listview
        //--------------------------------------------------------------------------------
        private void CreateMainMenu()
        {
            // Tablets get four tiles per row, phones and other idioms three.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                _numColumns = 4;
            }
            else
            {
                _numColumns = 3;
            }

            _slContent.Children.Clear();

            // Single selection with a 100 ms tapped highlight; items are not loaded incrementally.
            listView = new FlowListView()
            {
                SelectionMode = ListViewSelectionMode.Single,
                FlowColumnCount = _numColumns,
                FlowIsLoadingInfinite = false,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                FlowTappedBackgroundDelay = 100,
                FlowTappedBackgroundColor = ColorCollections.SelectionColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FlowColumnTemplate = new DataTemplate(() =>
                {
                    var label = new Label()
                    {
                        TextColor = ColorCollections.Black,
                        FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        LineBreakMode = LineBreakMode.WordWrap,
                        Margin = 0
                    };
                    // Binds to the MenuOption Caption property; the image below binds to
                    // IconSource.
                    label.SetBinding(Label.TextProperty, "Caption");

                    var image = new CachedImage
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 48,
                        HeightRequest = 48,
                        CacheDuration = TimeSpan.FromDays(30),
                        DownsampleToViewSize = true,
                        Margin = 0,
                        Aspect = Aspect.AspectFit
                    };
                    image.SetBinding(CachedImage.SourceProperty, "IconSource");

                    var grid = new Grid();
                    grid.RowSpacing = 0;
                    grid.ColumnSpacing = 0;
                    // Row 0 is a fixed 48-unit icon row matching the image size; row 1 sizes to
                    // the wrapped caption.
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    // The Grid.Children.Add arguments are column then row, so the label goes in
                    // column 0, row 1 and the image in column 0, row 0.
                    grid.Children.Add(label, 0, 1);
                    grid.Children.Add(image, 0, 0);
                    grid.Padding = new Thickness(5, 5, 5, 5);

                    return new FlowViewCell() { Content = grid };
                })
            };

            listView.FlowItemTapped += ListView_FlowItemTapped;
            _slContent.Children.Add(listView);
        }

        //--------------------------------------------------------------------------------
        private void PopulateMainMenu()
        {
            // MenuList is a plain List, which raises no change notifications, so items added later
            // only show after it is assigned again.
            listView.FlowItemsSource = MenuList;
        }

        //--------------------------------------------------------------------------------
        private async void ListView_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            activityIndicator.IsRunning = true;
            var menu = e.Item as MenuOption;

            if (menu.StandardAction == StandardMenuAction.StartModule)
            {
                await RunWorkflow(menu);
            }
            else if (menu.StandardAction == StandardMenuAction.OfflineApplication)
            {
                await RunOfflineApplication(menu);
            }
            else
            {
                await Messages.ShowError(this, "Unknown menu standard action");
            }
        }

        //--------------------------------------------------------------------------------
        private async Task RunWorkflow(MenuOption menuOption)
        {
            try
            {
                if (menuOption.StandardAction == StandardMenuAction.StartModule)
                {
                    // Disabling the list while the screen opens stops repeated taps from opening
                    // it twice; the finally block re-enables it.
                    listView.IsEnabled = false;
                    activityIndicator.IsRunning = true;
                    // Custom1, lower-cased, names the workflow. It starts with an empty parameter
                    // dictionary whose keys ignore case.
                    await WFPageMasterDetail.ShowApplicationScreen(Application.Current.MainPage.Navigation, menuOption.Custom1.ToLower(),
                        new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase), null);

                }
            }
            catch (Exception e)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "LandingPageDetailPage", e);
            }
            finally
            {
                listView.IsEnabled = true;
                activityIndicator.IsRunning = false;
            }

        }

        //--------------------------------------------------------------------------------
        private async Task RunOfflineApplication(MenuOption menuOption)
        {
            try
            {
                if (menuOption.StandardAction == StandardMenuAction.OfflineApplication)
                {
                    listView.IsEnabled = false;
                    activityIndicator.IsRunning = true;
                    // Custom1 is the key of the offline application; the tile caption becomes the
                    // new page's title.
                    var app = OfflineApplicationManager.Instance.GetApplication(menuOption.Custom1);
                    // Pushed onto the main navigation stack, so the barcode handler stays inactive
                    // until this page is popped.
                    await Application.Current.MainPage.Navigation.PushAsync(new OfflinePageMasterDetail(app, menuOption.Caption), ConfigManager.Instance.ShowPageAnimations);
                }
            }
            catch (Exception e)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "LandingPageDetailPage", e);
            }
            finally
            {
                listView.IsEnabled = true;
                activityIndicator.IsRunning = false;
            }
        }
        #endregion

        //--------------------------------------------------------------------------------
        protected async void ProcessConfigBarcode(ConfigurationBarcode configBarcode)
        {
            // Nothing is applied unless the master page's password check passes; login is repeated
            // only when applying the barcode returns true.
            if (await _masterDetailPage.ValidateConfigPassword())
            {
                if (ConfigManager.Instance.ApplyConfigBarcode(configBarcode, FileManager.Instance))
                {
                    await DoLogin();
                }
            }
        }

        //--------------------------------------------------------------------------------
        protected async Task<bool> HandleInitialInstall()
        {
            if (string.IsNullOrEmpty(ConfigManager.Instance.CompanyName))
            {
                string tenant = "";
                string username = "";
                string password = "";
                string baseUrl = "";
                string navUrl = "";
                string companyName = "";
                bool configFlag = true;

                // All values start empty, with configFlag true, and are filled by reference; only
                // navUrl and configFlag are passed on below.
                DeviceConfigurator.AutoConfigureDevice(ref tenant, ref username, ref password,
                    ref baseUrl, ref companyName, ref navUrl, ref configFlag);

                return await InitializeConfigPage.ShowInitializeConfigPage(navUrl, configFlag);
            }

            return false;
        }

        //--------------------------------------------------------------------------------
        private void ClearMainMenu()
        {
            // The list view is detached from MenuList before the list is emptied.
            listView.FlowItemsSource = null;
            MenuList.Clear();
        }

        //--------------------------------------------------------------------------------
        private async Task LoadMainMenuFromNAV()
        {
            // Images are loaded first because each MenuOption is built from the ImageManager.
            await ImageManager.Instance.LoadImagesFromNAV();

            var parameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)
            {
                {"form_id", 27 }
            };

            string response = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMenuMgmt_generateMenu, parameters);
            // The response is checked before the current menu is cleared, so a failing call leaves
            // MenuList as it was.
            CommonFunctions.CheckError(response, true);

            ClearMainMenu();

            var dICPropertyDictionary = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
            DataTable menuTable = DataUtils.ParseDataSet(response, "menu", ref dICPropertyDictionary);
            // One MenuOption per row of the "menu" table, kept in row order.
            foreach (DataRow row in menuTable.Rows)
            {
                var menu = new MenuOption(ImageManager.Instance, row);
                MenuList.Add(menu);
            }
        }

        //-------------------------------------------------------------------------------
        private async Task SaveOfflineMenus()
        {
            var appOfflineMenus = new List<MenuOption>();
            foreach (var menu in MenuList)
            {
                // Only offline-application entries are cached, so the offline fallback never shows
                // workflow tiles.
                if (menu.StandardAction == StandardMenuAction.OfflineApplication)
                {
                    appOfflineMenus.Add(menu);
                }
            }

            // Saved under the "landingpage" key that LoadMainMenuOfflineApps reads back.
            await MenuManager.Instance.SaveMenusToFile(FileManager.Instance, appOfflineMenus, "landingpage");
        }

        //-------------------------------------------------------------------------------
        private async Task LoadMainMenuOfflineApps()
        {
            // Replaces OfflineMenus with whatever was saved under the same "landingpage" key.
            OfflineMenus = await MenuManager.Instance.LoadMenusFromFile(ImageManager.Instance, FileManager.Instance, "landingpage");
        }

        //-------------------------------------------------------------------------------
        private void UseOfflineMenus()
        {
            // Appends to MenuList; DoLogin calls this only when MenuList is empty, so entries are
            // not doubled.
            foreach (var menu in OfflineMenus)
            {
                MenuList.Add(menu);
            }
        }
        #endregion
    }
}
