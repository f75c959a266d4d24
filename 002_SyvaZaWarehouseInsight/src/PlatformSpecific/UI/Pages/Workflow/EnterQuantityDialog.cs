/*
 * Shows a modal page that asks for a quantity and unit of measure for one scanned item, plus
 * serial number, lot number, expiry date and a label count when the caller asks for them, and
 * hands the answer back through a TaskCompletionSource. ShowEnterQuantityDialog builds the page
 * and pushes it. The constructor lays out the fields from the ItemBarcode and the override flags,
 * OnAppearing wires the buttons and the Enter key and sets focus, and scans arriving through
 * App.KeyManager become field values in ProcessBarcodeScan. DoOK runs the quantity, lot, serial,
 * expiry and extension checks in that order, and only then pops the page and sets an OK result;
 * cancel and back set a Cancel result instead. The _closing flag is shared by all three exit
 * paths, so the result is set at most once and the scan handler is removed when the page leaves
 * for good.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using ZXing.Net.Mobile.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.Loader;
using Plugin.Media.Abstractions;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    /// <summary>
    /// Uses the title label, scroll view, OK/Cancel bar and OnBackPressed event from
    /// BaseOKCancelDialogPage; all of its own controls go into _slContent, which becomes the scroll
    /// view's content.
    /// </summary>
    public class EnterQuantityDialog : BaseOKCancelDialogPage
    {
        /// <summary>
        /// Completed when the page closes and awaited by whoever called ShowEnterQuantityDialog.
        /// SetResult may only succeed once, so every path that calls it first checks and sets
        /// _closing.
        /// </summary>
        TaskCompletionSource<EnterQuantityDialogResult> _tcs;
        /// <summary>
        /// Set just before the page is popped by OK, Cancel or back. It stops a second close, for
        /// example a double tap or Enter racing the OK button. It also tells OnDisappearing that
        /// the page is leaving for good rather than being covered by a child dialog.
        /// </summary>
        bool _closing;
        StackLayout _slContent = new StackLayout();
        Image _btnCalc;
        Image _btnCalendar;
        Image _btnLotInfo;
        Image _btnSerialInfo;
        public WMDMEntry SerialNumber { get; set; }
        public WMDMEntry LotNumber { get; set; }
        public Entry ExpiryDate { get; set; }
        public NumericEntry Quantity { get; set; }
        public Picker UnitOfMeasure { get; set; }
        public NumericEntry NumberOfLabels { get; set; }
        public bool RequireSerialNumbers { get; set; }
        public bool RequireLotNumbers { get; set; }
        /// <summary>
        /// Item whose units of measure, tracking code, number and variant drive the picker
        /// contents, the unit conversions and the lot and serial lookups.
        /// </summary>
        ItemBarcode _itemBarcode;
        public string DefaultUnitOfMeasure { get; set; }
        public decimal MaxQuantity { get; set; }
        public decimal MinQuantity { get; set; }
        /// <summary>
        /// Entered quantity expressed in DefaultUnitOfMeasure. It starts as the caller's default
        /// value, and SetQtyInDefaultUOM recomputes it on every validation so it can be compared
        /// with MaxQuantity, which is in that same unit.
        /// </summary>
        public decimal QtyInDefaultUOM { get; set; }
        /// <summary>
        /// Decides what ValidateQuantity does when the quantity is above MaxQuantity.
        /// </summary>
        public QuantityValidationBehavior _validationBehavior;
        /// <summary>
        /// Remembers which field had focus when another page (calculator, calendar, info panel,
        /// camera scanner) covered this one, so OnAppearing and a camera scan can put focus back
        /// there.
        /// </summary>
        View LastFocusedControl { get; set; }
        /// <summary>
        /// Caller-supplied captions and Allow flags. The constructor may switch AllowChangeUOM off
        /// on this object when serial numbers are required.
        /// </summary>
        EnterQuantityDialogOverride _overrides;
        /// <summary>
        /// Optional extension set; when it is null every extension step is skipped. Its NewPage
        /// flag chooses between inline controls built in OnAppearing and a separate page shown from
        /// DoOK.
        /// </summary>
        QuantityExtensionHeader QtyExtension { get; set; }
        /// <summary>
        /// Caller's context dictionary, shared with the extension builder, the extension validator
        /// and the barcode factory. Scans write item_number and variant_code into it.
        /// </summary>
        Dictionary<string, object> PageContext { get; set; }
        int DecimalPlaces { get; set; }
        /// <summary>
        /// Set on the first OnAppearing so the inline extension controls are built only once, even
        /// though OnAppearing runs again each time a child modal closes.
        /// </summary>
        bool Loaded { get; set; }

        /// <summary>
        /// Builds every control up front, adds only the ones the flags call for to _slContent, and
        /// subscribes to scans. Button and Enter handlers are attached later, in OnAppearing.
        /// itemBarcode, overrides and defaultUnitOfMeasure are dereferenced here, so none of them
        /// may be null.
        /// </summary>
        public EnterQuantityDialog(TaskCompletionSource<EnterQuantityDialogResult> tcs, ItemBarcode itemBarcode, decimal defaultValue, decimal minValue, decimal maxValue, string defaultUnitOfMeasure, bool requireSerialNumbers, bool requireLotNumbers, int numLabels, int decimalPlaces, QuantityValidationBehavior validationBehavior, EnterQuantityDialogOverride overrides, QuantityExtensionHeader quantityExtensions, Dictionary<string, object> context) : base(true)
        {

            _tcs = tcs;
            _itemBarcode = itemBarcode;
            _validationBehavior = validationBehavior;
            MaxQuantity = maxValue;
            MinQuantity = minValue;
            DefaultUnitOfMeasure = defaultUnitOfMeasure;
            QtyInDefaultUOM = defaultValue;
            DecimalPlaces = decimalPlaces;
            _overrides = overrides;
            _lblTitle.IsVisible = false;
            // Only the local copy is upper-cased, and it is used only for the picker match below,
            // which ignores case anyway. DefaultUnitOfMeasure keeps the caller's spelling for
            // conversions and messages.
            defaultUnitOfMeasure = defaultUnitOfMeasure.ToUpper();
            this.PromptText = "";
            _slScrollView.Content = _slContent;
            QtyExtension = quantityExtensions;
            PageContext = context;
            TranslationManager transManager = TranslationManager.Instance;
            RequireSerialNumbers = requireSerialNumbers;
            RequireLotNumbers = requireLotNumbers;
            Label lblItemNumber = new Label() { Text = itemBarcode.ItemNumber, HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            Label lblDescription = new Label() { Text = itemBarcode.Description, HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Black, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) };
            Label lblDescription2 = new Label() { Text = itemBarcode.Description2, HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Black, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) };

            // A description override replaces both description lines: the first shows the caption
            // and the second is emptied.
            if (!String.IsNullOrEmpty(_overrides.DescriptionCaption))
            {
                lblDescription.Text = _overrides.DescriptionCaption;
                lblDescription2.Text = "";
            }

            Label lblSN = new Label() { Text = transManager.GetTranslation("enter_qty_sn_label"), HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            if (!String.IsNullOrEmpty(_overrides.SerialCaption))
            {
                lblSN.Text = _overrides.SerialCaption;
            }
            // Starts with any serial the scanned barcode already carries; OnAppearing focuses this
            // field only while it is empty.
            SerialNumber = new WMDMEntry() { Text = itemBarcode.SerialNumber, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            // KeyboardFlags.None gives a plain keyboard with no auto-capitalisation, spell check
            // or suggestions, so typed codes are not altered.
            SerialNumber.Keyboard = Keyboard.Create(KeyboardFlags.None);
            _btnSerialInfo = new Image() { BackgroundColor = Color.Transparent, Source = "info.png" };
            TapGestureRecognizer tapSerialInfo = new TapGestureRecognizer();
            tapSerialInfo.Tapped += SerialInfo_Clicked;
            _btnSerialInfo.GestureRecognizers.Add(tapSerialInfo);
            // Two columns: the entry takes the remaining width and the info icon takes a fixed 40
            // units. The lot and expiry rows below use the same layout.
            Grid gridSN = new Grid();
            gridSN.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridSN.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridSN.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
            gridSN.Children.Add(SerialNumber, 0, 0);
            gridSN.Children.Add(_btnSerialInfo, 1, 0);
            gridSN.RowSpacing = 0;
            gridSN.ColumnSpacing = 0;

            Label lblLN = new Label() { Text = transManager.GetTranslation("enter_qty_ln_label"), HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            if (!String.IsNullOrEmpty(_overrides.LotCaption))
            {
                lblLN.Text = _overrides.LotCaption;
            }
            LotNumber = new WMDMEntry() { Text = itemBarcode.LotNumber, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            LotNumber.Keyboard = Keyboard.Create(KeyboardFlags.None);
            _btnLotInfo = new Image() { BackgroundColor = Color.Transparent, Source = "info.png" };
            TapGestureRecognizer tapLotInfo = new TapGestureRecognizer();
            tapLotInfo.Tapped += LotInfo_Clicked;
            _btnLotInfo.GestureRecognizers.Add(tapLotInfo);
            Grid gridLN = new Grid();
            gridLN.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridLN.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridLN.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
            gridLN.Children.Add(LotNumber, 0, 0);
            gridLN.Children.Add(_btnLotInfo, 1, 0);
            gridLN.RowSpacing = 0;
            gridLN.ColumnSpacing = 0;

            Label lblEN = new Label() { Text = transManager.GetTranslation("enter_qty_expiry_label"), HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            if (!String.IsNullOrEmpty(_overrides.ExpiryCaption))
            {
                lblEN.Text = _overrides.ExpiryCaption;
            }
            // This text is read back in DoOK with DateTime.TryParse, so it must be in a format
            // that parse accepts. Text that does not parse becomes ConfigManager.Instance.MinDate
            // there.
            ExpiryDate = new Entry() { Text = CommonFunctions.ConvertDateTimeToStringLocal(itemBarcode.ExpirationDate), FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            _btnCalendar = new Image() { BackgroundColor = Color.Transparent, Source = "calendar.png" };
            TapGestureRecognizer tapCalendar = new TapGestureRecognizer();
            tapCalendar.Tapped += Calendar_Clicked;
            _btnCalendar.GestureRecognizers.Add(tapCalendar);
            Grid gridEN = new Grid();
            gridEN.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridEN.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridEN.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
            gridEN.Children.Add(ExpiryDate, 0, 0);
            gridEN.Children.Add(_btnCalendar, 1, 0);
            gridEN.RowSpacing = 0;
            gridEN.ColumnSpacing = 0;

            Label lblQty = new Label() { Text = transManager.GetTranslation("enter_qty_qty_label"), HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            if (!String.IsNullOrEmpty(_overrides.QuantityCaption))
            {
                lblQty.Text = _overrides.QuantityCaption;
            }
            // Starts as the caller's default value; the serial-number branch further down may
            // replace it.
            Quantity = new NumericEntry() { Text = defaultValue.ToString(), DecimalPlaces = decimalPlaces, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            UnitOfMeasure = new Picker() { Title = transManager.GetTranslation("enter_qty_uom_label"), FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) };

            // Fills the picker with the item's units in dictionary key order and selects the one
            // that matches the default, ignoring case. Example: with keys PCS and BOX and a
            // default of box, the match happens when i is 2, giving SelectedIndex 1. With no match
            // nothing is selected, yet later code reads SelectedItem and expects a selection.
            int i = 0;
            foreach (string uom in itemBarcode.ItemUnitsOfMeasure.Keys)
            {
                i++;
                this.UnitOfMeasure.Items.Add(uom);
                if (uom.Equals(defaultUnitOfMeasure, StringComparison.CurrentCultureIgnoreCase))
                {
                    this.UnitOfMeasure.SelectedIndex = i - 1;
                }
            }
            _btnCalc = new Image() { BackgroundColor = Color.Transparent, Source = "calculator.png" };
            TapGestureRecognizer tapCalc = new TapGestureRecognizer();
            tapCalc.Tapped += Calculator_Clicked;
            _btnCalc.GestureRecognizers.Add(tapCalc);
            Grid gridQty = new Grid();
            gridQty.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // Quantity gets 1.5 shares of the width, the unit picker 1 share and the calculator
            // icon a fixed 40.
            gridQty.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) });
            gridQty.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridQty.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
            gridQty.RowSpacing = 0;
            gridQty.ColumnSpacing = 0;
            gridQty.Children.Add(Quantity, 0, 0);
            gridQty.Children.Add(UnitOfMeasure, 1, 0);
            gridQty.Children.Add(_btnCalc, 2, 0);

            Label lblNumLabels = new Label() { Text = transManager.GetTranslation("enter_qty_num_labels_label"), HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            if (!String.IsNullOrEmpty(_overrides.NumLabelCaption))
            {
                lblNumLabels.Text = _overrides.NumLabelCaption;
            }
            // Label count accepts whole numbers only.
            NumberOfLabels = new NumericEntry() { Text = numLabels.ToString(), DecimalPlaces = 0, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };

            // The order of adding sets the order on screen: item, descriptions, serial, lot,
            // expiry, quantity, labels, then any extension controls that OnAppearing appends.
            _slContent.Children.Add(lblItemNumber);
            _slContent.Children.Add(lblDescription);
            _slContent.Children.Add(lblDescription2);
            // When serials are required the quantity is locked. It becomes what one base unit
            // converts to in the selected unit, and both the quantity entry and the unit picker
            // are disabled. If the selected unit is the base unit, the result is 1.
            if (RequireSerialNumbers)
            {
                _slContent.Children.Add(lblSN);
                _slContent.Children.Add(gridSN);

                _itemBarcode.GetItemUnitOfMeasure(this.UnitOfMeasure.SelectedItem.ToString());
                _itemBarcode.GetItemUnitOfMeasure(DefaultUnitOfMeasure);
                this.Quantity.Text = ItemUnitOfMeasureManagement.ConvertUnitOfMeasure(Decimal.One, _itemBarcode.GetItemUnitOfMeasure(_itemBarcode.BaseUnitOfMeasure), _itemBarcode.GetItemUnitOfMeasure(this.UnitOfMeasure.SelectedItem.ToString())).ToString();
                this.Quantity.IsEnabled = false;
                _overrides.AllowChangeUOM = false;
            }
            if (RequireLotNumbers)
            {
                _slContent.Children.Add(lblLN);
                _slContent.Children.Add(gridLN);
            }
            // The expiry row is added when either lot or serial is required, but the visibility
            // set from AllowChangeExpiry further down decides whether it is shown.
            if (RequireLotNumbers || requireSerialNumbers)
            {
                _slContent.Children.Add(lblEN);
                _slContent.Children.Add(gridEN);
            }
            _slContent.Children.Add(lblQty);
            _slContent.Children.Add(gridQty);
            
            // Zero still shows the field, while a negative count hides it. NumberOfLabels exists
            // either way, and DoOK returns its value, which is then the negative count.
            if (numLabels >= 0)
            {
                _slContent.Children.Add(lblNumLabels);
                _slContent.Children.Add(NumberOfLabels);
            }

            // Expiry is editable only when the lot or serial entry is editable and the overrides
            // allow expiry changes; the calendar icon follows it.
            this.LotNumber.IsEnabled = _overrides.AllowChangeLot;
            this.SerialNumber.IsEnabled = _overrides.AllowChangeSerial;
            this.ExpiryDate.IsEnabled = (this.LotNumber.IsEnabled && this.LotNumber.IsVisible || this.SerialNumber.IsEnabled && this.SerialNumber.IsVisible) && (_overrides.AllowChangeExpiry);
            _btnCalendar.IsEnabled = ExpiryDate.IsEnabled;

            this.UnitOfMeasure.IsEnabled = _overrides.AllowChangeUOM;
            // Visibility of the expiry row depends only on AllowChangeExpiry. With that flag
            // false, the row is hidden even when lot or serial numbers are required, and the
            // expiry keeps the barcode's value.
            gridEN.IsVisible = _overrides.AllowChangeExpiry;
            lblEN.IsVisible = _overrides.AllowChangeExpiry;

            // This handler lives until the dialog closes, not just while it is shown.
            // KeyManager_BarcodeEntered therefore checks that this page is on top before acting.
            App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;
        }
        /// <summary>
        /// Runs on first show and again each time a child modal on top of this page closes.
        /// OnDisappearing removes the handlers attached here, so they fire only while this page is
        /// visible.
        /// </summary>
        protected async override void OnAppearing()
        {
            OnBackPressed += EnterQuantityDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;
            // Enter is listened to only while this page is visible. It is attached before the
            // pause below, so that OnDisappearing, which may come during the pause, removes it.
            App.KeyManager.EnterPressed += KeyManager_EnterPressed;

            // Inline extension controls are built here only when the extension is not meant to be
            // a separate page; otherwise DoOK shows that page when OK is pressed.
            if (!Loaded)
            {
                Loaded = true;
                if (QtyExtension != null)
                {
                    if (!QtyExtension.NewPage)
                    {
                        await QuantityExtensionControlBuilder.BuildExtensionsControlsAsync(QtyExtension, DecimalPlaces, PageContext, this.Navigation, _slContent);
                    }
                }
            }
            // Pauses before choosing a focus target. Because this method is async void,
            // base.OnAppearing also runs only after this pause.
            await Task.Delay(300);
            // On first show, or when no tracked field had focus, focus goes to the first empty
            // required serial or lot field. If serials are required and already filled, the OK
            // button gets focus, because the quantity is locked in that case. Otherwise the
            // quantity gets focus.
            if (LastFocusedControl == null)
            {
                if (RequireSerialNumbers && this.SerialNumber.Text == "")
                {
                    this.SerialNumber.Focus();
                }
                else if (RequireLotNumbers && this.LotNumber.Text == "")
                {
                    this.LotNumber.Focus();
                }
                else if (RequireSerialNumbers)
                {
                    this._OkCancelBar.OKButton.Focus();
                }
                else
                {
                    this.Quantity.Focus();
                }
            }
            else
            {
                this.LastFocusedControl.Focus();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Runs on the UI thread. The picker is unfocused first so that any picker interaction
        /// ends, and the 10 ms wait comes before DoOK reads SelectedItem.
        /// </summary>
        private void KeyManager_EnterPressed(object sender, KeyPressedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                this.UnitOfMeasure.Unfocus();
                await Task.Delay(10);
                await DoOK();
            });
        }

        public void GetViews(View parent, ArrayList views)
        {

        }

        /// <summary>
        /// Records the focused field before focus is cleared, so OnAppearing can restore it when a
        /// child page closes. Fields are checked in a fixed order and the first focused one wins.
        /// Extension controls are asked only when none of the built-in fields has focus.
        /// </summary>
        protected override void OnDisappearing()
        {
            LastFocusedControl = null;
            if (this.SerialNumber.IsFocused)
            {
                LastFocusedControl = this.SerialNumber;
            }
            else if (this.LotNumber.IsFocused)
            {
                LastFocusedControl = this.LotNumber;
            }
            else if (this.ExpiryDate.IsFocused)
            {
                LastFocusedControl = this.ExpiryDate;
            }
            else if (this.Quantity.IsFocused)
            {
                LastFocusedControl = this.Quantity;
            }
            else if (this.NumberOfLabels.IsFocused)
            {
                LastFocusedControl = this.NumberOfLabels;
            }
            else if (QtyExtension != null)
            { 
                View focusedControl = QuantityExtensionManager.Instance.GetFocusedControl(QtyExtension);
                if (focusedControl != null)
                {
                    LastFocusedControl = focusedControl;
                }
            }
            OnBackPressed -= EnterQuantityDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;
            App.KeyManager.EnterPressed -= KeyManager_EnterPressed;
            // The scan handler stays attached while a child page covers this one, so scanning
            // works again once that page closes. It is removed only when _closing shows the page
            // is leaving for good.
            if (_closing) App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
            base.OnDisappearing();

            // Focus is cleared only after LastFocusedControl has been recorded above, so the
            // record is kept.
            this.LotNumber.Unfocus();
            this.SerialNumber.Unfocus();
            this.Quantity.Unfocus();
        }

        /// <summary>
        /// Acts only when this page is the top modal, so scans made while a child page is on top
        /// are ignored. A scan from the camera page (ZXingScannerPage) first puts focus back on the
        /// remembered field and waits 50 ms, so that text-only scans land in the field that had
        /// focus before the camera opened.
        /// </summary>
        private async void KeyManager_BarcodeEntered(object sender, BarcodeScannedEventArgs e)
        {
            var stack = Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack;
            if (stack.Count > 0)
            {
                if (stack[stack.Count - 1] == this)
                {
                    if (sender is ZXingScannerPage)
                    {
                        if (LastFocusedControl != null)
                        {
                            LastFocusedControl.Focus();
                            await Task.Delay(50);
                        }
                    }
                    // Item number and variant go into the shared PageContext before parsing, so
                    // the barcode factory receives them with the scan. This writes into the
                    // caller's dictionary.
                    PageContext["item_number"] = this._itemBarcode.ItemNumber;
                    PageContext["variant_code"] = this._itemBarcode.VariantCode;

                    Barcode scanBarcode = await BarcodeFactory.GetBarcode(e.Barcode, true, this.PageContext, true);
                    ProcessBarcodeScan(scanBarcode);
                }
            }
        }

        /// <summary>
        /// Handles two cases. An ItemBarcode overwrites each enabled field for which it carries a
        /// value. A TextOnlyBarcode's raw text goes only into the focused field, parsed to suit
        /// that field, or else to the extension controls. Parse failures, such as letters scanned
        /// into the quantity, are caught below and shown as an error, and the field is left
        /// unchanged.
        /// </summary>
        private void ProcessBarcodeScan(Barcode oBarcode)
        {
            try
            {
                if (oBarcode is ItemBarcode)
                {
                    ItemBarcode itemBarcode = (ItemBarcode)oBarcode;
                    if (!String.IsNullOrEmpty(itemBarcode.SerialNumber) && this.SerialNumber.IsEnabled)
                    {
                        this.SerialNumber.Text = itemBarcode.SerialNumber;
                    }
                    if (!String.IsNullOrEmpty(itemBarcode.LotNumber) && this.LotNumber.IsEnabled)
                    {
                        this.LotNumber.Text = itemBarcode.LotNumber;
                    }
                    // Expiry is replaced whenever the field is editable, even when the scan
                    // carries no expiry date of its own.
                    if (this.ExpiryDate.IsEnabled)
                    {
                        this.ExpiryDate.Text = CommonFunctions.ConvertDateTimeToStringLocal(itemBarcode.ExpirationDate);
                    }
                    // A barcode quantity of zero counts as no quantity and leaves the field alone.
                    // Unlike the other fields, this one is set without checking IsEnabled.
                    if (itemBarcode.BarcodeQuantity != Decimal.Zero)
                    {
                        this.Quantity.Text = itemBarcode.BarcodeQuantity.ToString();
                    }
                    // Applied only when unit changes are allowed; the constructor switches them
                    // off when serials are required.
                    if (!String.IsNullOrEmpty(itemBarcode.UnitOfMeasure) && this.UnitOfMeasure.IsEnabled)
                    {
                        this.UnitOfMeasure.SelectedItem = itemBarcode.UnitOfMeasure;
                    }
                }
                else if (oBarcode is TextOnlyBarcode)
                {
                    if (this.SerialNumber.IsFocused && this.SerialNumber.IsEnabled)
                    {
                        this.SerialNumber.Text = oBarcode.OriginalBarcode;
                    }
                    else if (this.LotNumber.IsFocused && this.LotNumber.IsEnabled)
                    {
                        this.LotNumber.Text = oBarcode.OriginalBarcode;
                    }
                    else if (this.ExpiryDate.IsFocused && this.ExpiryDate.IsEnabled)
                    {
                        // The text is parsed with the current culture and rewritten in its short
                        // date pattern, the same form the calendar writes.
                        this.ExpiryDate.Text = DateTime.Parse(oBarcode.OriginalBarcode).ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    }
                    else if (this.Quantity.IsFocused)
                    {
                        this.Quantity.Text = Decimal.Parse(oBarcode.OriginalBarcode).ToString();
                    }
                    else if (this.NumberOfLabels.IsFocused)
                    {
                        this.NumberOfLabels.Text = Int32.Parse(oBarcode.OriginalBarcode).ToString();
                    }
                    else if(QtyExtension != null)
                    {
                        QuantityExtensionManager.Instance.ProcessTextScan(QtyExtension, oBarcode.OriginalBarcode);
                    }
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "EnterQuantityDialog", ex, true);
            }
        }

        /// <summary>
        /// Sets _closing before popping so that OnDisappearing removes the scan handler. It then
        /// reports Cancel with empty texts, MinDate and zero quantity and labels.
        /// </summary>
        private async void EnterQuantityDialog_OnBackPressed(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new EnterQuantityDialogResult("", "", ConfigManager.Instance.MinDate, 0, "", 0, Portable.Enums.DialogResult.Cancel));
        }

        /// <summary>
        /// Cancel follows exactly the same close sequence and result as the back button.
        /// </summary>
        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new EnterQuantityDialogResult("", "", ConfigManager.Instance.MinDate, 0, "", 0, Portable.Enums.DialogResult.Cancel));
        }

        /// <summary>
        /// Async void wrapper so that the Clicked event can start DoOK.
        /// </summary>
        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            await this.DoOK();
        }

        /// <summary>
        /// Converts the entry into the default unit and checks only the upper bound, and only when
        /// the overrides do not allow excess. PreventExcess rejects with an error.
        /// PromptandValidate asks the user and accepts only a Yes. Any other behaviour lets the
        /// excess through. Example: MaxQuantity is 10 in PCS and 1 BOX is entered; if the
        /// conversion gives 12, then 12 &gt; 10 triggers the check.
        /// </summary>
        private async Task<bool> ValidateQuantity()
        {
            bool valid = true;

            this.SetQtyInDefaultUOM();
            if (QtyInDefaultUOM > MaxQuantity && _overrides.AllowExcess == false)
            { 
                if (_validationBehavior == QuantityValidationBehavior.PreventExcess)
                {
                    valid = false;
                    await Messages.ShowError(this, String.Format(TranslationManager.Instance.GetTranslation("err_exceed_maxvalue"), MaxQuantity, DefaultUnitOfMeasure));
                }
                if (_validationBehavior == QuantityValidationBehavior.PromptandValidate)
                {
                    DialogResult result = await ConfirmDialog.ShowConfirmDialog(this.Navigation, TranslationManager.Instance.GetTranslation("dialog_confirm_title"), String.Format(TranslationManager.Instance.GetTranslation("err_exceed_maxvalue_prompt"), MaxQuantity, DefaultUnitOfMeasure));
                    if (result != DialogResult.Yes)
                    {
                        valid = false;
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Checks only that a lot is present, and only when lots are required; empty or null text
        /// fails with a message.
        /// </summary>
        private async Task<bool> ValidateLotNumber(string lotnumber)
        {
            bool valid = true;
            if (this.RequireLotNumbers)
            {
                if (String.IsNullOrEmpty(lotnumber))
                {
                    valid = false;
                    await Messages.ShowError(this, TranslationManager.Instance.GetTranslation("err_qty_dlg_missing_lot"));
                }
            }
            return valid;
        }
        /// <summary>
        /// Same presence check as the lot check, applied to the serial number when serials are
        /// required.
        /// </summary>
        private async Task<bool> ValidateSerialNumber(string serialnumber)
        {
            bool valid = true;
            if (this.RequireSerialNumbers)
            {
                if (String.IsNullOrEmpty(serialnumber))
                {
                    valid = false;
                    await Messages.ShowError(this, TranslationManager.Instance.GetTranslation("err_qty_dlg_missing_serial"));
                }
            }
            return valid;
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, focusing the field concerned:
        /// quantity, lot, serial, expiry, then extensions. Only when all of them pass does it close
        /// the page and set the OK result. An exception is shown as an error and leaves the page
        /// open with the task still pending.
        /// </summary>
        async Task DoOK()
        {
            try
            {
                bool valid = await ValidateQuantity();
                if (!valid)
                {
                    this.Quantity.Focus();
                    return;
                }

                valid = await ValidateLotNumber(this.LotNumber.Text);
                if (!valid)
                {
                    this.LotNumber.Focus();
                    return;
                }
                valid = await ValidateSerialNumber(this.SerialNumber.Text);
                if (!valid)
                {
                    this.SerialNumber.Focus();
                    return;
                }

                // Unreadable or empty expiry text falls back to MinDate. That is an error only
                // when the item has a tracking code whose ManExpiryDateReq is set.
                DateTime expiry = ConfigManager.Instance.MinDate;
                if (!DateTime.TryParse(this.ExpiryDate.Text, out expiry))
                {
                    expiry = ConfigManager.Instance.MinDate;
                    if(_itemBarcode.ItemTrackingCode != "" && ItemTrackingCodeManager.Instance.GetTrackingCode(_itemBarcode.ItemTrackingCode).ManExpiryDateReq)
                    {
                        this.ExpiryDate.Focus();
                        await Messages.ShowError(this, TranslationManager.Instance.GetTranslation("err_expiry_required"));
                        return;
                    }
                }
                // Extensions on a separate page must be confirmed with OK there, while inline ones
                // are validated in place. Either failure keeps this page open without a result.
                if (QtyExtension != null)
                {
                    if (QtyExtension.NewPage)
                    {
                        Portable.Enums.DialogResult result = await QuantityExtensionsPage.ShowQtyExtensionDialog(Xamarin.Forms.Application.Current.MainPage.Navigation, QtyExtension, DecimalPlaces, PageContext);
                        if (result != Portable.Enums.DialogResult.OK)
                        {
                            return;
                        }
                    }
                    else
                    {
                        bool qtyExtensionValid = await QuantityExtensionManager.Instance.ValidateExtensionControls(QtyExtension, PageContext);
                        if (qtyExtensionValid == false)
                        {
                            return;
                        }
                    }
                }
                // Checked again after the awaits above, because another DoOK started from the OK
                // button or Enter, or a cancel, may have closed the page in the meantime.
                if (_closing) return;
                _closing = true;
                await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);

                // The quantity is returned in the selected unit as entered, not converted to the
                // default unit. This needs the picker to have a selection.
                _tcs.SetResult(
                    new EnterQuantityDialogResult(
                        this.SerialNumber.Text,
                        this.LotNumber.Text,
                        expiry,
                        this.Quantity.GetValueAsDecimal(),
                        this.UnitOfMeasure.SelectedItem.ToString(),
                        this.NumberOfLabels.GetValueAsInteger(),
                        Portable.Enums.DialogResult.OK)
                ); ;
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "EnterQuantityDialog", ex, true);
            }
        }
        /// <summary>
        /// When the picker already shows the default unit (compared ignoring case), QtyInDefaultUOM
        /// is simply the entered value. Otherwise the value is converted from the selected unit
        /// into the default one.
        /// </summary>
        private void SetQtyInDefaultUOM()
        {
            decimal Qty = Quantity.GetValueAsDecimal();
            if (!DefaultUnitOfMeasure.Equals(UnitOfMeasure.SelectedItem.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                ItemUnitOfMeasure fromUOM = _itemBarcode.GetItemUnitOfMeasure(UnitOfMeasure.SelectedItem.ToString());
                ItemUnitOfMeasure toUOM = _itemBarcode.GetItemUnitOfMeasure(DefaultUnitOfMeasure);
                Qty = ItemUnitOfMeasureManagement.ConvertUnitOfMeasure(Qty, fromUOM, toUOM);

            }
            QtyInDefaultUOM = Qty;

        }

        /// <summary>
        /// The icon is disabled while the date dialog is open, so a second tap cannot open another
        /// one, and the finally block re-enables it. The dialog starts on the current expiry if
        /// there is one, else today. Text that DateTime.Parse rejects throws, and the catch reports
        /// it.
        /// </summary>
        private async void Calendar_Clicked(object sender, EventArgs e)
        {
            try
            {
                this._btnCalendar.IsEnabled = false;
                DateTime displayDate = DateTime.Now;
                if (!this.ExpiryDate.Text.Equals(""))
                {
                    displayDate = DateTime.Parse(this.ExpiryDate.Text);
                }
                DateDialogResult result = await ChooseDateDialog.ShowChooseDateDialog(this.Navigation, 
                    "Choose Date", "", displayDate, 
                    CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                if (result.DialogResult == DialogResult.OK)
                {
                    // Written in the current culture's short date pattern, which DoOK's
                    // DateTime.TryParse reads back.
                    this.ExpiryDate.Text = result.DisplayDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "Calendar_Clicked", ex, true);
            }
            finally
            {
                _btnCalendar.IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens the calculator on the current quantity and writes its result back only on OK. The
        /// icon stays disabled until the calculator returns or fails.
        /// </summary>
        private async void Calculator_Clicked(object sender, EventArgs e)
        {
            try
            {
                this._btnCalc.IsEnabled = false;
                InputNumberDialogResult result = await WMDMCalculator.ShowCalculatorDialog(this.Navigation, this.Quantity.GetValueAsDecimal());
                if (result.DialogResult == DialogResult.OK)
                {
                    this.Quantity.Text = result.OutputValue.ToString();
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "Calculator_Clicked", ex, true);
            }
            finally
            {
                _btnCalc.IsEnabled = true;
            }
        }

        /// <summary>
        /// Fetches lot details for this item, variant, lot and expiry with GetResponseFromNAV and
        /// shows the first returned line in an editable panel. When no rows come back, the panel
        /// receives a null row. On OK the edits are written back with SetRecordValue under a filter
        /// on item, variant and lot. A reported failure is thrown as a translated error, which the
        /// catch below shows.
        /// </summary>
        private async void LotInfo_Clicked(object sender, EventArgs e)
        {
            try
            {
                DataRow rowData = null;
                Dictionary<string, ColumnProperty> columns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
                Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                values["item_number"] = this._itemBarcode.ItemNumber;
                values["variant_code"] = this._itemBarcode.VariantCode;
                values["lot_number"] = this.LotNumber.Text;
                values["exp_date"] = this.ExpiryDate.Text;

                String response = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getLotInfo, values);
                CommonFunctions.CheckError(response, true);
                DataTable dtLineInfo = DataUtils.ParseDataSet(response, "line", ref columns);
                if (dtLineInfo.Rows.Count > 0)
                {
                    rowData = dtLineInfo.Rows[0];
                }

                EditablePanelDialogResult dresult = await EditablePanelDialog.ShowEditablePanelDialog(
                    this.Navigation, TranslationManager.Instance.GetTranslation("lot_info_title"), "", rowData, columns, 1, true);
                if (dresult.DialogResult == DialogResult.OK)
                {
                    // Example: item A100, an empty variant and lot L7 give WHERE (Item
                    // No.=CONST(A100),Variant Code=CONST(),Lot No.=CONST(L7)). Values are inserted
                    // exactly as typed.
                    string lnFilter = String.Format(
                                "WHERE (Item No.=CONST({0}),Variant Code=CONST({1}),Lot No.=CONST({2}))",
                                this._itemBarcode.ItemNumber,
                                this._itemBarcode.VariantCode,
                                this.LotNumber.Text);
                    MiscNAVResult opResult = await NAVConnectionManagement.Instance.SetRecordValue(NavGenEventID.WMDMMiscMgmt_getLotInfo, 6505, lnFilter, dresult.ResultData, 1);
                    if (opResult.Fail == 1)
                    {
                        throw new Exception(TranslationManager.Instance.GetTranslation("err_saving_lot_info"));
                    }
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "LotInfo_Clicked", ex, true);
            }
        }

        /// <summary>
        /// Same fetch, edit and save flow as LotInfo_Clicked, keyed on the serial number instead of
        /// the lot.
        /// </summary>
        private async void SerialInfo_Clicked(object sender, EventArgs e)
        {
            try
            {
                DataRow rowData =  null;
                Dictionary<string, ColumnProperty> columns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
                Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                values["item_number"] = this._itemBarcode.ItemNumber;
                values["variant_code"] = this._itemBarcode.VariantCode;
                values["serial_number"] = this.SerialNumber.Text;
                values["exp_date"] = this.ExpiryDate.Text;
                
                String response = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getSerialInfo, values);
                CommonFunctions.CheckError(response, true);
                DataTable dtLineInfo = DataUtils.ParseDataSet(response, "line", ref columns);
                if (dtLineInfo.Rows.Count > 0)
                {
                    rowData = dtLineInfo.Rows[0];
                }
                EditablePanelDialogResult dresult = await EditablePanelDialog.ShowEditablePanelDialog(
                    this.Navigation, TranslationManager.Instance.GetTranslation("serial_info_title"), "", rowData, columns, 1, true);
                if (dresult.DialogResult == DialogResult.OK)
                {
                    string snFilter = String.Format(
                                "WHERE (Item No.=CONST({0}),Variant Code=CONST({1}),Serial No.=CONST({2}))",
                                this._itemBarcode.ItemNumber,
                                this._itemBarcode.VariantCode,
                                this.SerialNumber.Text);
                    MiscNAVResult opResult = await NAVConnectionManagement.Instance.SetRecordValue(NavGenEventID.WMDMMiscMgmt_getSerialInfo, 6504, snFilter, dresult.ResultData, 1);
                    if (opResult.Fail == 1)
                    {
                        throw new Exception(TranslationManager.Instance.GetTranslation("err_saving_serial_info"));
                    }
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "SerialInfo_Clicked", ex, true);
            }
        }

        /// <summary>
        /// Returns a task that completes when the dialog closes through OK, Cancel or back. The
        /// push is not awaited, so the page may not be visible yet when this method returns.
        /// </summary>
        public static Task<EnterQuantityDialogResult> ShowEnterQuantityDialog(
            INavigation navigation,
            ItemBarcode itemBarcode,
            decimal defaultValue,
            decimal minValue,
            decimal maxValue,
            string unitOfMeasure,
            bool requireSerialNumbers,
            bool requireLotNumbers,
            int numLabels,
            int decimalPlaces,
            QuantityValidationBehavior validationBehavior,
            EnterQuantityDialogOverride overrides,
            QuantityExtensionHeader quantityExtensions,
            Dictionary<string, object> context)
        {
            var tcs = new TaskCompletionSource<EnterQuantityDialogResult>();
            navigation.PushModalAsync(new EnterQuantityDialog(tcs, itemBarcode, defaultValue, minValue, maxValue, unitOfMeasure, requireSerialNumbers, requireLotNumbers, numLabels, decimalPlaces, validationBehavior, overrides, quantityExtensions, context), ConfigManager.Instance.ShowPageAnimations);
            return tcs.Task;
        }

    }

}
