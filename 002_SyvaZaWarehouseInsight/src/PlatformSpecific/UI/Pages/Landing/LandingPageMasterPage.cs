/*
 * Builds the landing page's side menu. The constructor sets a translated title and creates five
 * menu items, each with an icon file and an integer tag. It shows them in a ListView that other
 * code reaches through the ListView property. Row height and font size both scale from the
 * configured default label size.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Landing
{
    public class LandingPageMasterPage : ContentPage
    {
        /// <summary>
        /// Assigned only by PopulateMenuList, so it stays null until the constructor has called it.
        /// </summary>
        private ListView listView;

        public ListView ListView
        {
            get { return listView; }
        }

        public LandingPageMasterPage()
        {
            this.Title = SyvaZa.WarehouseInsight.Portable.TranslationManager.Instance.GetTranslation("menu_title");

            var masterPageItems = CreateMenuOptions();
            PopulateMenuList(masterPageItems);

            // This must come after PopulateMenuList; otherwise Content would be set to null.
            Content = listView;
        }

        protected List<WMDMMasterPageItem> CreateMenuOptions()
        {
            var t = SyvaZa.WarehouseInsight.Portable.TranslationManager.Instance;

            // List order sets display order, but the tags do not follow position (1, 3, 6, 5, 4),
            // so selection handling has to go by Tag rather than by index.
            return new List<WMDMMasterPageItem>
            {
                CreateMenuOption(t.GetTranslation("mi_main_reload"), "ic_autorenew_black_24dp.png", 1),
                CreateMenuOption(t.GetTranslation("mi_main_configure"), "ic_settings_black_24dp.png", 3),
                CreateMenuOption(t.GetTranslation("mi_main_signout"), "ic_sign_out_black_36x36.png", 6),
                CreateMenuOption(t.GetTranslation("mi_main_showlog"), "ic_bug_report_black_24dp.png", 5),
                CreateMenuOption(t.GetTranslation("mi_main_about"), "whi.png", 4)
            };
        }

        protected WMDMMasterPageItem CreateMenuOption(string title, string iconSource, int tag)
        {
            return new WMDMMasterPageItem() { Title = title, IconSource = iconSource, Tag = tag };
        }

        protected void PopulateMenuList(List<WMDMMasterPageItem> masterPageItems)
        {
            // Row height is four times the label size; for example, a label size of 14 gives rows
            // 56 units high.
            ListView tempLV = new ListView() { RowHeight = System.Convert.ToInt32(CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) * 4) };
            tempLV.ItemsSource = masterPageItems;
            tempLV.ItemTemplate = new DataTemplate(() => 
            {
                Grid grid = new Grid()
                {
                    Padding = new Thickness(5, 10)
                };

                //Define Columns
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 40 });
                // The icon gets a fixed 40-unit column and the label takes all remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

                //Create Image for Menu Item
                var image = new Image();
                // Binding paths are strings that must match WMDMMasterPageItem's property names;
                // renaming those properties would silently leave the cells blank.
                image.SetBinding(Image.SourceProperty, "IconSource");

                //Create Label for Menu Item
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Black,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                    VerticalTextAlignment = TextAlignment.Center,
                };
                label.SetBinding(Label.TextProperty, "Title");

                grid.Children.Add(image);
                // The image defaults to column 0, row 0; the label goes in column 1 beside it.
                grid.Children.Add(label, 1, 0);

                return new ViewCell { View = grid };
            });

            listView = tempLV;
        }

    }
}
