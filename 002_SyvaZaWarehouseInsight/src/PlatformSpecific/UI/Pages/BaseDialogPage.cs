/*
 * Builds the shared layout for modal dialog pages in Xamarin.Forms. BaseDialogPage consumes the
 * hardware back button and raises OnBackPressed instead, leaving the closing of the page to its
 * listeners. BaseOKCancelDialogPage lays out a four-row grid of title, message, framed content
 * area and button bar. At construction it chooses whether the message sits in its own row or
 * inside a scroll view within the frame. The protected fields give derived pages access to these
 * controls once the base constructor has run.
 */
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using System;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages
{
    public class BaseDialogPage : ContentPage
    {
        public event EventHandler OnBackPressed;

        public BaseDialogPage()
        {

        }


        /// <summary>
        /// Returning true marks the back press as handled, so the platform does not pop the page on
        /// its own.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OnBackPressed?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }


    public class BaseOKCancelDialogPage : BaseDialogPage
    {
        protected Label _lblMessage;
        protected Frame _frmContent;
        protected ScrollView _slScrollView;
		protected StackLayout _slButtons;
        protected Grid _gridMainBody;
        protected WMDMLabel _lblTitle;
        protected DialogOKCancelBar _OkCancelBar;
		
        /// <summary>
        /// Reads straight from the label, so after a null or empty assignment it still returns the
        /// previous text.
        /// </summary>
        public string PromptText {
            get { return _lblMessage.Text; }
            set
            {
                // A null or empty value only hides the label. Otherwise the literal two-character
                // sequence backslash-n becomes a real line break, so "Qty\\nLocation" shows on two
                // lines.
                _lblMessage.IsVisible = !String.IsNullOrEmpty(value);
                if (_lblMessage.IsVisible)
                {
                    _lblMessage.Text = value.Replace("\\n", Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Created at field initialization so it exists before the constructor body runs. It only
        /// receives the message label when useScrollView is true.
        /// </summary>
        protected StackLayout _slDialogContent = new StackLayout();


        public BaseOKCancelDialogPage(Boolean useScrollView)
        {
            _gridMainBody = new Grid();

            _gridMainBody.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star});

            // Only row 2 is star-sized, so the framed content takes all spare height while the
            // title, message and buttons keep their natural size.
            _gridMainBody.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });  //Title
            _gridMainBody.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); //Message
            _gridMainBody.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });  //InputFields
            _gridMainBody.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });  //Buttons

            _lblTitle = new WMDMLabel()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                BackgroundColor = ColorCollections.TitleBarBG,
                TextColor = Color.White,
                HeightRequest = 50

            };

            _gridMainBody.Children.Add(_lblTitle, 0, 0);


            _lblMessage = new Label()
            {
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = Color.Black,
                FontSize = Helpers.CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };

            // A view can have only one parent, so the message goes either into row 1 here or into
            // the scroll view below. Never both.
            if (useScrollView == false)
            {
                _gridMainBody.Children.Add(_lblMessage, 0, 1);
            }

            _OkCancelBar = new DialogOKCancelBar();

            _slButtons = new StackLayout()
            {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 10, 10)
            };

            _slButtons.Children.Add(_OkCancelBar);

            _gridMainBody.Children.Add(_slButtons, 0, 3);

            _frmContent = new Frame()
            {
                BorderColor = ColorCollections.PanelBorder,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 10,
                Padding = 5
            };

            _gridMainBody.Children.Add(_frmContent, 0, 2);



            // In scroll mode row 1 stays empty and the frame holds the scrolling message.
            // Otherwise the frame's content is left for derived pages to fill.
            if (useScrollView == true)
            {
                _slScrollView = new ScrollView();

                _slDialogContent.Children.Add(_lblMessage);

                _slScrollView.Content = _slDialogContent;

                _frmContent.Content = _slScrollView;

            }

            this.Content = _gridMainBody;
        }

    }
}
