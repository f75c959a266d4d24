/*
 * Shows a modal list of captions, each with a switch bound to the item's Checked value, and
 * reports only whether the user pressed OK or cancelled. The caller's collection is the data
 * itself. Switch.IsToggled binds two-way by default, so each flip is written straight back to the
 * item's Checked, and the caller reads the new states from its own collection after awaiting. The
 * constructor takes the TaskCompletionSource, so whoever creates the page also pushes it and
 * awaits the task. OK, Cancel and back each pop first and then set the result, with _closing
 * letting only the first one complete it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class CheckboxListDialog : BaseOKCancelDialogPage
    {
        /// <summary>
        /// Protected, like _closing and _listView, so subclasses share the same close logic and
        /// list.
        /// </summary>
        protected TaskCompletionSource<DialogResult> _tcs;
        protected bool _closing;
        protected ListView _listView;

        protected ObservableCollection<CheckboxListData> _availColumns = new ObservableCollection<CheckboxListData>();

        public CheckboxListDialog(TaskCompletionSource<DialogResult> tcs, string title, ObservableCollection<CheckboxListData> data) : base(false)
        {
            _tcs = tcs;
            _listView = new ListView();

            _lblTitle.Text = title;
            _OkCancelBar.KeyboardButton.IsVisible = false;
            // Each row is a two-column grid. The caption takes the remaining width (Star) and the
            // switch its natural width (Auto), so long captions wrap instead of pushing the switch
            // off screen.
            _listView.ItemTemplate = new DataTemplate(() =>
            {
                var grid = new Grid();

                var lblColumn = new Label
                {
                    TextColor = Color.Black,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                lblColumn.SetBinding(Label.TextProperty, "Caption");

                var Checkbox = new Xamarin.Forms.Switch();
                // The default two-way binding of IsToggled updates the bound item the moment the
                // switch moves, not only on OK.
                Checkbox.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "Checked"); 


                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                grid.Children.Add(lblColumn, 0, 0);
                grid.Children.Add(Checkbox, 1, 0);

                return new ViewCell { View = grid };
            });
            // The collection is bound directly, so changes made before a Cancel stay in it as
            // well.
            _listView.ItemsSource = data;

            _slDialogContent.Children.Add(_listView);
            _frmContent.Content = _slDialogContent;
        }


        protected override void OnAppearing()
        {
            OnBackPressed += CheckboxListDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            OnBackPressed -= CheckboxListDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;

            base.OnDisappearing();
        }

        private async void CheckboxListDialog_OnBackPressed(Object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            // dismiss the dialog before leave from keyboard handler
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            // A cancel does not undo toggles already written to the items.
            _tcs.SetResult(DialogResult.Cancel);
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(DialogResult.Cancel);
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(DialogResult.OK);
        }

    }
}
