/*
 * Shows a modal page with one button per option plus a Cancel button, and returns the chosen label
 * and its index through a TaskCompletionSource. Each option button's click handler pops the page
 * and completes the task itself. For that reason the base OK/Cancel bar is hidden and only the
 * back action is wired in OnAppearing. The _closing flag is shared by all buttons and the back
 * handler, so only the first close completes the task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class ChooseButtonDialog : BaseOKCancelDialogPage
    {
        TaskCompletionSource<ChooseOptionDialogResult> _tcs;
        bool _closing;

        public ChooseButtonDialog(TaskCompletionSource<ChooseOptionDialogResult> tcs, string title, string prompt, List<string> buttonOptions, int defaultIndex) : base(true)
        {
            _tcs = tcs;

            _lblTitle.Text = title;
            PromptText = prompt;

            var layout = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand };
            List<Button> btnGroup = new List<Button>(); // defaultIndex will put focus to this button

            foreach (var option in buttonOptions)
            {
                Button button = new Button { Text = option, BackgroundColor = ColorCollections.ButtonBG, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) };

                // Each lambda captures its own button, so the text read here is the text of the
                // button that was clicked.
                button.Clicked += async (s, e) =>
                {
                    if (_closing) return;
                    _closing = true;
                    await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
                    // The index is looked up by label, so duplicate labels resolve to the first
                    // match. With options A, B, A, tapping the third button returns index 0.
                    tcs.SetResult(new ChooseOptionDialogResult(button.Text, buttonOptions.IndexOf(button.Text), Portable.Enums.DialogResult.OK));
                };

                layout.Children.Add(button);
                btnGroup.Add(button);
            }

            Button btnCancel;
            // The Cancel button is added last, below all options, and is not in btnGroup, so
            // defaultIndex can never select it.
            btnCancel = new Button { Text = TranslationManager.Instance.GetTranslation("btn_cancel"), WidthRequest = 100, BackgroundColor = ColorCollections.ButtonBG };

            btnCancel.Clicked += async (s, e) =>
            {
                if (_closing) return;
                _closing = true;
                await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
                // The Cancel button returns an empty label, while the back action returns null;
                // both report index -1.
                tcs.SetResult(new ChooseOptionDialogResult("", -1, Portable.Enums.DialogResult.Cancel));
            };

            layout.Children.Add(btnCancel);

            // Out-of-range values, including -1, skip the focus step.
            if (defaultIndex >= 0 && defaultIndex < btnGroup.Count)
            {
                btnGroup[defaultIndex].Focus();
            }

            _slDialogContent.Children.Add(layout);

            _OkCancelBar.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            OnBackPressed += ChoosePickerDialog_OnBackPressed;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            OnBackPressed -= ChoosePickerDialog_OnBackPressed;

            base.OnDisappearing();
        }

        private async void ChoosePickerDialog_OnBackPressed(Object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            // dismiss the dialog before leave from keyboard handler
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new ChooseOptionDialogResult(null, -1, Portable.Enums.DialogResult.Cancel));
        }

    }


}
