/*
 * Lays stackLayout across the full AbsoluteLayout with an activity indicator centered above it,
 * and wraps both in a ScrollView that becomes the page content. Nothing in this class calls
 * InitPageBase; derived pages such as NavPage call it before adding their views to stackLayout.
 */
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages
{
    public class WMDMNavigationPageBase : ContentPage
    {
        public AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        public ActivityIndicator activityIndicator = new ActivityIndicator();
        public StackLayout stackLayout = new StackLayout();

        protected void InitPageBase()
        {
            AbsoluteLayout.SetLayoutFlags(stackLayout, AbsoluteLayoutFlags.All);
            // With AbsoluteLayoutFlags.All, (0, 0, 1, 1) means the stack takes the full width and
            // height of the absolute layout.
            AbsoluteLayout.SetLayoutBounds(stackLayout, new Rectangle(0, 0, 1, 1));

            AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            activityIndicator.Color = UI.Effects.ColorCollections.ActivityIndicator;

            absoluteLayout.Children.Add(stackLayout);
            // Added last so the indicator draws above the stack.
            absoluteLayout.Children.Add(activityIndicator);

            ScrollView scrollView = new ScrollView()
            {
                Content = absoluteLayout
            };
            Content = scrollView;
        }
    }
}
