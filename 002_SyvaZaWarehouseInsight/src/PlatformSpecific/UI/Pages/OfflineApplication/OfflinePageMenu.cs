/*
 * Provides the side menu of an offline application page: five options, each calling one action on
 * the shared OfflinePage, plus an Enter key shortcut that adds an entry. Each option's Tag, not
 * its caption, selects the action, so the tags set in CreateMenuOptions must match the cases in
 * ListView_ItemSelected. The Enter handler is attached only while the menu is shown. It acts only
 * when the owning master-detail page is on top of the navigation stack and no modal page is open.
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable;
using Xamarin.Forms;
using System;
using System.Collections.Generic;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.OfflineApplication
{ 
    public class OfflinePageMenu : ContentPage
    {
        ListView _listView;
        OfflinePage _detailPage;
        OfflinePageMasterDetail _masterDetailPage;

        /// <summary>
        /// True only when the master-detail page is on top of the navigation stack, the modal stack
        /// is empty and this menu is visible; a null or empty navigation stack gives false. This
        /// keeps Enter from adding entries while a prompt or another page is in front.
        /// </summary>
        bool RespondToUpDpwn
        {
            get
            {
                bool test = false;

                var navStack = Application.Current.MainPage.Navigation.NavigationStack;
                var modalStack = Application.Current.MainPage.Navigation.ModalStack;

                if (navStack != null && navStack.Count > 0 && modalStack.Count == 0)
                    test = (navStack[navStack.Count - 1] == _masterDetailPage);

                return test && IsVisible;
            }
        }

        public OfflinePageMenu(OfflinePage page, OfflinePageMasterDetail masterDetailPage)
        {
            Title = TranslationManager.Instance.GetTranslation("menu_title");
            _detailPage = page;
            _masterDetailPage = masterDetailPage;

           
            List<MenuOption> menuItems = CreateMenuOptions();
            PopulateMenuList(menuItems);

            this.Content = _listView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing means the shared key manager
            // holds this handler only while the menu is shown.
            App.KeyManager.EnterPressed += KeyManager_EnterPressed;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.KeyManager.EnterPressed -= KeyManager_EnterPressed;
        }

        protected List<MenuOption> CreateMenuOptions()
        {
            // Tags 0 to 4 map to close, add, modify, delete and send. The ENTER shortcut text is
            // only displayed; the key itself is handled in KeyManager_EnterPressed.
            return new List<MenuOption>
            {
                CreateMenuOption("Close",      "", 0, "close.png"),
                CreateMenuOption("Add",      "ENTER", 1, "add.png"),
                CreateMenuOption("Modify", "", 2, "change.png"),
                CreateMenuOption("Delete", "", 3, "delete.png"),
                CreateMenuOption("Send", "", 4, "post.png")
            };
        }

        protected MenuOption CreateMenuOption(string caption, string shortcut, int tag, string icon)
        {
            MenuOption item = new MenuOption(caption);
            item.Shortcut = shortcut;
            item.Tag = tag; ;

            item.SetImage(ImageManager.Instance, icon);

            return item;
        }

        protected void PopulateMenuList(List<MenuOption> masterPageItems)
        {
            // Row height is four times the label size: if GetLabelSize returns 14, each row is 56
            // high.
            _listView = new ListView
            {
                ItemsSource = masterPageItems,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each row is a three-column grid: a fixed 40-unit icon column, then caption
                    // and shortcut sharing the remaining width in a 2:1 ratio.
                    Grid grid = new Grid { Padding = new Thickness(5, 10) };
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    var image = new Image();
                    image.SetBinding(Image.SourceProperty, "IconSource");

                    var label = new Label
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                        FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    label.SetBinding(Label.TextProperty, "Caption");

                    var labelShortcut = new Label
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                        FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    labelShortcut.SetBinding(Label.TextProperty, "Shortcut");

                    grid.Children.Add(image, 0, 0);
                    grid.Children.Add(label, 1, 0);
                    grid.Children.Add(labelShortcut, 2, 0);

                    return new ViewCell
                    {
                        View = grid
                    };
                }),

                RowHeight = Convert.ToInt32(CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) * 4)
            };

            _listView.ItemSelected += ListView_ItemSelected;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing SelectedItem at the end raises this event again with null, which
                // returns here. Clearing it also lets the same option be chosen twice in a row.
                if (e.SelectedItem == null)
                    return;

                MenuOption item = (e.SelectedItem as MenuOption);
                // The menu is hidden before the action runs, so it does not cover the dialogs or
                // the grid.
                _masterDetailPage.IsPresented = false;
               
                switch (((int)item.Tag))
                {
                    case 0:
                        await _detailPage.ClosePage();
                        break;
                    case 1:
                        await _detailPage.AddEntry();
                        break;
                    case 2:
                        await _detailPage.ModifyEntry();
                        break;
                    case 3:
                        await _detailPage.DeleteEntry();
                        break;
                    case 4:
                        // When sent from the menu, the page may close afterwards, and a missing
                        // event ID is reported.
                        await _detailPage.SendEntries(true, true);
                        break;
                }
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception exception)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "OfflineApplicationPage", exception, true);
            }
        }

        async void KeyManager_EnterPressed(object sender, KeyPressedEventArgs e)
        {
            if (RespondToUpDpwn)
            {
                // Handled is true only when the Enter press adds an entry and false otherwise, so
                // the key manager can tell whether this page used the press.
                e.Handled = true;
                await _detailPage.AddEntry();
            }
            else
            {
                e.Handled = false;
            }
        }

        public delegate void Del(string message);
    }
}
