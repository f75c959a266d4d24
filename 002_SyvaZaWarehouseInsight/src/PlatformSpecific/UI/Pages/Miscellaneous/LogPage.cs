/*
 * Displays the app's log file in a scrollable page. It loads WMDMLog.txt through the platform
 * ISaveAndLoad service the first time the page appears and scrolls to the end of the text each
 * time the page appears.
 */
using System;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using SyvaZa.WarehouseInsight.Portable;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Miscellaneous
{
    public class LogPage : BasicPage
    {
        private ScrollView _scrollView;
        private Label _logText;

        /// <summary>
        /// Keeps the file from being read again on later appearances, so text logged after the
        /// first load is not shown by this page instance.
        /// </summary>
        private bool Loaded
        {
            get;
            set;
        }

        public LogPage()
        {
            try
            {
                Loaded = false;
                this.Title = TranslationManager.Instance.GetTranslation("showlog_title");

                _scrollView = new ScrollView()
                {
                    Padding = 3,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = ScrollOrientation.Both
                };

                _logText = new Label()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                };

                _scrollView.Content = _logText;

                this.StackLayoutContent.Children.Add(_scrollView);
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "LogPage", ex, true);
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!Loaded)
            {
                _logText.Text = await DependencyService.Get<ISaveAndLoad>().LoadText("WMDMLog.txt");
                Loaded = true;
                await _scrollView.ScrollToAsync(0, _scrollView.Height, false);
            }
            // Scrolling to content height minus view height lands on the last screenful; for 2000
            // units of content in a 600-unit view the offset is 1400.
            await _scrollView.ScrollToAsync(0, _scrollView.ContentSize.Height - _scrollView.Height, false);
        }
    }

}
