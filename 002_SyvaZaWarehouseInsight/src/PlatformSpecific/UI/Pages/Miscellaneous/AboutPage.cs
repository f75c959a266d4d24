/*
 * Shows one read-only page whose text comes from SupportHelper.BuildSupportInformationContents,
 * placed in a scroll view so long text can be scrolled. All construction runs inside one try
 * block, so a failure while building the page is reported through WMDMExceptionHandle and does not
 * escape the constructor.
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using SyvaZa.WarehouseInsight.Portable;
using System;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Miscellaneous
{
    public class AboutPage : BasicPage
    {
        Label aboutText;
        ScrollView scrollView;

        SupportHelper supportHelper = new SupportHelper();

        public AboutPage()
        {
            try
            {
                //setup the page
                Title = TranslationManager.Instance.GetTranslation("about_title");
                scrollView = new ScrollView
                {
                    Padding = 3,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                aboutText = new Label
                {
                    BackgroundColor = ColorCollections.LightGrey,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                scrollView.Content = aboutText;

                aboutText.Text = supportHelper.BuildSupportInformationContents();

                // StackLayoutContent is inherited from BasicPage, and the scroll view is appended
                // to it instead of replacing the page Content.
                StackLayoutContent.Children.Add(scrollView);
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "AboutPage", ex, true);
            }
        }
    }
}
