/*
 * Builds the slide-out menu for the license plate assign dialog and the master-detail page that
 * holds the menu and the dialog together. The master-detail constructor creates the dialog first
 * and passes itself to it, then gives both the dialog and itself to the menu. The menu offers a
 * single "change quantity" entry with tag 0. Choosing that entry, or pressing ENTER while the menu
 * is on screen, calls the dialog's ChangeRowQuantityAsync. Choosing the entry also closes the
 * drawer first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Components;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class LicensePlateAssignDialogMenu : ContentPage
    {
        /// <summary>
        /// Created by PopulateMenuList and used as the page content, so the constructor must call
        /// PopulateMenuList before it assigns Content.
        /// </summary>
        ListView _listView;
        /// <summary>
        /// The dialog shown as the detail page; both menu actions forward to it.
        /// </summary>
        LicensePlateAssignDialog _detailPage;
        /// <summary>
        /// Held so a menu selection can close the drawer by clearing IsPresented.
        /// </summary>
        LicensePlateAssignMasterDetail _masterDetailPage;

        public delegate void Del(string message);

        public LicensePlateAssignDialogMenu(LicensePlateAssignDialog page, LicensePlateAssignMasterDetail masterDetailPage)
        {
            Title = TranslationManager.Instance.GetTranslation("menu_title");
            _detailPage = page;
            _masterDetailPage = masterDetailPage;
            List<MenuOption> masterPageItems = CreateMenuOptions();
            // Must run before the next line, because Content would otherwise be set to a null list
            // view.
            PopulateMenuList(masterPageItems);
            Content = _listView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The key handler is attached only while the menu is visible and removed in
            // OnDisappearing. Without that removal, each reappearance would add another
            // subscription, and one ENTER would run the action several times.
            App.KeyManager.KeyPressed += KeyManager_KeyPressed;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.KeyManager.KeyPressed -= KeyManager_KeyPressed;
        }

        protected List<MenuOption> CreateMenuOptions()
        {
            List<MenuOption> menuOptions = new List<MenuOption>();
            // Tag 0 is the value ListView_ItemSelected checks for. "ENTER" is only the displayed
            // shortcut text; the actual key is handled by KeyManager_KeyPressed.
            menuOptions.Add(CreateMenuOption(TranslationManager.Instance.GetTranslation("mi_change_quantity"), "ENTER", 0, "change.png"));
            return menuOptions;
        }

        protected MenuOption CreateMenuOption(string caption, string shortcut, int tag, string icon)
        {
            MenuOption opt = new MenuOption(caption)
            {
                Shortcut = shortcut,
                Tag = tag,
            };
            opt.SetImage(ImageManager.Instance, icon);
            return opt;
        }

        protected void PopulateMenuList(List<MenuOption> masterPageItems)
        {
            _listView = new ListView
            {
                RowHeight = Convert.ToInt32(CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) * 4),
                ItemsSource = masterPageItems,
                ItemTemplate = new DataTemplate(() =>
                {
                    Grid grid = new Grid()
                    {
                        Padding = new Thickness(5, 10),
                    };
                    // Three columns: a fixed 40-unit icon column, then the remaining width split
                    // 2:1 between the caption and the shortcut text.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    Image img = new Image();
                    img.SetBinding(Image.SourceProperty, new Binding("IconSource"));
                    Label label = new Label
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                        FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    label.SetBinding(Label.TextProperty, "Caption");

                    Label shortLabel = new Label
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                        FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    shortLabel.SetBinding(Label.TextProperty, "Shortcut");

                    grid.Children.Add(img, 0, 0);
                    grid.Children.Add(label, 1, 0);
                    grid.Children.Add(shortLabel, 2, 0);
                    return new ViewCell
                    {
                        View = grid
                    };
                }),
            };

            _listView.ItemSelected += ListView_ItemSelected;
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // The handler clears SelectedItem at the end, which raises ItemSelected again with
                // a null item. This return ends that second call. Clearing the selection also lets
                // the same entry be chosen again.
                if (e.SelectedItem == null)
                {
                    return;
                }
                MenuOption option = e.SelectedItem as MenuOption;
                // Closes the drawer before the quantity change runs, so the detail page is visible
                // during it.
                _masterDetailPage.IsPresented = false;

                if ((int)(option.Tag) == 0)
                {
                    await _detailPage.ChangeRowQuantityAsync();
                }

                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                // Any failure here, including a selected item that is not a MenuOption, is
                // reported through the common error display instead of escaping the async void
                // handler.
                WMDMExceptionHandle.ShowErrorMessage(this, nameof(LicensePlateAssignDialogMenu), ex, true);
            }
        }

        private async void KeyManager_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            // Upper-casing makes the match case-insensitive. Keys other than ENTER are ignored.
            switch (e.Key.ToUpper())
            {
                case "ENTER":
                    await _detailPage.ChangeRowQuantityAsync();
                    break;
            }
        }

    }

    public class LicensePlateAssignMasterDetail : MasterDetailPage
    {
        public LicensePlateAssignMasterDetail(TaskCompletionSource<LPAssignDialogResult> tcs, LicensePlate lpDocument, List<LPRequiredLine> documentItems, bool pickToTote, bool useAllLines)
        {
            try
            {
                NavigationPage.SetHasNavigationBar(this, false);
                // The dialog receives this page so it can reach its container. The menu receives
                // both the dialog and this page.
                LicensePlateAssignDialog detail = new LicensePlateAssignDialog(tcs, lpDocument, documentItems, this, pickToTote, useAllLines);
                Master = new LicensePlateAssignDialogMenu(detail, this);
                Detail = new NavigationPage(detail);
                // The menu behaviour comes from configuration as a number and is cast directly to
                // the Xamarin.Forms enum.
                MasterBehavior = (MasterBehavior)ConfigManager.Instance.MenuBehavior;
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, nameof(LicensePlateAssignMasterDetail), ex, true);
            }
        }
    }
}
