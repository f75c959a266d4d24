/*
 * Shows a modal dialog for rearranging and editing a list of column descriptions. The page holds
 * the caller's ObservableCollection and edits it in place. Selecting a row shows a properties
 * panel whose switch and width entry write straight back to the selected item. The up and down
 * images swap items within the same collection. OK, Cancel and Back each pop the modal page once,
 * guarded by _closing, and then complete the caller's TaskCompletionSource with OK or Cancel.
 * Cancel does not undo changes, because every change is already stored in the shared items. Event
 * handlers for those three actions are attached in OnAppearing and detached in OnDisappearing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages
{
    /// <summary>
    /// One entry per column. Index, Location and ColumnName are carried through the dialog
    /// unchanged, and the list position of each item carries the order.
    /// </summary>
    public class ColumnChooserData
    {
        public enum ColumnLocation
        {
            Grid,
            Footer
        }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public int Index { get; set; }
        public double Width { get; set; }
        public ColumnLocation Location { get; set; }
        public string ColumnName { get; set; }
    }
    public class GridChooseColumnsPage : BaseOKCancelDialogPage
    {
        /// <summary>
        /// Supplied by the caller, who awaits its Task. It receives exactly one result because
        /// _closing blocks a second close.
        /// </summary>
        protected TaskCompletionSource<DialogResult> _tcs;
        /// <summary>
        /// Set by the first close action. Any later tap on OK, Cancel or Back returns early, so the
        /// page is not popped twice and SetResult is not called twice, which would throw.
        /// </summary>
        private bool _closing;

        protected ListView _listView;
        protected Image _btnUp;
        protected Image _btnDown;
        ObservableCollection<ColumnChooserData> _data;
        Frame _frameListView;
        Frame _frameUpDown;
        Frame _frameProperties;
        Switch _swIsVisible;
        NumericEntry _edtWidth;
        Picker _cmbLocation;

        private bool CardView { get; set; }

        /// <summary>
        /// data must contain at least one item, because the constructor ends by selecting _data[0].
        /// cardView hides the width row, since card layouts are not sized by column width.
        /// </summary>
        public GridChooseColumnsPage(TaskCompletionSource<DialogResult> tcs, string title, ObservableCollection<ColumnChooserData> data, bool cardView) : base(false)
        {
            _tcs = tcs;
            _data = data;
            CardView = cardView;

            _listView = new ListView();
            _lblTitle.Text = title;
            _OkCancelBar.KeyboardButton.IsVisible = false;
            _lblMessage.IsVisible = false;

            Grid baseGrid = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // Two columns (the list stretches, the arrows take their natural width) and three
            // rows. Row 0 is left empty, row 1 holds the list and the arrows and stretches, and
            // row 2 holds the properties panel across both columns.
            baseGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            baseGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            baseGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            baseGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            baseGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            CreateListView();
            _listView.ItemSelected += ListColumn_ItemSelected;
            baseGrid.Children.Add(_frameListView, 0, 1);

            CreateUpDownPanel();
            baseGrid.Children.Add(_frameUpDown, 1, 1);

            CreatePropertiesPanel();
            Grid.SetColumnSpan(_frameProperties, 2);
            baseGrid.Children.Add(_frameProperties, 0, 2);

            _slDialogContent.Children.Add(baseGrid);
            _frmContent.Content = _slDialogContent;
            _frmContent.BorderColor = Color.Transparent;
            _frmContent.Padding = 0;

            // Setting the first item as selected raises ItemSelected, which fills the properties
            // panel and shows it.
            _listView.SelectedItem = _data[0];
        }
        /// <summary>
        /// Handlers are attached here and removed in OnDisappearing, so a page that appears again
        /// does not get them twice.
        /// </summary>
        protected override void OnAppearing()
        {
            this.OnBackPressed += CheckboxListDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            this.OnBackPressed -= CheckboxListDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;
            base.OnDisappearing();
        }
        /// <summary>
        /// The modal page is popped before the result is set, so code awaiting _tcs.Task resumes
        /// only after the dialog is gone.
        /// </summary>
        private async void CheckboxListDialog_OnBackPressed(object sender, EventArgs e)
        {
            if (_closing)
                return;
            _closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(DialogResult.Cancel);
            return;
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_closing)
                return;
            _closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(DialogResult.Cancel);
        }

        /// <summary>
        /// OK only reports the result: order, visibility and width were already written to the
        /// items in _data while the user edited them.
        /// </summary>
        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            if (_closing)
                return;
            _closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(DialogResult.OK);
        }

        /// <summary>
        /// Appends a colon, so "Width" becomes "Width:".
        /// </summary>
        private Label CreatePropertyLabel(string text)
        {
            Label retVal = new Label()
            {
                IsVisible = true,
                TextColor = ColorCollections.Black,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                Text = string.Format("{0}:", text),
                VerticalOptions = LayoutOptions.Center
            };
            return retVal;
        }
        /// <summary>
        /// The panel starts hidden and appears only once a list item is selected. Its three rows
        /// are label and editor pairs, with the label taking one third of the width and the editor
        /// two thirds.
        /// </summary>
        private void CreatePropertiesPanel()
        {
            _frameProperties = new Frame()
            {
                BorderColor = ColorCollections.PanelBorder,
                Margin = new Thickness(0, 5, 0, 0),
                Padding = 5,
                IsVisible = false
            };

            Grid propertiesPanel = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            propertiesPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            propertiesPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            propertiesPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            propertiesPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            propertiesPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            Label lblIsVisible = CreatePropertyLabel("Visible");
            _swIsVisible = new Switch()
            {
                IsToggled = true,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };
            _swIsVisible.Toggled += ColumnVisible_Toggled;
            propertiesPanel.Children.Add(lblIsVisible, 0, 0);
            propertiesPanel.Children.Add(_swIsVisible, 1, 0);

            Label lblWidth = CreatePropertyLabel("Width");
            _edtWidth = new NumericEntry()
            {
                MinimumValue = 0,
                DecimalPlaces = 0,
                VerticalOptions = LayoutOptions.End,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };

            _edtWidth.TextChanged += ColumnWidth_TextChanged;
            propertiesPanel.Children.Add(lblWidth, 0, 1);
            propertiesPanel.Children.Add(_edtWidth, 1, 1);

            Label lblLocation = CreatePropertyLabel("Location");
            _cmbLocation = new Picker()
            {
                VerticalOptions = LayoutOptions.End,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };
            _cmbLocation.Items.Add("Grid");
            _cmbLocation.Items.Add("Footer");
            propertiesPanel.Children.Add(lblLocation, 0, 2);
            propertiesPanel.Children.Add(_cmbLocation, 1, 2);
            // The width row is hidden in card view. The location row is always hidden, so Location
            // cannot be edited here.
            lblWidth.IsVisible = !CardView;
            _edtWidth.IsVisible = !CardView;
            lblLocation.IsVisible = false;
            _cmbLocation.IsVisible = false;

            _frameProperties.Content = propertiesPanel;
        }

        /// <summary>
        /// Loads the selected item into the editors. Setting IsToggled and Text raises Toggled and
        /// TextChanged, which write the values back to the same item. For example, a Width of 120.6
        /// is shown as "121", and TextChanged then stores the entry's value for that text. A null
        /// selection hides the panel.
        /// </summary>
        private void ListColumn_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (_listView.SelectedItem != null)
            {
                _frameProperties.IsVisible = true;
                ColumnChooserData cd = _listView.SelectedItem as ColumnChooserData;
                _swIsVisible.IsToggled = cd.Visible;
                _edtWidth.Text = System.Math.Round(cd.Width).ToString();
                _cmbLocation.SelectedItem = cd.Location;
            }
            else
                _frameProperties.IsVisible = false;
        }

        /// <summary>
        /// Runs on every keystroke, so Width follows the entry as it is typed. Nothing is written
        /// when no item is selected.
        /// </summary>
        private void ColumnWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_listView.SelectedItem != null)
                (_listView.SelectedItem as ColumnChooserData).Width = _edtWidth.GetValueAsDouble();
        }

        private void ColumnVisible_Toggled(object sender, ToggledEventArgs e)
        {
            if (_listView.SelectedItem != null)
                (_listView.SelectedItem as ColumnChooserData).Visible = _swIsVisible.IsToggled;
        }

        private void CreateListView()
        {
            _frameListView = new Frame()
            {
                BorderColor = ColorCollections.PanelBorder,
                Margin = 0,
                Padding = 5
            };
            // Each row shows only the item's Caption, wrapping long captions.
            _listView.ItemTemplate = new DataTemplate(() =>
            {
                Label lblText = new Label
                {
                    TextColor = Color.Black,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap
                };

                lblText.SetBinding(Label.TextProperty, "Caption");

                return new ViewCell { View = lblText };
            });

            _listView.ItemsSource = _data;
            _frameListView.Content = _listView;
        }

        private void CreateUpDownPanel()
        {
            _frameUpDown = new Frame()
            {
                BorderColor = ColorCollections.PanelBorder,
                BackgroundColor = ColorCollections.HeaderPanelBG,
                Margin = new Thickness(5, 0, 0, 0),
                Padding = 5
            };

            StackLayout upDownStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            _btnUp = new Image()
            {
                BackgroundColor = Color.Transparent,
                Source = "up_icon_32x32.png",
                Margin = new Thickness(0, 0, 0, 10)
            };
            TapGestureRecognizer tapGestureRecognizerUp = new TapGestureRecognizer();
            tapGestureRecognizerUp.Tapped += BtnUpGestureRecognizer_Tapped;
            _btnUp.GestureRecognizers.Add(tapGestureRecognizerUp);

            upDownStack.Children.Add(_btnUp);

            _btnDown = new Image()
            {
                BackgroundColor = Color.Transparent,
                Source = "down_icon_32x32.png",
                Margin = new Thickness(0, 10, 0, 0)
            };
            TapGestureRecognizer tapGestureRecognizerDown = new TapGestureRecognizer();
            tapGestureRecognizerDown.Tapped += BtnDownGestureRecognizer_Tapped;
            _btnDown.GestureRecognizers.Add(tapGestureRecognizerDown);

            upDownStack.Children.Add(_btnDown);
            _frameUpDown.Content = upDownStack;
        }
        /// <summary>
        /// Moves the selected item one place later. For example, with A, B, C and B selected (index
        /// 1), it swaps indexes 1 and 2 to give A, C, B and reselects B at index 2. Nothing happens
        /// when the last item is selected.
        /// </summary>
        private void BtnDownGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (_listView.SelectedItem != null)
            {
                ColumnChooserData cd = _listView.SelectedItem as ColumnChooserData;
                int index = _data.IndexOf(cd);
                if (index < _data.Count - 1)
                {
                    Swap(_data, index, index + 1);
                    // The same object is still selected after the swap, so clearing the selection
                    // first makes the next assignment a real change and raises ItemSelected again.
                    // The clear briefly hides the properties panel.
                    _listView.SelectedItem = null;
                    _listView.SelectedItem = _data[index + 1];
                }
            }
        }

        private void BtnUpGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (_listView.SelectedItem != null)
            {
                ColumnChooserData cd = _listView.SelectedItem as ColumnChooserData;
                int index = _data.IndexOf(cd);
                if (index > 0)
                {
                    Swap(_data, index, index - 1);
                    _listView.SelectedItem = null;
                    _listView.SelectedItem = _data[index - 1];
                }
            }
        }


        /// <summary>
        /// Swaps through the indexer. On an ObservableCollection each assignment raises a replace
        /// notification, so the bound ListView redraws both rows.
        /// </summary>
        public static void Swap<T>(IList<T> list, int indexA, int indexB)
        {
            T tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
        }
    }
}
