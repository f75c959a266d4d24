/*
 * Shows a modal page with a date picker and returns the chosen date, or a cancel, through a
 * TaskCompletionSource. The dialog closes on OK or as soon as the picker reports a new date. Both
 * routes meet in DoOK, where the _closing flag lets only the first one complete the task. Cancel
 * and the back action report ConfigManager.Instance.MinDate with a Cancel result. Handlers are
 * attached only while the page is visible.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    /// <summary>
    ///  Usage: DateDialogResult result = await ChooseDateDialog.ShowChooseDateDialog(Navigation, "Choose Date", "Please prompt", DateTime.Now, "MM/dd/yyyy");
    /// </summary>
    public class ChooseDateDialog : BaseOKCancelDialogPage
    {
        TaskCompletionSource<DateDialogResult> _tcs;
        bool _closing;
        public DatePicker _datepicker;

        public ChooseDateDialog(TaskCompletionSource<DateDialogResult> tcs, string title, string prompt, DateTime defaultDate, string dateFormat) : base(true)
        {
            _tcs = tcs;
            _lblTitle.Text = title;
            PromptText = prompt;

            // A null or empty format falls back to the current culture's short date pattern, for
            // example M/d/yyyy under en-US.
            if (string.IsNullOrEmpty(dateFormat))
            {
                dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            }
            // Date is set here, before DateSelected is subscribed in OnAppearing, so the initial
            // value never closes the dialog.
            _datepicker = new DatePicker { Format = dateFormat, Date = defaultDate };

            _slDialogContent.Children.Add(_datepicker);
        }

        protected override void OnAppearing()
        {
            OnBackPressed += ChooseDateDialog_OnBackPressed;
            _datepicker.DateSelected += _datepicker_DateSelected;
            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;
            _datepicker.Focus();

            base.OnAppearing();
        }

        /// <summary>
        /// DateSelected is raised only when the date actually changes. Re-picking the default date
        /// therefore leaves the dialog open until OK is tapped.
        /// </summary>
        private async void _datepicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            await DoOK();
        }

        protected override void OnDisappearing()
        {
            // DateSelected is detached here and attached again when the page reappears.
            _datepicker.DateSelected -= _datepicker_DateSelected;
            OnBackPressed -= ChooseDateDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;

            base.OnDisappearing();
        }

        private async void ChooseDateDialog_OnBackPressed(Object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            // dismiss the dialog before leave from keyboard handler
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            // MinDate is only the cancel value, so callers must check the DialogResult rather than
            // the date.
            _tcs.SetResult(new DateDialogResult(ConfigManager.Instance.MinDate, Portable.Enums.DialogResult.Cancel));
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new DateDialogResult(ConfigManager.Instance.MinDate, Portable.Enums.DialogResult.Cancel));
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            await DoOK();
        }

        /// <summary>
        /// Shared by OK and date selection; if both fire, only the first closes the dialog.
        /// </summary>
        private async Task DoOK()
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            // The date is read after the pop; for a close triggered by DateSelected it already
            // holds the newly picked value.
            _tcs.SetResult(new DateDialogResult(_datepicker.Date, Portable.Enums.DialogResult.OK));
        }

        public static Task<DateDialogResult> ShowChooseDateDialog(INavigation navigation, string title, string prompt, DateTime defaultDate, string dateFormat)
        {
            // The returned task ends when the user closes the dialog, not when the push finishes.
            var _tcs = new TaskCompletionSource<DateDialogResult>();
            navigation.PushModalAsync(new ChooseDateDialog(_tcs, title, prompt, defaultDate, dateFormat), ConfigManager.Instance.ShowPageAnimations);
            return _tcs.Task;
        }

    }


}
