using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using SyvaZa.WarehouseInsight.Portable;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI
{
    /// <summary>
    /// Bar with OK and Cancel buttons in equal star columns and a fixed 50-unit middle column for
    /// the keyboard button. Callers attach their own Clicked handlers to OK and Cancel.
    /// </summary>
    public class DialogOKCancelBar : Grid
    {
        public Button OKButton;
        public Button CancelButton;
        public Button KeyboardButton;

        public DialogOKCancelBar()
        {
            OKButton = new Button
            {
                Text = TranslationManager.Instance.GetTranslation("btn_ok"),
                BackgroundColor = ColorCollections.ButtonBG,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };

            CancelButton = new Button
            {
                Text = TranslationManager.Instance.GetTranslation("btn_cancel"),
                BackgroundColor = ColorCollections.ButtonBG,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };

            KeyboardButton = new Button
            {
                Image = "keyboard.png",
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                Opacity = 1.0,
                BorderWidth = 2,
                CornerRadius = 2,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                //Keyboard image is hidden.  The button still has a Clicked method that will invoke
                //the keyboard, and the image can be set to visible if needed.
                IsVisible = false
            };
            KeyboardButton.Clicked += KeyboardButton_Clicked;
            
            RowSpacing = 0;
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            //Two equal button columns with a spacer column for the Keyboard Button.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            Children.Add(OKButton, 0, 0);
            Children.Add(KeyboardButton, 1, 0);
            Children.Add(CancelButton, 2, 0);
        }

        /// <summary>
        /// Invokes the Keyboard on the device for text input
        /// </summary>
        private void KeyboardButton_Clicked(object sender, System.EventArgs e)
        {
            // Throws if no IKeyboardHelper is registered with the DependencyService for this
            // platform.
            DependencyService.Get<IKeyboardHelper>().ShowKeyboard();
        }
    }
}
