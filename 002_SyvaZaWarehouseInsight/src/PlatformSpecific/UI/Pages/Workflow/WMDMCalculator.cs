/*
 * Shows a modal on-screen calculator and returns the number left in its display through a
 * TaskCompletionSource, whose task ShowCalculatorDialog hands to the caller. Three string fields
 * hold the state: the current entry, the left operand or running result, and the pending operator.
 * The digit, operator, AC, backspace and "=" handlers edit these fields and copy one of them into
 * the label. Each evaluation applies one binary operator in double arithmetic and formats the
 * result with the invariant culture. OK first resolves any pending operation, then parses the
 * label as a decimal. Back, Cancel, an unparsable label or an error give Cancel with 0, and a
 * closing flag lets only the first of these handlers complete the task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Globalization;

using Xamarin.Forms;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.Models;
using SyvaZa.WarehouseInsight.Portable.BusinessLogic;
using SyvaZa.WarehouseInsight.Portable.Helpers;

using SyvaZa.WarehouseInsight.PlatformSpecific.UI.BaseViews;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
	public class WMDMCalculator : BaseOKCancelDialogPage
	{
		
		public Label labelResult;
		private Button buttonAC, buttonPlus, buttonMultiply, buttonMinus, buttonEqual, buttonDot, buttonDivide, buttonBK;
		private Button button0, button1, button2, button3, button4, button5, button6, button7, button8, button9;
        /// <summary>
        /// Completed by whichever close handler runs first; the caller awaiting
        /// ShowCalculatorDialog gets its result from here.
        /// </summary>
        TaskCompletionSource<InputNumberDialogResult> _tcs;
        /// <summary>
        /// True until the first digit or dot is pressed, so that keystroke replaces the initial
        /// value instead of extending it: an initial value of 5 followed by pressing 3 shows "3",
        /// not "53".
        /// </summary>
        private bool ClearPreviousValue { get; set; }
        /// <summary>
        /// Set by the first close handler so that later taps on OK, Cancel or back return early,
        /// because setting the result of _tcs a second time would throw.
        /// </summary>
        private bool _isClosing;

		/// <summary>
		/// Left operand, and later the running result. Empty means no operand has been taken yet,
		/// which is the only case where OperationButton_Clicked copies the entry into it.
		/// </summary>
		private string inputStringA = "";
		/// <summary>
		/// Current entry. Both "0" and "" mean nothing has been typed, and a digit replaces a lone
		/// "0".
		/// </summary>
		private string inputStringB = "0";
		/// <summary>
		/// Pending operator, stored as the button text ("+", "-", "X" or "/"); empty when there is
		/// none.
		/// </summary>
		private string operation = "";

		public WMDMCalculator(TaskCompletionSource<InputNumberDialogResult> tcs, decimal initValue) : base(false)
		{
			try{
				this._tcs = tcs;

				NavigationPage.SetHasNavigationBar (this, false);

				_lblTitle.IsVisible = false;
				PromptText = "";

				ClearPreviousValue = true;

				//Change the framecontent
				var mainLayout = new Grid(){
					Padding = new Thickness(5, 0),
					RowSpacing = 1,
					ColumnSpacing = 1,
					BackgroundColor = Color.White,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				//Row and columns for this Grid  
				//Rows  
				mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });  
				// Rows 1 to 5 are equal in height and hold the keypad; row 0, added just above, is
				// twice their height and holds the display.
				mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  
				mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  
				mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  
				mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  
				mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  
				//Columns  
				mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });  
				mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });  
				mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });  
				mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });  

				labelResult = new Label() 
				{
					FontSize = 48, 
					FontAttributes = FontAttributes.Bold, 
					Text = "0", 
					HorizontalTextAlignment = TextAlignment.End, 
					VerticalTextAlignment = TextAlignment.Center,
					LineBreakMode = LineBreakMode.NoWrap,
					VerticalOptions = LayoutOptions.StartAndExpand
				};  
				// A zero initial value keeps the "0" defaults. Invariant formatting writes "." as
				// the separator, matching the invariant parsing in ProcessOperationEqual and
				// BtnOk_Clicked.
				if (initValue != 0) {
					inputStringB = initValue.ToString(CultureInfo.InvariantCulture);
					labelResult.Text = initValue.ToString(CultureInfo.InvariantCulture);
				}
				mainLayout.Children.Add(labelResult, 0, 0);  
				Grid.SetColumnSpan(labelResult, 4);

				buttonAC = new Button(){Text = "AC"};
				buttonBK = new Button(){ Text = "BackSpace" };
				button1 = new Button(){Text = "1"};
				button2 = new Button(){Text = "2"};
				button3 = new Button(){Text = "3"};
				button4 = new Button(){Text = "4"};
				button5 = new Button(){Text = "5"};
				button6 = new Button(){Text = "6"};
				button7 = new Button(){Text = "7"};
				button8 = new Button(){Text = "8"};
				button9 = new Button(){Text = "9"};
				button0 = new Button(){Text = "0"};
				buttonPlus = new Button(){Text = "+"};
				buttonMinus = new Button(){Text = "-"};
				// The handlers match on the button Text, so the multiply key is recognised by "X";
				// relabelling a key also means changing the switches in OperationButton_Clicked
				// and ProcessOperationEqual.
				buttonMultiply = new Button(){Text = "X"};
				buttonDivide = new Button(){Text = "/"};
				buttonDot = new Button(){Text = "."};
				buttonEqual = new Button(){Text = "="};

				button0.Clicked += NumberButton_Clicked;
				button1.Clicked += NumberButton_Clicked;
				button2.Clicked += NumberButton_Clicked;
				button3.Clicked += NumberButton_Clicked;
				button4.Clicked += NumberButton_Clicked;
				button5.Clicked += NumberButton_Clicked;
				button6.Clicked += NumberButton_Clicked;
				button7.Clicked += NumberButton_Clicked;
				button8.Clicked += NumberButton_Clicked;
				button9.Clicked += NumberButton_Clicked;
				buttonDot.Clicked += NumberButton_Clicked;

				buttonPlus.Clicked += OperationButton_Clicked;
				buttonMinus.Clicked += OperationButton_Clicked;
				buttonMultiply.Clicked += OperationButton_Clicked;
				buttonDivide.Clicked += OperationButton_Clicked;

				// AC empties the entry rather than setting it to "0"; pressing OK afterwards finds
				// no pending operation and returns the label's 0.
				buttonAC.Clicked += (object sender, EventArgs e) => {
					inputStringA = "";
					operation = "";
					inputStringB =  "";
					labelResult.Text =  "0";
				};
				// Backspace trims only the current entry. Right after an operator the entry is "",
				// so it resets to "0" and the label shows "0" in place of the operator, while the
				// operator itself stays pending.
				buttonBK.Clicked += (object sender, EventArgs e) => {
					if (inputStringB.Length > 1) {
						inputStringB = inputStringB.Remove(inputStringB.Length - 1);
					} else {
						inputStringB =  "0";
					}
					labelResult.Text =  inputStringB;
				};
				buttonEqual.Clicked += (object sender, EventArgs e) => {
					ProcessOperationEqual();
				};

				mainLayout.Children.Add(buttonAC, 0, 1);  
				mainLayout.Children.Add(buttonBK, 2, 1);
				Grid.SetColumnSpan(buttonAC, 2);
				Grid.SetColumnSpan(buttonBK, 2);


				mainLayout.Children.Add(button7, 0, 2);  
				mainLayout.Children.Add(button8, 1, 2);  
				mainLayout.Children.Add(button9, 2, 2);  
				mainLayout.Children.Add(buttonDivide, 3, 2); 

				mainLayout.Children.Add(button4, 0, 3);  
				mainLayout.Children.Add(button5, 1, 3);  
				mainLayout.Children.Add(button6, 2, 3);  
				mainLayout.Children.Add(buttonMultiply, 3, 3); 

				mainLayout.Children.Add(button1, 0, 4);  
				mainLayout.Children.Add(button2, 1, 4);  
				mainLayout.Children.Add(button3, 2, 4);  
				mainLayout.Children.Add(buttonMinus, 3, 4); 

				mainLayout.Children.Add(button0, 0, 5);  
				mainLayout.Children.Add(buttonDot, 1, 5);  
				mainLayout.Children.Add(buttonEqual, 2, 5);  
				mainLayout.Children.Add(buttonPlus, 3, 5);   

				this._frmContent.Content = mainLayout;

				_OkCancelBar.KeyboardButton.IsVisible = false;
			} catch (Exception ex) {
				// Construction errors are shown rather than thrown, so a failure leaves the page
				// partly built instead of failing the push.
				PlatformSpecific.Helpers.WMDMExceptionHandle.ShowErrorMessage (this, "WMDMCalculator", ex, true);
			}

		}
			
		/// <summary>
		/// Applies the pending operator to A and B, stores the result in A, shows it, and resets B
		/// to "0" so the next digit starts a new entry. Example: A "12", operation "+" and B "3"
		/// give A "15" and a label of "15".
		/// </summary>
		private void ProcessOperationEqual() {
			try {
				// With no pending operator or no second number yet, "=" (and OK) leaves the entry
				// untouched.
				if (operation.Equals("") || inputStringB.Equals("")) return;

				switch (operation) {
				case "+":
					inputStringA = (Convert.ToDouble(inputStringA, CultureInfo.InvariantCulture) + Convert.ToDouble(inputStringB, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
					break;
				case "-":
					inputStringA = (Convert.ToDouble(inputStringA, CultureInfo.InvariantCulture) - Convert.ToDouble(inputStringB, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
					break;
				case "X":
					inputStringA = (Convert.ToDouble(inputStringA, CultureInfo.InvariantCulture) * Convert.ToDouble(inputStringB, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
					break;
				// Division by zero does not throw in double arithmetic. It yields an infinite
				// value whose text later fails the decimal parse in BtnOk_Clicked, which then
				// returns Cancel.
				case "/":
					inputStringA = (Convert.ToDouble(inputStringA, CultureInfo.InvariantCulture) / Convert.ToDouble(inputStringB, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
					break;
				} 
				inputStringB = "0";
				labelResult.Text = inputStringA;
				operation = "";
			} catch {
				inputStringA = "";
				inputStringB =  "";
				labelResult.Text =  "0";
			}
		}
		private void NumberButton_Clicked(object sender, EventArgs e)
		{
			try {
				var buttonClicked = (Button)sender;

				// A lone "0" is dropped so that the key replaces it; pressing the dot here
				// therefore gives "." rather than "0.".
				if (inputStringB=="0") inputStringB = "";
	
				if (ClearPreviousValue) {
					inputStringB = "";
					ClearPreviousValue = false;
				}

				switch (buttonClicked.Text) {
				case "1":
					inputStringB += "1";
					break;
				case "2":
					inputStringB += "2";
					break;
				case "3":
					inputStringB += "3";
					break;
				case "4":
					inputStringB += "4";
					break;
				case "5":
					inputStringB += "5";
					break;
				case "6":
					inputStringB += "6";
					break;
				case "7":
					inputStringB += "7";
					break;
				case "8":
					inputStringB += "8";
					break;
				case "9":
					inputStringB += "9";
					break;
				case "0":
					inputStringB += "0";
					break;
				case ".":
					inputStringB += ".";
					break;
				}
				labelResult.Text = inputStringB;
			} catch (Exception ex) {
				PlatformSpecific.Helpers.WMDMExceptionHandle.ShowErrorMessage (this, "WMDMCalculator", ex, true);
			}
		}
		/// <summary>
		/// Records the operator and starts a new entry without evaluating any pending operation. A
		/// keeps the result of an earlier "=", which lets calculations chain. A second operator
		/// press replaces the pending operator and discards the current entry. Example: typing 12
		/// and then "+" gives A "12", B "" and a label of "+".
		/// </summary>
		private void OperationButton_Clicked(object sender, EventArgs e)
		{
			try {
				var buttonClicked = (Button)sender;
				switch (buttonClicked.Text) {
				case "+":
					operation = "+";
					break;
				case "-":
					operation = "-";
					break;
				case "X":
					operation = "X";
					break;
				case "/":
					operation = "/";
					break;
				}
				if (inputStringA=="") inputStringA = inputStringB;
				inputStringB = "";
				labelResult.Text = operation;
			} catch (Exception ex) {
				PlatformSpecific.Helpers.WMDMExceptionHandle.ShowErrorMessage (this, "WMDMCalculator", ex, true);
			}
		}

		/// <summary>
		/// Handlers are attached here and detached in OnDisappearing, so repeated appearances never
		/// stack duplicate subscriptions.
		/// </summary>
		protected override void OnAppearing ()
		{
			this.OnBackPressed += WMDMCalculator_OnBackPressed;
			_OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
			_OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;

			base.OnAppearing ();
		}
		protected override void OnDisappearing ()
		{
			this.OnBackPressed -= WMDMCalculator_OnBackPressed;

			_OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
			_OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;
			base.OnDisappearing ();
		}
		/// <summary>
		/// Like Cancel, back waits for the modal pop to finish before completing _tcs, so the
		/// caller resumes only after the page is gone.
		/// </summary>
		async void WMDMCalculator_OnBackPressed(object sender, EventArgs e){
			if (_isClosing) return;
			_isClosing = true;
			

			await Navigation.PopModalAsync (ConfigManager.Instance.ShowPageAnimations);
			_tcs.SetResult(new InputNumberDialogResult(0, DialogResult.Cancel));
		}
        async void BtnCancel_Clicked(object sender, EventArgs e)
		{
			if (_isClosing) return;
			_isClosing = true;
			await Navigation.PopModalAsync (ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new InputNumberDialogResult(0, DialogResult.Cancel));
        }

        /// <summary>
        /// Runs ProcessOperationEqual first, so a pending "12 + 3" returns 15, and then parses the
        /// label rather than the fields. A label that still shows an operator, such as "+" with
        /// nothing typed after it, or one that shows an infinite result, fails the parse and
        /// returns Cancel with 0.
        /// </summary>
        async void BtnOk_Clicked(object sender, EventArgs e)
		{
			if (_isClosing) return;
			_isClosing = true;
            
			try {
				ProcessOperationEqual();
				if (labelResult.Text.Equals("")) labelResult.Text = "0";
				decimal value = 0;;
				if (decimal.TryParse(labelResult.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out value)) {
					await Navigation.PopModalAsync (ConfigManager.Instance.ShowPageAnimations);
					_tcs.SetResult (new InputNumberDialogResult (value, DialogResult.OK));
				} else {
					await Navigation.PopModalAsync (ConfigManager.Instance.ShowPageAnimations);
					_tcs.SetResult (new InputNumberDialogResult (0, DialogResult.Cancel));
				}
			} catch (Exception ex) {
				// No page is passed to the error display, and the dialog still closes with Cancel
				// so the caller's task completes.
				Helpers.WMDMExceptionHandle.ShowErrorMessage (null, "WMDMCalculator", ex, true);

				await Navigation.PopModalAsync (ConfigManager.Instance.ShowPageAnimations);
				_tcs.SetResult (new InputNumberDialogResult (0, DialogResult.Cancel));
			}
		}

        /// <summary>
        /// Pushes the dialog without awaiting the push and returns a task that finishes only when
        /// the user closes it, carrying either the value with OK or 0 with Cancel.
        /// </summary>
        public static Task<InputNumberDialogResult> ShowCalculatorDialog(INavigation navigation, decimal initValue)
        {
            TaskCompletionSource<InputNumberDialogResult> result = new TaskCompletionSource<InputNumberDialogResult>();
            navigation.PushModalAsync (new WMDMCalculator(result, initValue));
            return result.Task;
        }
	}
}
