/*
 * The menu side of the configuration master-detail page. The constructor builds a list of six
 * translated items; each Tag selects an action. On selection, the handler first awaits CheckSave
 * on the current detail page. It keeps track of whether the configuration needs a reload. Then it
 * either closes the configuration screen or shows a new settings page as the Detail of the owning
 * WMDMConfigurationPage. ActivePage must always be the page now shown as Detail, because the next
 * selection casts it to ConfigurationPageBase.
 */
using System;
using System.Collections.Generic;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration
{
    public class WMDMConfigurationMasterPage : ContentPage
    {
        /// <summary>
        /// The owning master-detail page, whose Detail and IsPresented this page sets.
        /// </summary>
        protected WMDMConfigurationPage _masterDetailPage;
        /// <summary>
        /// Starts as the page the owner first shows as Detail; replaced on each menu selection.
        /// </summary>
        public Page ActivePage {get; set;}
        /// <summary>
        /// Stays true once set, so a change saved on any page triggers the closing message even
        /// after other pages are visited.
        /// </summary>
        public bool ReloadRequired {get; set;}

        ListView listView = new ListView();
        public WMDMConfigurationMasterPage(WMDMConfigurationPage masterDetailPage, Page activePage)
        {
            this.ActivePage = activePage;
            try
            {
                _masterDetailPage = masterDetailPage;

                Title = TranslationManager.Instance.GetTranslation("config_title");

                List<WMDMMasterPageItem> menuList = new List<WMDMMasterPageItem>() 
                { 
                    new WMDMMasterPageItem() 
                    { 
                        // Tag 0 is Close; tags 1 to 5 each map to one settings page in
                        // ListView_ItemSelected, so a new item needs a matching case there.
                        Title = TranslationManager.Instance.GetTranslation("config_mi_close"),
                        Tag = 0,
                        IconSource = "config_close.png"
                    },
                    new WMDMMasterPageItem()
                    {
                        Title = TranslationManager.Instance.GetTranslation("config_mi_system"),
                        Tag = 1,
                        IconSource = "config_system.png"
                    }, 
                    new WMDMMasterPageItem()
                    {
                        Title = TranslationManager.Instance.GetTranslation("config_mi_logins"),
                        Tag = 2,
                        IconSource = "config_logins.png"
                    }, 
                    new WMDMMasterPageItem()
                    {
                        Title = TranslationManager.Instance.GetTranslation("config_mi_device"),
                        Tag = 3,
                        IconSource = "config_device.png"
                    },
                    new WMDMMasterPageItem()
                    {
                        Title = TranslationManager.Instance.GetTranslation("config_mi_barcoding"),
                        Tag = 4,
                        IconSource = "config_barcoding.png"
                    },
                    new WMDMMasterPageItem()
                    {
                        Title = TranslationManager.Instance.GetTranslation("config_mi_logging"),
                        Tag = 5,
                        IconSource = "config_logging.png"
                    }
                };

                // Build the Menu
                var v = ConfigManager.Instance.DefaultLabelSize;
                // Row height is four times the label size: e.g. a label size of 15 gives
                // defaultHeight 30 and RowHeight 60.
                double defaultHeight = CommonAndroidFunctions.GetLabelSize(v) * 2;
                this.listView = new ListView
                {
                    RowHeight = Convert.ToInt32( defaultHeight * 2),
                    ItemsSource = menuList,
                    ItemTemplate = new DataTemplate(() => {
                        // Each row is a two-column grid: a fixed 40-unit column for the icon and a
                        // star column for the title.
                        var grid = new Grid { Padding = new Thickness(5, 10) };
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        var image = new Image();
                        image.SetBinding(Image.SourceProperty, new Binding("IconSource"));
                        var label = new Label
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            TextColor = Xamarin.Forms.Color.Black,
                            FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                            VerticalTextAlignment = TextAlignment.Center
                        };
                        label.SetBinding(Label.TextProperty, new Binding("Title"));

                        grid.Children.Add(image);
                        // The label goes in column 1, row 0; the image uses the default cell at
                        // column 0.
                        grid.Children.Add(label, 1, 0);

                        return new ViewCell { View = grid };
                    })
                };

                // The ItemsSource was already set in the initializer; the ItemSelected handler is
                // attached after the list is built.
                this.listView.ItemsSource = menuList;
                this.listView.ItemSelected += ListView_ItemSelected;
                this.Content = listView;
            }
            catch (Exception ex)
            {
                // Any error while building the menu is shown through the shared error handler
                // instead of escaping the constructor.
                WMDMExceptionHandle.ShowErrorMessage(this, nameof(WMDMConfigurationMasterPage), ex, true);
            }
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing SelectedItem at the end raises ItemSelected again with null, and that
                // second event is ignored here.
                if (e.SelectedItem == null)
                    return;

                WMDMMasterPageItem item = e.SelectedItem as WMDMMasterPageItem;
                
                // CheckSave on the current page runs before any navigation; its result feeds
                // ReloadRequired.
                bool reload = await ((ConfigurationPageBase)ActivePage).CheckSave();
                ReloadRequired = reload || ReloadRequired;

                switch(item.Tag)
                {
                    case 0: // Close
                        // Close removes the whole configuration page from the navigation stack.
                        // The "ConfigurationClosing" message, with the owner as sender, is sent
                        // only if a reload is needed.
                        await Navigation.PopAsync(ConfigManager.Instance.ShowPageAnimations);
                        if (ReloadRequired)
                            MessagingCenter.Send(_masterDetailPage, "ConfigurationClosing");
                        break;
                    case 1: // System
                        // Each settings page is created anew and wrapped in its own
                        // NavigationPage; ActivePage is updated first so that the next CheckSave
                        // goes to the page now shown.
                        ActivePage = new WMDMConfigurationSystemPage(_masterDetailPage);
                        _masterDetailPage.Detail = new NavigationPage(ActivePage);
                        break;
                    case 2:
                        ActivePage = new WMDMConfigurationLoginPage(_masterDetailPage);
                        _masterDetailPage.Detail = new NavigationPage(ActivePage);
                        break;
                    case 3: // Device
                        ActivePage = new WMDMConfigurationDevicePage(_masterDetailPage);
                        _masterDetailPage.Detail = new NavigationPage(ActivePage);
                        break;
                    case 4: // Barcoding
                        ActivePage = new WMDMConfigurationBarcodingPage(_masterDetailPage);
                        _masterDetailPage.Detail = new NavigationPage(ActivePage);
                        break;
                    case 5: // Logging
                        ActivePage = new WMDMConfigurationLoggingPage(_masterDetailPage);
                        _masterDetailPage.Detail = new NavigationPage(ActivePage);
                        break;
                }

                ((ListView)sender).SelectedItem = null;
                // Deselecting lets the same item be chosen again, and closing the drawer shows the
                // selected detail page.
                _masterDetailPage.IsPresented = false;
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, nameof(WMDMConfigurationMasterPage), ex, true);
            }
        }
    }
}
