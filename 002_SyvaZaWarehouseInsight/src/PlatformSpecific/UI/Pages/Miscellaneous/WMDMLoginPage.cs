/*
 * Shows a pushed login page that reports its outcome through a TaskCompletionSource.
 * ShowLoginDialog creates that source, pushes the page and hands the caller the task. The task
 * completes with OK after a successful login and pop, or with Cancel when the back button is
 * pressed. Logins can start from the button, the Enter key, either entry's Completed event, or a
 * badge or text barcode scan. All of these funnel into OnLoginPress, which allows one attempt at a
 * time. DoLogin sets the credentials and tests them on a background task, recording any failure in
 * _lastException for OnLoginPress to report. The choice between Windows and user login selects
 * titles, instruction text, which credentials are set and which ID is logged.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Miscellaneous
{
    public class WMDMLoginPage : ContentPage
    {
        private WMDMEntry edtUserName;
        private WMDMEntry edtPassword;
        private Xamarin.Forms.Switch swRememberMe;
        private Button LoginButton;

        /// <summary>
        /// Holds the failure from the most recent DoLogin attempt, or null when it succeeded. It is
        /// reset at the start of each attempt.
        /// </summary>
        private Exception _lastException;
        /// <summary>
        /// Re-entrancy flag. It is true while OnLoginPress is running, so a second trigger such as
        /// Enter during a button-started login returns at once.
        /// </summary>
        private bool _checkingLogin;

        /// <summary>
        /// Completed with OK after a successful login, or with Cancel on back. TrySetResult is used
        /// on both paths, so whichever comes first wins and the other is ignored.
        /// </summary>
        private TaskCompletionSource<DialogResult> _tcs;

        protected Grid _gridLayoutMain;
        /// <summary>
        /// Both properties trim the entry text, so surrounding spaces are never sent to
        /// UserManager.
        /// </summary>
        public string Username { get { return edtUserName.Text.Trim(); } }
        public string Password { get { return edtPassword.Text.Trim(); } }
        protected bool WindowsLoginMode { get; set; }
        public bool BadgedScanned { get; set; }
        public bool RememberMe { get { return swRememberMe.IsToggled; } set { swRememberMe.IsToggled = value; } }

        private String DefaultUserName { get; set; }
        private String DefaultPassword { get; set; }

        public AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        public ActivityIndicator activityIndicator = new ActivityIndicator();

        public WMDMLoginPage(TaskCompletionSource<DialogResult> tcs, bool windowsLoginMode, string defaultUserName, string defaultPassword)
        {
            _tcs = tcs;

            WindowsLoginMode = windowsLoginMode;
            BadgedScanned = false;
            DefaultUserName = defaultUserName;
            DefaultPassword = defaultPassword;

            if (WindowsLoginMode)
            {
                Title = TranslationManager.Instance.GetTranslation("login_title_windows");
            }
            else
            {
                Title = TranslationManager.Instance.GetTranslation("login_title_user");
            }

            _gridLayoutMain = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            _gridLayoutMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The grid is laid out proportionally over the whole layout (0,0,1,1). The activity
            // indicator is auto-sized at the centre (0.5,0.5) and added after the grid, so it
            // draws on top of the form.
            AbsoluteLayout.SetLayoutFlags(_gridLayoutMain, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(_gridLayoutMain,
                new Rectangle(0f, 0f, 1, 1));

            AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(activityIndicator,
                new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            activityIndicator.Color = ColorCollections.ActivityIndicator;

            absoluteLayout.Children.Add(_gridLayoutMain);
            absoluteLayout.Children.Add(activityIndicator);
            absoluteLayout.Padding = 10;

            // Each Create method appends one Auto row and places its view at a fixed row index
            // from 0 to 4, so this call order must match those indexes. CreateRememberMeControl
            // also reads edtUserName, so it has to run after the user-name entry exists.
            CreateHeaderImage();
            CreateInstructionLabel();
            CreateUserNamePasswordControls();
            CreateRememberMeControl();
            CreateLoginButton();


            Content = absoluteLayout;
        }

        /// <summary>
        /// Key events are subscribed here and removed in OnDisappearing, so scans and Enter presses
        /// reach this page only while it is shown. A page that reappears does not end up with
        /// duplicate handlers.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            App.KeyManager.EnterPressed += KeyManager_EnterPressed;
            App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;


            await Task.Delay(500);

            // After a 500 ms wait, focus goes to the first blank field. For example, a remembered
            // user name with an empty password puts the cursor in the password entry. When both
            // fields are filled, the login button gets focus.
            if ((edtUserName.Text ?? "").Trim().Equals(""))
            {
                edtUserName.Focus();
            }
            else if ((edtPassword.Text ?? "").Trim().Equals(""))
            {
                edtPassword.Focus();
            }
            else
            {
                LoginButton.Focus();
            }

            DependencyService.Get<ICameraScannerOverlay>().SetOverlayVisible(ConfigManager.Instance.UseCameraScanner);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            App.KeyManager.EnterPressed -= KeyManager_EnterPressed;
            App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
        }

        private void CreateHeaderImage()
        {
            var image = new Image
            {
                Source = ImageSource.FromResource("SyvaZa.WarehouseInsight.Resources.userblue64x64.png"),
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(10, 10, 10, 10)
            };

            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _gridLayoutMain.Children.Add(image, 0, 0);
        }

        private void CreateInstructionLabel()
        {
            var lblInstructions = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                TextColor = Color.Black
            };

            if (WindowsLoginMode)
            {
                lblInstructions.Text = TranslationManager.Instance.GetTranslation("login_instruction_windows");
            }
            else
            {
                lblInstructions.Text = TranslationManager.Instance.GetTranslation("login_instruction_user");
            }

            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _gridLayoutMain.Children.Add(lblInstructions, 0, 1);
        }

        private void CreateUserNamePasswordControls()
        {
            var fUserNamePassword = new Frame { BorderColor = ColorCollections.PanelBorder, BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, CornerRadius = 8, Padding = 10 };

            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _gridLayoutMain.Children.Add(fUserNamePassword, 0, 2);

            var slUserNamePassword = new StackLayout();

            CreateUserNameControl(slUserNamePassword);
            CreatePasswordControl(slUserNamePassword);

            fUserNamePassword.Content = slUserNamePassword;
        }

        private void CreateUserNameControl(StackLayout slPanel)
        {
            edtUserName = new WMDMEntry
            {
                Placeholder = TranslationManager.Instance.GetTranslation("login_username"),
                Text = DefaultUserName,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };

            edtUserName.Completed += EdtUserName_Completed;

            slPanel.Children.Add(edtUserName);
        }

        /// <summary>
        /// Waits 500 ms, then logs in if both fields are filled. Otherwise it moves focus to the
        /// password entry only when that entry is empty.
        /// </summary>
        private async void EdtUserName_Completed(object sender, EventArgs e)
        {
            await Task.Delay(500);

            if ((edtUserName.Text != "") && (edtPassword.Text != ""))
            {
                await OnLoginPress();
            }
            else if (edtPassword.Text == "")
            {
                edtPassword.Focus();
            }
        }

        private void CreatePasswordControl(StackLayout slPanel)
        {
            edtPassword = new WMDMEntry
            {
                Placeholder = TranslationManager.Instance.GetTranslation("login_password"),
                IsPassword = true,
                Text = DefaultPassword,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };

            edtPassword.Completed += EdtPassword_Completed;

            slPanel.Children.Add(edtPassword);
        }

        /// <summary>
        /// Mirrors EdtUserName_Completed: it logs in when both fields are filled. Otherwise it
        /// sends focus back to the user-name entry when that entry is empty.
        /// </summary>
        private async void EdtPassword_Completed(object sender, EventArgs e)
        {
            await Task.Delay(500);

            if ((edtUserName.Text != "") && (edtPassword.Text != ""))
            {
                await OnLoginPress();
            }
            else if (edtUserName.Text == "")
            {
                edtUserName.Focus();
            }
        }

        private void CreateRememberMeControl()
        {
            StackLayout slDone = new StackLayout { Orientation = StackOrientation.Horizontal };

            swRememberMe = new Xamarin.Forms.Switch();
            // The switch starts on only when a default user name with non-whitespace text was
            // supplied, meaning it defaults to on when credentials were prefilled.
            swRememberMe.IsToggled = !string.IsNullOrEmpty(edtUserName.Text?.Trim());

            slDone.Children.Add(swRememberMe);

            slDone.Children.Add(new Label
            {
                Text = TranslationManager.Instance.GetTranslation("remember_me"),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            });

            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _gridLayoutMain.Children.Add(slDone, 0, 3);
        }

        private void CreateLoginButton()
        {
            LoginButton = new Button
            {
                Text = TranslationManager.Instance.GetTranslation("login_button"),
                BackgroundColor = ColorCollections.ButtonBG,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                Margin = new Thickness(0,10,0,0)
            };

            LoginButton.Clicked += LoginButton_Clicked;

            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _gridLayoutMain.Children.Add(LoginButton, 0, 4);
        }

        private async void LoginButton_Clicked(object sender, EventArgs e)
        {
            await OnLoginPress();
        }

        /// <summary>
        /// Marks Enter as handled before anything else. With both fields filled it logs in, and
        /// with an empty password it focuses that field. An empty user name with a filled password
        /// does nothing.
        /// </summary>
        private async void KeyManager_EnterPressed(object sender, KeyPressedEventArgs e)
        {
            e.Handled = true;

            if ((edtUserName.Text != "") && (edtPassword.Text !=""))
            {
                await OnLoginPress();
            }
            else if (edtPassword.Text == "")
            {
                edtPassword.Focus();
            }

            return;
        }

        private async void KeyManager_BarcodeEntered(object sender, BarcodeScannedEventArgs e)
        {
            try
            {
                // The barcode is read from KeyManager's last scan with case kept, not from the
                // event arguments.
                Barcode barcode = await BarcodeFactory.GetBarcode(App.KeyManager.LastScannedBarcodeWithCase);

                // A badge fills only the parts it carries, with its password passed through
                // UserManager.DecryptPassword, and marks BadgedScanned. It then focuses the first
                // field still empty after trimming, or logs in when both are filled.
                if (barcode is BadgeBarcode)
                {
                    BadgedScanned = true;

                    if (!string.IsNullOrEmpty(((BadgeBarcode)barcode).Name))
                        edtUserName.Text = ((BadgeBarcode)barcode).Name;

                    if (!string.IsNullOrEmpty(((BadgeBarcode)barcode).Password))
                        edtPassword.Text = UserManager.DecryptPassword(((BadgeBarcode)barcode).Password);

                    if (string.IsNullOrEmpty(Username))
                    {
                        edtUserName.Focus();
                        return;
                    }

                    if (string.IsNullOrEmpty(Password))
                    {
                        edtPassword.Focus();
                        return;
                    }

                    await OnLoginPress();
                }
                else if (barcode is TextOnlyBarcode)
                {
                    if (edtUserName.IsFocused)
                    {
                        edtUserName.Text = ((TextOnlyBarcode)barcode).OriginalBarcode;
                        edtPassword.Focus();
                    }
                    else if (edtPassword.IsFocused)
                    {
                        edtPassword.Text = ((TextOnlyBarcode)barcode).OriginalBarcode;
                    }
                    if ((!string.IsNullOrEmpty(Username)) && (!string.IsNullOrEmpty(Password)))
                    {
                        await OnLoginPress();
                    }
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WMDMLoginPage", ex, true);
            }
        }

        /// <summary>
        /// Returns true so the platform does not pop the page itself. The page pops only when this
        /// call is the one that completed the task with Cancel. If login already completed the
        /// task, the press is swallowed with no navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_tcs.TrySetResult(DialogResult.Cancel))
                Navigation.PopAsync(ConfigManager.Instance.ShowPageAnimations);
            return true;
        }

        /// <summary>
        /// Sets up the busy state, awaits DoLogin, then reports a recorded failure and stops. On
        /// success it saves or deletes the stored credentials according to RememberMe, logs the
        /// user ID for the active mode, and pops and completes with OK. The finally block restores
        /// the button and indicator on every path, including the early returns.
        /// </summary>
        private async Task OnLoginPress()
        {
            try
            {
                if (_checkingLogin)
                {
                    return;
                }

                _checkingLogin = true;
                LoginButton.IsEnabled = false;
                activityIndicator.IsVisible = true;
                activityIndicator.IsRunning = true;
                activityIndicator.IsEnabled = true;

                await DoLogin();

                if (_lastException != null)
                {
                    WMDMExceptionHandle.ShowErrorMessage(this, TranslationManager.Instance.GetTranslation("login_failed"), _lastException, true);
                    return;
                }

                if (RememberMe)
                {
                    UserManager.SaveCredentialsToConfig(WindowsLoginMode);
                }
                else
                {
                    UserManager.DeleteCredentialsFromConfig(WindowsLoginMode);
                }

                if (WindowsLoginMode)
                {
                    App.Logger.Info("Logged In: [{0}]", UserManager.WindowsUserId);
                }
                else
                {
                    App.Logger.Info("Logged In: [{0}]", UserManager.UserId);
                }

                // If back was pressed while the login was running, the task already holds Cancel
                // and the page has been popped, so there is nothing left to do.
                if (_tcs.Task.IsCompleted)
                    return;
                // The pop is awaited before the result is set, so the caller waiting on
                // ShowLoginDialog resumes only after this page has left the stack.
                await Navigation.PopAsync(ConfigManager.Instance.ShowPageAnimations);
                _tcs.TrySetResult(DialogResult.OK);
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, TranslationManager.Instance.GetTranslation("login_failed"), ex, true);
            }
            finally
            {
                _checkingLogin = false;
                LoginButton.IsEnabled = true;
                activityIndicator.IsVisible = false;
                activityIndicator.IsRunning = false;
                activityIndicator.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs the credential setup and TestLogin on a thread-pool task. Exceptions are caught
        /// inside the task and stored in _lastException instead of being thrown, which is why
        /// OnLoginPress checks that field after awaiting.
        /// </summary>
        private async Task DoLogin()
        {
            Task login = Task.Run(async () =>
            {
                try
                {
                    _lastException = null;
                    if (WindowsLoginMode)
                    {
                        UserManager.SetWindowsCredentials(Username, Password);
                    }
                    else
                    {
                        UserManager.SetUserCredentials(Username, Password);
                    }
                    await UserManager.TestLogin(WindowsLoginMode);
                }
                catch (Exception ex)
                {
                    _lastException = ex;
                }
            });

            await login;
        }

        /// <summary>
        /// The push is not awaited, and the returned task stays pending until the page completes it
        /// with OK or Cancel.
        /// </summary>
        public static Task<DialogResult> ShowLoginDialog(bool windowsLoginMode, string defaultUserName, string defaultPassword)
        {
            TaskCompletionSource<DialogResult> tcs = new TaskCompletionSource<DialogResult>();
            Application.Current.MainPage.Navigation.PushAsync(new WMDMLoginPage(tcs, windowsLoginMode, defaultUserName, defaultPassword), ConfigManager.Instance.ShowPageAnimations);
            return tcs.Task;
        }
    }
}
