/*
 * Shows a modal page with a drop-down of string options and returns the chosen text and index
 * through a TaskCompletionSource. OK and a scanner Enter press both go through DoOK. DoOK first
 * checks that a choice exists when one is required, then pops the page and completes the task,
 * with _isClosing allowing a single completion. Cancel and back pop the page and report null text
 * and index -1 without consulting that flag. The file also defines TableLookupDialogResult, a
 * plain holder that pairs a dictionary of named values with a DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class ChoosePickerDialog : BaseOKCancelDialogPage
    {
        TaskCompletionSource<ChooseOptionDialogResult> _tcs;
        /// <summary>
        /// Set only inside DoOK, and only once validation has passed.
        /// </summary>
        bool _isClosing;
        public Picker _picker;

        /// <summary>
        /// When true, pressing OK with nothing selected shows an error instead of closing.
        /// </summary>
        bool Required { get; set; }

        public ChoosePickerDialog(TaskCompletionSource<ChooseOptionDialogResult> tcs, string title, string prompt, List<string> pickerOptions, int defaultIndex, bool required) : base(true)
        {
            _tcs = tcs;
            Required = required;

            _lblTitle.Text = title;
            PromptText = prompt;

            _picker = new Picker
            {
                Title = title,
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };
            foreach (var option in pickerOptions)
            {
                _picker.Items.Add(option);
            }
            // A defaultIndex of -1 leaves nothing selected, which Required then rejects on OK.
            _picker.SelectedIndex = defaultIndex;

            _slDialogContent.Children.Add(_picker);

            _OkCancelBar.KeyboardButton.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            // Subscribed only while the page is visible, so Enter presses reach this dialog only
            // when it is on screen.
            App.KeyManager.EnterPressed += KeyManager_EnterPressed;
            OnBackPressed += ChoosePickerDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            App.KeyManager.EnterPressed -= KeyManager_EnterPressed;
            OnBackPressed -= ChoosePickerDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;

            base.OnDisappearing();
        }

        /// <summary>
        /// Accept scanner input by listening to the App.KeyManager.EnterPressed event.
        /// </summary>
        private async void KeyManager_EnterPressed(object sender, KeyPressedEventArgs e)
        {
            // The key press is marked handled before the await, so it is consumed whatever DoOK
            // decides.
            e.Handled = true;

            await DoOK();
        }

        private async void ChoosePickerDialog_OnBackPressed(Object sender, EventArgs e)
        {
            // dismiss the dialog before leave from keyboard handler
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new ChooseOptionDialogResult(null, -1, DialogResult.Cancel));
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new ChooseOptionDialogResult(null, -1, DialogResult.Cancel));
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            await DoOK();
        }

        private async Task DoOK()
        {
            // Both conditions must hold. A failed validation leaves _isClosing false, so the user
            // can choose an option and press OK again.
            if (await ValidateValue() && !_isClosing)
            {
                _isClosing = true;
                // With no selection, which passes only when not Required, the result is an empty
                // string with index -1.
                string value = "";
                if (_picker.SelectedItem != null)
                {
                    value = _picker.SelectedItem.ToString();
                }
                await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
                // Example: with options X, Y, Z and Y chosen, the result is ("Y", 1, OK).
                _tcs.SetResult(new ChooseOptionDialogResult(value, _picker.SelectedIndex, Portable.Enums.DialogResult.OK));
            }
        }

        private async Task<bool> ValidateValue()
        {
            if (Required == true && _picker.SelectedItem == null)
            {
                // After showing the message and refocusing the picker, it returns false, which
                // keeps the dialog open.
                await Messages.ShowError(null, TranslationManager.Instance.GetTranslation("err_must_enter_value"));
                _picker.Focus();
                return false;
            }
            return true;
        }
        public static Task<ChooseOptionDialogResult> ShowChoosePickerDialog(INavigation navigation, string title, string prompt, List<string> pickerOptions, int defaultIndex, bool required)
        {
            var _tcs = new TaskCompletionSource<ChooseOptionDialogResult>();
            navigation.PushModalAsync(new ChoosePickerDialog(_tcs, title, prompt, pickerOptions, defaultIndex, required), ConfigManager.Instance.ShowPageAnimations);
            return _tcs.Task;
        }
    }

    /// <summary>
    /// Pairs a string-keyed dictionary of values with the DialogResult that says whether they
    /// apply. It only holds data and has no behaviour of its own.
    /// </summary>
    public class TableLookupDialogResult
    {
        public Dictionary<string, object> ActionResults { get; set; }
        public DialogResult DialogResult { get; set; }

        public TableLookupDialogResult(Dictionary<string, object> actionResults, DialogResult result)
        {
            ActionResults = actionResults;
            DialogResult = result;
        }
    }


}
