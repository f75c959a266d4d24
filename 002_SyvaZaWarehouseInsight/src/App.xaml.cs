/*
 * Sets up the application when it is constructed. It creates the shared logger, initialises the
 * flow list control, creates the key event manager, styles the DevExpress data grid and then shows
 * the landing page inside a navigation page. Logger and KeyManager are static, so other code
 * reaches them through App rather than through an instance. The grid's colours and font sizes come
 * from ColorCollections and ConfigManager, and they are applied before the landing page is
 * constructed.
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Landing;
using Xamarin.Essentials;
using Xamarin.Forms;
using DLToolkit.Forms.Controls;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using SyvaZa.WarehouseInsight.Portable.Logging;

namespace SyvaZa.WarehouseInsight
{
    public partial class App : Application
    {
        public static Portable.Logging.ILogger Logger { get; private set; }
        public static KeyEventManager KeyManager { get; private set; }

        /// <summary>
        /// The order matters. The logger exists before any later step runs. MainPage is assigned
        /// last, so the landing page is built only after FlowListView.Init and the grid theme have
        /// run.
        /// </summary>
        public App()
        {
            InitializeComponent();

            // Setup logging
            CreateLogger();

            // Initialise the flow list view
            FlowListView.Init();

            // Register our key event manager
            KeyManager = new KeyEventManager();

            // Set the gridview theme, from our app specific settings
            SetGridTheme();

            // Set the "home" landing page of this app
            MainPage = new NavigationPage(new LandingPage());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// The null check makes repeat calls harmless. Only the first call asks the platform's
        /// ILogManager, found through DependencyService, for a log and writes the start-up entry.
        /// </summary>
        public static void CreateLogger()
        {
            if (Logger == null)
            {
                Logger = DependencyService.Get<ILogManager>().GetLog(@"C:\work\Git\WHIXamarin\WarehouseInsight\WarehouseInsight\App.xaml.cs");
                Logger.Info("Application started");
            }
        }

        /// <summary>
        /// Selects the Light theme by name first, then changes colours and fonts on
        /// ThemeManager.Theme. Both fonts are Verdana, sized by passing the configured
        /// GridHeaderFontSize and GridCellFontSize through GetLabelSize.
        /// </summary>
        public static void SetGridTheme()
        {
            DevExpress.Mobile.DataGrid.Theme.ThemeManager.ThemeName = "Light";

            DevExpress.Mobile.DataGrid.Theme.ThemeManager.Theme.CellCustomizer.BackgroundColor = Color.White;
            DevExpress.Mobile.DataGrid.Theme.ThemeManager.Theme.HeaderCustomizer.BackgroundColor = ColorCollections.GridHeaderBackgroundColor;

            // Set fonts
            DevExpress.Mobile.DataGrid.ThemeFontAttributes headerFontAttribs = new DevExpress.Mobile.DataGrid.ThemeFontAttributes(
                "Verdana", 
                PlatformSpecific.Helpers.CommonAndroidFunctions.GetLabelSize(SyvaZa.WarehouseInsight.Portable.ConfigManager.Instance.GridHeaderFontSize),
                FontAttributes.None, 
                ColorCollections.GridHeaderForegroundColor);
            DevExpress.Mobile.DataGrid.Theme.ThemeManager.Theme.HeaderCustomizer.Font = headerFontAttribs;

            // Highlight and selection share one colour, so a touched row and a selected row look
            // alike.
            DevExpress.Mobile.DataGrid.Theme.ThemeManager.Theme.CellCustomizer.HighlightColor = ColorCollections.GridSelectionBackgroundColor;
            DevExpress.Mobile.DataGrid.Theme.ThemeManager.Theme.CellCustomizer.SelectionColor = ColorCollections.GridSelectionBackgroundColor;

            DevExpress.Mobile.DataGrid.ThemeFontAttributes cellFontAttribs = new DevExpress.Mobile.DataGrid.ThemeFontAttributes(
                "Verdana", 
                PlatformSpecific.Helpers.CommonAndroidFunctions.GetLabelSize(SyvaZa.WarehouseInsight.Portable.ConfigManager.Instance.GridCellFontSize), 
                FontAttributes.None, 
                ColorCollections.GridCellForegroundColor);
            DevExpress.Mobile.DataGrid.Theme.ThemeManager.Theme.CellCustomizer.Font = cellFontAttribs;
        }
    }
}
