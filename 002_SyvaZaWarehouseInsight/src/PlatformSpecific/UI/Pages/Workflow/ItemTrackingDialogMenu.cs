/*
 * Side menu for the item-tracking screen. It builds four translated menu options and shows them in
 * a list. A tapped option or an ENTER key press becomes a call on the detail page the menu was
 * given. Each option's Tag picks the action, so the tags set in CreateMenuOptions must match the
 * switch in ListView_ItemSelected. The list order must also match the fixed indexes used by
 * ProcessLineSelected.
 */
using System;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using DevExpress.Mobile.DataGrid;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class ItemTrackingDialogMenu : ContentPage
    {
        ListView _listView;
        ItemTrackingDialog _detailPage;
        /// <summary>
        /// Used only to close the side menu (IsPresented = false) before a tapped option's action
        /// runs.
        /// </summary>
        ItemTrackingMasterDetail _masterDetailPage;
        /// <summary>
        /// Options in display order; index 2 is change quantity and index 3 is delete, which
        /// ProcessLineSelected relies on.
        /// </summary>
        ObservableCollection<MenuOption> _menuItems;
        public ItemTrackingDialogMenu(ItemTrackingDialog page, ItemTrackingMasterDetail masterDetailPage)
        {
            Title = TranslationManager.Instance.GetTranslation("menu_title");
            _detailPage = page;
            _masterDetailPage = masterDetailPage;
            // Must run before PopulateMenuList, which sets this collection as the list's
            // ItemsSource.
            CreateMenuOptions();
            PopulateMenuList();
            Content = _listView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Added on each appearance and removed on each disappearance, so key presses reach
            // this page only while it is shown and only once each.
            App.KeyManager.KeyPressed += KeyManager_KeyPressed;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.KeyManager.KeyPressed -= KeyManager_KeyPressed;
        }

        protected void CreateMenuOptions()
        {
            // Tags 0 to 3 select close, add, change quantity and delete in ListView_ItemSelected.
            // The ENTER text on the add option is only displayed; KeyManager_KeyPressed is what
            // acts on the key.
            _menuItems = new ObservableCollection<MenuOption>()
            {
                CreateMenuOption(TranslationManager.Instance.GetTranslation("mi_close"), "", 0, "close.png"),
                CreateMenuOption(TranslationManager.Instance.GetTranslation("mi_add"), "ENTER", 1, "add.png"),
                CreateMenuOption(TranslationManager.Instance.GetTranslation("mi_change_quantity"), "", 2, "change.png"),
                CreateMenuOption(TranslationManager.Instance.GetTranslation("mi_delete_line"), "", 3, "delete.png")
            };
        }

        protected MenuOption CreateMenuOption(string caption, string shortcut, int tag, string icon)
        {
            MenuOption option = new MenuOption(caption) { Shortcut = shortcut, Tag = tag };
            option.SetImage(ImageManager.Instance, icon);
            return option;
        }

        protected void PopulateMenuList()
        {
            // Each row is a three-column grid: a 40-unit icon column, then caption and shortcut
            // sharing the rest 2:1. Row height is four times the configured label size, so a label
            // size of 14 gives rows of 56.
            var myListView = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var grid = new Grid { Padding = new Thickness(5, 10) };
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    var icon = new Image();
                    icon.SetBinding(Image.SourceProperty, "IconSource");

                    var lblText = new Label { VerticalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Black, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), VerticalTextAlignment = TextAlignment.Center };
                    lblText.SetBinding(Label.TextProperty, "Caption");
                    lblText.SetBinding(Label.TextColorProperty, "TextColor");
                    lblText.SetBinding(Label.FontAttributesProperty, "FontAttribute");

                    var lblShortcut = new Label { VerticalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Black, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), VerticalTextAlignment = TextAlignment.Center };
                    lblShortcut.SetBinding(Label.TextProperty, "Shortcut");
                    lblShortcut.SetBinding(Label.TextColorProperty, "TextColor");
                    lblShortcut.SetBinding(Label.FontAttributesProperty, "FontAttribute");

                    grid.Children.Add(icon, 0, 0);
                    grid.Children.Add(lblText, 1, 0);
                    grid.Children.Add(lblShortcut, 2, 0);
                    return new ViewCell { View = grid };
                }),
                RowHeight = Convert.ToInt32(4 * CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize))
            };
            _listView = myListView;
            //set the source
            _listView.ItemsSource = _menuItems;
            _listView.ItemSelected += ListView_ItemSelected;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection at the end of this handler raises the event again with a
                // null item; this return ends that second call.
                if (e.SelectedItem == null)
                {
                    return;
                }
                MenuOption itm = e.SelectedItem as MenuOption;
                _masterDetailPage.IsPresented = false;

                // A Tag outside 0 to 3 runs no action but still clears the selection.
                switch ((int)itm.Tag)
                {
                    case 0:
                        _detailPage.ClosePage();
                        break;
                    case 1:
                        await _detailPage.OnAddTrackingAsync("", "", ConfigManager.Instance.MinDate, true);
                        break;
                    case 2:
                        await _detailPage.OnChangeTrackingAsync();
                        break;
                    case 3:
                        await _detailPage.OnDeleteTrackingAsync();
                        break;
                }
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                // The selection reset sits inside the try, so after an error the option stays
                // selected.
                WMDMExceptionHandle.ShowErrorMessage(this, "ItemTrackingMenuPage", ex, true);
            }        }

        public void ProcessLineSelected(bool selected)
        {
            // Change and delete need a selected tracking line, so both are disabled when there is
            // none.
            _menuItems[2].Disabled = !selected;
            _menuItems[3].Disabled = !selected;
        }

        public delegate void Del(string message);
        private async void KeyManager_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            // Only ENTER is handled. It makes the same add call as menu option 1 but leaves the
            // side menu as it is.
            switch (e.Key.ToUpper())
            {
                case "ENTER":
                    try
                    {
                        await _detailPage.OnAddTrackingAsync("", "", ConfigManager.Instance.MinDate, true);
                    }
                    catch (Exception ex)
                    {
                        WMDMExceptionHandle.ShowErrorMessage(this, "ItemTrackingMenuPage", ex, true);
                    }
                    break;
            }
        }

    }
}
