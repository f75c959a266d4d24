/*
 * Shows a modal page with one on/off switch and returns its state, or a cancel, through a
 * TaskCompletionSource. ShowCheckboxDialog pushes the page and returns the task. OK, Cancel and
 * the back action each pop the page before setting the result, and the _closing flag lets only the
 * first of them complete it. Handlers are attached while the page is visible and detached when it
 * disappears.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class CheckboxDialog : BaseOKCancelDialogPage
    {
        TaskCompletionSource<CheckboxDialogResult> _tcs;
        /// <summary>
        /// Guards the single SetResult call, so a second close event returns early instead of
        /// throwing.
        /// </summary>
        bool _closing;
        Xamarin.Forms.Switch _switch;

        public CheckboxDialog(TaskCompletionSource<CheckboxDialogResult> tcs, string title, string prompt, bool toggled) : base(true)
        {
            _tcs = tcs;

            _lblTitle.Text = title;
            // Here the prompt goes to the base prompt area, not into the control itself.
            PromptText = prompt;

            _switch = new Xamarin.Forms.Switch()
            {
                IsToggled = toggled,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Start
            };

            _slDialogContent.Children.Add(_switch);

            _slScrollView.Content = _slDialogContent;

            // A switch needs no text input, so the keyboard button is hidden.
            _OkCancelBar.KeyboardButton.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            OnBackPressed += CheckboxDialog_OnBackPressed;

            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            OnBackPressed -= CheckboxDialog_OnBackPressed;

            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;

            base.OnDisappearing();
        }

        private async void CheckboxDialog_OnBackPressed(Object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            // dismiss the dialog before leave from keyboard handler
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            // A cancel always reports false, whatever the switch position, so callers must check
            // the DialogResult before trusting the value.
            _tcs.SetResult(new CheckboxDialogResult(false, Portable.Enums.DialogResult.Cancel));
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new CheckboxDialogResult(false, Portable.Enums.DialogResult.Cancel));
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            // The switch is read after the pop, while the page object still holds its state.
            // Example: toggled starts true, the user flips it off and taps OK, and the result is
            // (false, OK).
            _tcs.SetResult(new CheckboxDialogResult(_switch.IsToggled, Portable.Enums.DialogResult.OK));
        }

        public static Task<CheckboxDialogResult> ShowCheckboxDialog(INavigation navigation, string title, string prompt, bool toggled)
        {
            var _tcs = new TaskCompletionSource<CheckboxDialogResult>();
            navigation.PushModalAsync(new CheckboxDialog(_tcs, title, prompt, toggled), ConfigManager.Instance.ShowPageAnimations);
            return _tcs.Task;
        }

    }


}
