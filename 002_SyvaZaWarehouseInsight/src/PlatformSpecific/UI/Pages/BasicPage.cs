/*
 * Builds a page whose content is a vertical stack of header, content, menu and footer areas, laid
 * out full-size inside an AbsoluteLayout with a centered activity indicator on top. The
 * constructor runs InitializeLayout, which styles the areas, lets the header, content and footer
 * helpers attach them, then rebuilds the stack in its final order. Derived pages fill the public
 * areas and labels. The title and header labels start hidden. Each step catches its own exceptions
 * and reports them through WMDMExceptionHandle.ShowErrorMessage, so a failing step does not stop
 * page construction. The indicator is started by the cancel handler and stopped when the page
 * disappears.
 */
using System;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages
{
    public class BasicPage : ContentPage
    {
        /// <summary>
        /// Read from the platform's IPlatformSpecificCommonFunctions service at the start of
        /// InitializeLayout; it is protected so derived pages can size their own views from it.
        /// </summary>
        protected Size screenSize;

        public AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        public ActivityIndicator activityIndicator = new ActivityIndicator();

        public StackLayout StackLayout = new StackLayout();
        public StackLayout StackLayoutHeader = new StackLayout();
        public Label LabelTitle = new Label();
        public Label LabelHeader = new Label();
        public StackLayout StackLayoutContent = new StackLayout();
        public StackLayout StackLayoutFooter = new StackLayout();
        public StackLayout StackLayoutMenu = new StackLayout();

        /// <summary>
        /// All layout work happens here, so derived pages can add to the public areas in their own
        /// constructors once this base constructor has returned.
        /// </summary>
        public BasicPage()
        {
            try
            {
                InitializeLayout();

            }
            catch (Exception E)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "BasicPage", E, true);
            }
        }
        /// <summary>
        /// The order matters: Spacing is zeroed before the helpers run, the helpers set each area's
        /// VerticalOptions, and only then is the stack rebuilt and placed as the page content.
        /// Header is Start, content is FillAndExpand and footer is End, so the content area takes
        /// up the spare height.
        /// </summary>
        public void InitializeLayout()
        {
            try
            {
                screenSize = DependencyService.Get<IPlatformSpecificCommonFunctions>().GetScreenSize();
                StackLayoutHeader.Spacing = 0;
                StackLayoutContent.Spacing = 0;
                StackLayoutFooter.Spacing = 0;
                StackLayout.Spacing = 0;
                // Each of these helpers also adds its own area to StackLayout, so the children are
                // cleared before the adds below set the final order.
                InitializeLayoutHeader();
                InitializeLayoutContent();
                InitiliazeLayoutFooter();

                StackLayout.Children.Clear();
                StackLayout.Children.Add(StackLayoutHeader);
                StackLayout.Children.Add(StackLayoutContent);
                // The menu area sits between content and footer; no helper here sets its
                // VerticalOptions, so it keeps the StackLayout default.
                StackLayout.Children.Add(StackLayoutMenu);
                StackLayout.Children.Add(StackLayoutFooter);

                // With AbsoluteLayoutFlags.All the bounds (0, 0, 1, 1) are fractions of the
                // parent, so the stack fills the whole AbsoluteLayout.
                AbsoluteLayout.SetLayoutFlags(StackLayout, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(StackLayout, new Rectangle(0, 0, 1, 1));

                // Only the position is proportional: (0.5, 0.5) centers the indicator, while
                // AutoSize keeps its natural width and height.
                AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                activityIndicator.Color = ColorCollections.ActivityIndicator;

                absoluteLayout.Children.Add(StackLayout);
                // Added after the stack so the indicator is drawn above the page content.
                absoluteLayout.Children.Add(activityIndicator);

                Content = absoluteLayout;
            }
            catch (Exception E)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "BasicPage", E, true);
            }
        }
        void InitializeLayoutHeader()
        {
            try
            {
                StackLayoutHeader.VerticalOptions = LayoutOptions.Start;
                StackLayout.Children.Add(StackLayoutHeader);
                InitializeLabelTitle();
                InitializeLabelHeader();
            }
            catch (Exception E)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "BasicPage", E, true);
            }
        }
        void InitializeLabelTitle()
        {
            try
            {
                // Both header labels stay hidden until a derived page makes them visible.
                LabelTitle.IsVisible = false;
                LabelTitle.TextColor = ColorCollections.Black;
                LabelTitle.FontAttributes = FontAttributes.Bold;
                LabelTitle.FontSize = 20;
                StackLayoutHeader.Children.Add(LabelTitle);
            }
            catch (Exception E)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "BasicPage", E, true);
            }
        }
        void InitializeLabelHeader()
        {
            try
            {
                LabelHeader.IsVisible = false;
                LabelHeader.TextColor = ColorCollections.Black;
                // The size comes from the configured default label size passed through
                // GetLabelSize, so it matches the other labels that use the same setting.
                LabelHeader.FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize);
                StackLayoutHeader.Children.Add(LabelHeader);

            }
            catch (Exception E)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "BasicPage", E, true);
            }
        }
        void InitializeLayoutContent()
        {
            try
            {
                StackLayoutContent.VerticalOptions = LayoutOptions.FillAndExpand;
                StackLayout.Children.Add(StackLayoutContent);
            }
            catch (Exception E)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "BasicPage", E, true);
            }
        }
        void InitiliazeLayoutFooter()
        {
            try
            {
                StackLayoutFooter.VerticalOptions = LayoutOptions.End;
                StackLayout.Children.Add(StackLayoutFooter);
            }
            catch (Exception E)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "BasicPage", E, true);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// Stops the spinner when the page leaves the screen, so it does not keep running from an
        /// earlier navigation.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                activityIndicator.IsRunning = false;
            }
            catch (Exception E)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "BasicPage", E, true);
            }
            base.OnDisappearing();
        }
        /// <summary>
        /// Can be wired to a cancel button's Clicked event. It starts the spinner as a sign of work
        /// and pops this page from the navigation stack. OnDisappearing then stops the spinner
        /// again.
        /// </summary>
        public void OnCancelButtonClicked(object sender, EventArgs e)
        {
            try
            {
                activityIndicator.IsRunning = true;
                Navigation.PopAsync(ConfigManager.Instance.ShowPageAnimations);
            }
            catch(Exception E)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "BasicPage", E, true);
            }
        }
    }
}
