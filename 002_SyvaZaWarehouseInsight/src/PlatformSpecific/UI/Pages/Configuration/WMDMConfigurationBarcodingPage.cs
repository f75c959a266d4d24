/*
 * Builds a settings page that controls how barcodes reach the app, and writes the user's choices
 * back to the shared ConfigManager singleton. The constructor reads the current values from
 * ConfigManager.Instance into several controls: a wedge picker, three wedge-specific panels, and a
 * camera panel that holds a list of barcode-format switches. The picker's SelectedIndexChanged
 * handler decides which wedge panel is visible. Turning on camera scanning asks for camera
 * permission when it is not yet granted. IsSaveRequired compares every control with the stored
 * configuration, and Save copies every control into the configuration and then persists it through
 * SaveDeviceConfigFile.
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration
{
    /// <summary>
    /// Neither IsSaveRequired nor Save tracks individual edits; both read the controls and
    /// _BarcodeFormats as they are at the moment of the call.
    /// </summary>
    public class WMDMConfigurationBarcodingPage : ConfigurationPageBase
    {
        #region Form Elements
        protected WMDMConfigurationPage _page;
        /// <summary>
        /// The item order is the BarcodeWedgeType numbering: the constructor sets SelectedIndex
        /// from (int)config.BarcodeWedge and Save casts the index back, so adding or reordering
        /// items changes which wedge type is stored.
        /// </summary>
        public Picker BarcodeWedge { get; set; }
        /// <summary>
        /// Seeded from BarcodeKeystrokeInterval as text and read back through GetValueAsInteger in
        /// both Save and IsSaveRequired.
        /// </summary>
        public NumericEntry KeyStrokeInterval { get; set; }
        public WMDMEntry BarcodePrefix { get; set; }
        public WMDMEntry BarcodeSuffix { get; set; }
        /// <summary>
        /// Visible only when the picker index is 0; holds the intent action, category and barcode
        /// string entries.
        /// </summary>
        private StackLayout _slAndroidIntenPanel { get; set; }
        private WMDMEntry AndroidIntentAction { get; set; }
        private WMDMEntry AndroidIntentCategory { get; set; }
        private WMDMEntry AndroidIntentBarcodeString { get; set; }
        /// <summary>
        /// Visible only when the picker index is 1; holds the prefix and suffix entries.
        /// </summary>
        private StackLayout _slKeyboardSuffixPanel { get; set; }
        /// <summary>
        /// Visible only when the picker index is 2; holds just the keystroke interval entry.
        /// </summary>
        private StackLayout _slKeyboardTimerPanel { get; set; }
        private Switch UseCamera { get; set; }
        /// <summary>
        /// Starts visible and is never hidden here; it contains the camera switch and the nested
        /// format list.
        /// </summary>
        private StackLayout _slCameraPanel { get; set; }
        /// <summary>
        /// Nested inside the camera panel; its visibility copies UseCamera.IsToggled at creation
        /// and again on every toggle.
        /// </summary>
        private StackLayout _slBarcodeFormats { get; set; }
        protected ListView _BarcodeFormatListView;
        /// <summary>
        /// Built once by GetBarcodeFormats and shared by the list view, CheckBarcodeFormatsChanged
        /// and SaveBarcodeFormats. The row switches write into its items, so it holds the edited
        /// state until Save.
        /// </summary>
        private ObservableCollection<CheckboxListData> _BarcodeFormats;
        #endregion
        /// <summary>
        /// Any exception during construction is caught and shown through WMDMExceptionHandle
        /// instead of propagating, so controls after the failing step are not created.
        /// </summary>
        public WMDMConfigurationBarcodingPage(WMDMConfigurationPage page)
        {
            try
            {
                _page = page;

                Title = TranslationManager.Instance.GetTranslation("config_mi_barcoding");

                InitializeContent();

                ConfigManager config = ConfigManager.Instance;

                // Five units of padding on the left and right, none on the top and bottom.
                StackLayoutContent.Padding = new Thickness(5, 0);

                //Barcode wedge panel
                StackLayoutContent.Children.Add(new WMDMLabel { Text = "Barcode Wedge" });
                BarcodeWedge = new Picker
                {
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
                };
                BarcodeWedge.Items.Add("Android Intent");
                BarcodeWedge.Items.Add("Keyboard Prefix/Suffix");
                BarcodeWedge.Items.Add("Keyboard No Prefix/Suffix");
                // The handler is attached before the panels exist, but SelectedIndex is only
                // assigned after every panel is created, so it never runs against null panels
                // during construction.
                BarcodeWedge.SelectedIndexChanged += BarcodeWedge_SelectedIndexChanged;
                StackLayoutContent.Children.Add(BarcodeWedge);

                // Each panel is appended to StackLayoutContent in call order, giving the on-screen
                // order intent, prefix/suffix, keystroke interval, camera. These calls must stay
                // before the SelectedIndex assignment, because that assignment raises
                // SelectedIndexChanged, whose handler reads all three wedge panels.
                CreateAndroidIntentPanel();
                CreateKeyboardSuffixPanel();
                CreateKeyboardTimerPanel();
                CreateCameraPanel();

                //Set the selected index
                BarcodeWedge.SelectedIndex = (int)config.BarcodeWedge;
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WMDMConfigurationBarcodingPage", ex, true);
            }
        }

        /// <summary>
        /// Create the Android Intent panel 
        /// </summary>
        private void CreateAndroidIntentPanel()
        {
            //Hide the panel by default
            _slAndroidIntenPanel = new StackLayout { IsVisible = false };

            //Panel content
            _slAndroidIntenPanel.Children.Add(new WMDMLabel("Intent Action"));
            // Each entry starts with its stored value, so IsSaveRequired reports no change until
            // the user edits it.
            AndroidIntentAction = new WMDMEntry() { Text = ConfigManager.Instance.AndroidIntentAction };
            _slAndroidIntenPanel.Children.Add(AndroidIntentAction);

            _slAndroidIntenPanel.Children.Add(new WMDMLabel("Intent Category"));
            AndroidIntentCategory = new WMDMEntry() { Text = ConfigManager.Instance.AndroidIntentCategory };
            _slAndroidIntenPanel.Children.Add(AndroidIntentCategory);

            _slAndroidIntenPanel.Children.Add(new WMDMLabel("Intent Barcode String"));
            AndroidIntentBarcodeString = new WMDMEntry() { Text = ConfigManager.Instance.AndroidIntentBarcodeString };
            _slAndroidIntenPanel.Children.Add(AndroidIntentBarcodeString);

            //Add to content
            StackLayoutContent.Children.Add(_slAndroidIntenPanel);
        }

        /// <summary>
        /// Create the keyboard suffix panel 
        /// </summary>
        private void CreateKeyboardSuffixPanel()
        {
            //Hide the panel by default
            _slKeyboardSuffixPanel = new StackLayout { IsVisible = false };

            //Panel content
            _slKeyboardSuffixPanel.Children.Add(new WMDMLabel(TranslationManager.Instance.GetTranslation("config_prefix")));
            BarcodePrefix = new WMDMEntry() { Text = ConfigManager.Instance.BarcodePrefix };
            _slKeyboardSuffixPanel.Children.Add(BarcodePrefix);

            _slKeyboardSuffixPanel.Children.Add(new WMDMLabel(TranslationManager.Instance.GetTranslation("config_suffix")));
            BarcodeSuffix = new WMDMEntry { Text = ConfigManager.Instance.BarcodeSuffix, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) };
            _slKeyboardSuffixPanel.Children.Add(BarcodeSuffix);

            //Add to content
            StackLayoutContent.Children.Add(_slKeyboardSuffixPanel);
        }

        /// <summary>
        /// Builds the hidden panel for the "Keyboard No Prefix/Suffix" wedge (picker index 2),
        /// which holds only the keystroke interval entry.
        /// </summary>
        private void CreateKeyboardTimerPanel()
        {
            //Hide the panel by default
            _slKeyboardTimerPanel = new StackLayout { IsVisible = false };
            _slKeyboardTimerPanel.Children.Add(new WMDMLabel(TranslationManager.Instance.GetTranslation("config_keystroke_interval")));

            // The stored integer goes in as text; for example, a stored 50 shows as "50".
            KeyStrokeInterval = new NumericEntry
            {
                DecimalPlaces = 0,
                Text = ConfigManager.Instance.BarcodeKeystrokeInterval.ToString(),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            };

            _slKeyboardTimerPanel.Children.Add(KeyStrokeInterval);

            //Add to content
            StackLayoutContent.Children.Add(_slKeyboardTimerPanel);
        }

        /// <summary>
        /// Create the camera panel 
        /// </summary>
        private void CreateCameraPanel()
        {
            // Unlike the three wedge panels, this one starts visible; only its nested format list
            // follows the switch.
            _slCameraPanel = new StackLayout { IsVisible = true };
            _slCameraPanel.Children.Add(new WMDMLabel { Text = TranslationManager.Instance.GetTranslation("config_use_camera_scanning") });
            // IsToggled is set in the initializer before Toggled is subscribed, so loading the
            // stored value does not trigger the permission prompt.
            UseCamera = new Switch { IsToggled = ConfigManager.Instance.UseCameraScanner, HorizontalOptions = LayoutOptions.Start };
            UseCamera.Toggled += UseCamera_Toggled;
            _slCameraPanel.Children.Add(UseCamera);

            _slBarcodeFormats = new StackLayout { IsVisible = UseCamera.IsToggled };
            _slBarcodeFormats.Children.Add(new WMDMLabel(TranslationManager.Instance.GetTranslation("config_barcode_formats")));

            //Create the barcode format list view
            _BarcodeFormatListView = new ListView();
            // Each row is a two-column grid. The star column gives the caption the remaining
            // width, the auto column sizes to the switch, and long captions are cut at the end.
            _BarcodeFormatListView.ItemTemplate = new DataTemplate(() =>
            {
                //Create Cell template view with data bindings
                Grid grid = new Grid();
                Label captionLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                    VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                captionLabel.SetBinding(Label.TextProperty, new Binding("Caption"));
                Switch checkbox = new Switch();
                // Switch.IsToggled binds two-way by default in Xamarin.Forms, so flipping a row
                // switch updates that item's Checked, which the change check and the save read
                // later.
                checkbox.SetBinding(Switch.IsToggledProperty, new Binding("Checked"));

                //Define the column widths
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                //Add the labels to the grid at specific locations
                grid.Children.Add(captionLabel, 0, 0);
                grid.Children.Add(checkbox, 1, 0);

                // A ListView item template has to produce a Cell, so the grid is wrapped in a
                // ViewCell.
                return new ViewCell { View = grid };
            });

            // Runs before ItemsSource is assigned, so the list view receives the filled collection
            // rather than null.
            GetBarcodeFormats();

            //Set its source
            _BarcodeFormatListView.ItemsSource = _BarcodeFormats;
            _slBarcodeFormats.Children.Add(_BarcodeFormatListView);

            _slCameraPanel.Children.Add(_slBarcodeFormats);

            //Add to content
            StackLayoutContent.Children.Add(_slCameraPanel);
        }

        /// <summary>
        /// Shows or hides the format list to match the switch. When scanning is turned on without
        /// camera permission, it shows an explanation and then requests permission. The message is
        /// awaited first, so the system request comes only after that call completes. Turning the
        /// switch off only hides the list, and the switch is not reset if permission is refused.
        /// </summary>
        private async void UseCamera_Toggled(object sender, ToggledEventArgs e)
        {
            _slBarcodeFormats.IsVisible = UseCamera.IsToggled;

            if (UseCamera.IsToggled)
            {
                if (!DependencyService.Get<ICameraScannerOverlay>().IsPermissionGranted())
                {
                    // The translated text contains the two-character sequence backslash-n, which
                    // is replaced here by a real line break.
                    string message = TranslationManager.Instance.GetTranslation("config_use_camera_permission_prompt").Replace("\\n", Environment.NewLine);
                    message = message.Replace("\\u2022", "•");
                    await Messages.ShowMessage(this, message);
                    DependencyService.Get<ICameraScannerOverlay>().RequestPermissions();
                }
            }
        }

        /// <summary>
        /// Fills _BarcodeFormats with twenty entries, one per format flag on ConfigManager, each
        /// seeded from its stored flag. The guard returns at once if the collection already exists,
        /// so a repeat call never resets the user's choices. Index, not caption or position, is the
        /// key both switch statements use: "QR CODE" has Index 14, and case 14 maps to
        /// BCFormat_QR_CODE in both the check and the save.
        /// </summary>
        private void GetBarcodeFormats()
        {
            if (_BarcodeFormats != null) return;
            ConfigManager config = ConfigManager.Instance;
            _BarcodeFormats = new ObservableCollection<CheckboxListData>();
            _BarcodeFormats.Add(new CheckboxListData { Caption = "AZTEC", Checked = config.BCFormat_Aztec, Index = 0 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "CODABAR", Checked = config.BCFormat_CODABAR, Index = 1 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "CODE 39", Checked = config.BCFormat_CODE_39, Index = 2 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "CODE 93", Checked = config.BCFormat_CODE_93, Index = 3 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "CODE 128", Checked = config.BCFormat_CODE_128, Index = 4 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "DATA MATRIX", Checked = config.BCFormat_DATA_MATRIX, Index = 5 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "EAN 8", Checked = config.BCFormat_EAN_8, Index = 6 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "EAN 13", Checked = config.BCFormat_EAN_13, Index = 7 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "IMB", Checked = config.BCFormat_IMB, Index = 8 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "ITF", Checked = config.BCFormat_ITF, Index = 9 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "MAXICODE", Checked = config.BCFormat_MAXICODE, Index = 10 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "MSI", Checked = config.BCFormat_MSI, Index = 11 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "PDF 417", Checked = config.BCFormat_PDF_417, Index = 12 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "PLESSEY", Checked = config.BCFormat_Plessey, Index = 13 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "QR CODE", Checked = config.BCFormat_QR_CODE, Index = 14 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "RSS 14", Checked = config.BCFormat_RSS_14, Index = 15 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "RSS EXPANDED", Checked = config.BCFormat_RSS_EXPANDED, Index = 16 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "UPC A", Checked = config.BCFormat_UPC_A, Index = 17 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "UPC E", Checked = config.BCFormat_UPC_E, Index = 18 });
            _BarcodeFormats.Add(new CheckboxListData { Caption = "UPC EAN EXTENSION", Checked = config.BCFormat_UPC_EAN_EXTENSION, Index = 19 });
        }

        /// <summary>
        /// Returns true as soon as one item's Checked differs from its stored flag, and false
        /// otherwise. For example, if only PDF 417 was switched on, items 0 to 11 leave bRet false,
        /// item 12 sets it true, and the loop breaks. An empty collection returns false.
        /// </summary>
        private bool CheckBarcodeFormatsChanged()
        {
            bool bRet = false;
            ConfigManager config = ConfigManager.Instance;
            foreach (CheckboxListData item in _BarcodeFormats)
            {
                switch (item.Index)
                {
                    case 0:
                        // The ternary is the negation of Equals: true when the stored flag and the
                        // on-screen value differ.
                        bRet = config.BCFormat_Aztec.Equals((bool)item.Checked)? false: true;
                        break;
                    case 1:
                        bRet = config.BCFormat_CODABAR.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 2:
                        bRet = config.BCFormat_CODE_39.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 3:
                        bRet = config.BCFormat_CODE_93.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 4:
                        bRet = config.BCFormat_CODE_128.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 5:
                        bRet = config.BCFormat_DATA_MATRIX.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 6:
                        bRet = config.BCFormat_EAN_8.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 7:
                        bRet = config.BCFormat_EAN_13.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 8:
                        bRet = config.BCFormat_IMB.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 9:
                        bRet = config.BCFormat_ITF.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 10:
                        bRet = config.BCFormat_MAXICODE.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 11:
                        bRet = config.BCFormat_MSI.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 12:
                        bRet = config.BCFormat_PDF_417.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 13:
                        bRet = config.BCFormat_Plessey.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 14:
                        bRet = config.BCFormat_QR_CODE.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 15:
                        bRet = config.BCFormat_RSS_14.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 16:
                        bRet = config.BCFormat_RSS_EXPANDED.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 17:
                        bRet = config.BCFormat_UPC_A.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 18:
                        bRet = config.BCFormat_UPC_E.Equals((bool)item.Checked) ? false : true;
                        break;
                    case 19:
                        bRet = config.BCFormat_UPC_EAN_EXTENSION.Equals((bool)item.Checked) ? false : true;
                        break;
                }
                // Breaking here keeps a true result from being overwritten by a later item that
                // matches its stored flag.
                if (bRet) break;
            }
            return bRet;
        }

        /// <summary>
        /// Index 0 shows the intent panel, 1 the prefix/suffix panel and 2 the keystroke interval
        /// panel. For those indexes exactly one panel is visible; any other index, such as -1,
        /// hides all three. Hidden panels keep their entry values.
        /// </summary>
        private void BarcodeWedge_SelectedIndexChanged(object sender, EventArgs e)
        {
            _slAndroidIntenPanel.IsVisible = (BarcodeWedge.SelectedIndex == 0);
            _slKeyboardSuffixPanel.IsVisible = (BarcodeWedge.SelectedIndex == 1);
            _slKeyboardTimerPanel.IsVisible = (BarcodeWedge.SelectedIndex == 2);
        }

        /// <summary>
        /// Copies every control into the ConfigManager singleton, whichever wedge is selected, then
        /// persists it with SaveDeviceConfigFile. Assignments happen one at a time, so an exception
        /// partway leaves earlier fields changed in memory but not written to the file. The error
        /// is shown rather than rethrown.
        /// </summary>
        public override void Save()
        {
            try
            {
                ConfigManager config = ConfigManager.Instance;

                config.BarcodeWedge = (BarcodeWedgeType)BarcodeWedge.SelectedIndex;
                config.BarcodeKeystrokeInterval = KeyStrokeInterval.GetValueAsInteger();
                config.BarcodePrefix = BarcodePrefix.Text;
                config.BarcodeSuffix = BarcodeSuffix.Text;

                // Intent fields are written even when a keyboard wedge is selected, so their
                // values survive switching wedges back and forth.
                config.AndroidIntentAction = AndroidIntentAction.Text;
                config.AndroidIntentCategory = AndroidIntentCategory.Text;
                config.AndroidIntentBarcodeString = AndroidIntentBarcodeString.Text;

                config.UseCameraScanner = UseCamera.IsToggled;
                // Format flags are set before SaveDeviceConfigFile so they are part of the
                // persisted file.
                SaveBarcodeFormats();

                config.SaveDeviceConfigFile(FileManager.Instance);
            }
            catch (Exception ex) 
            { 
                WMDMExceptionHandle.ShowErrorMessage(this, "WMDMConfigurationBarcodingPage", ex, true); 
            }
        }

        /// <summary>
        /// Writes each item's Checked into the flag chosen by its Index; an Index outside 0 to 19
        /// matches no case and is skipped.
        /// </summary>
        private void SaveBarcodeFormats()
        {
            ConfigManager config = ConfigManager.Instance;
            foreach (CheckboxListData item in _BarcodeFormats)
            {
                switch (item.Index)
                {
                    case 0:
                        config.BCFormat_Aztec = (bool)item.Checked;
                        break;
                    case 1:
                        config.BCFormat_CODABAR = (bool)item.Checked;
                        break;
                    case 2:
                        config.BCFormat_CODE_39 = (bool)item.Checked;
                        break;
                    case 3:
                        config.BCFormat_CODE_93 = (bool)item.Checked;
                        break;
                    case 4:
                        config.BCFormat_CODE_128 = (bool)item.Checked;
                        break;
                    case 5:
                        config.BCFormat_DATA_MATRIX = (bool)item.Checked;
                        break;
                    case 6:
                        config.BCFormat_EAN_8 = (bool)item.Checked;
                        break;
                    case 7:
                        config.BCFormat_EAN_13 = (bool)item.Checked;
                        break;
                    case 8:
                        config.BCFormat_IMB = (bool)item.Checked;
                        break;
                    case 9:
                        config.BCFormat_ITF = (bool)item.Checked;
                        break;
                    case 10:
                        config.BCFormat_MAXICODE = (bool)item.Checked;
                        break;
                    case 11:
                        config.BCFormat_MSI = (bool)item.Checked;
                        break;
                    case 12:
                        config.BCFormat_PDF_417 = (bool)item.Checked;
                        break;
                    case 13:
                        config.BCFormat_Plessey = (bool)item.Checked;
                        break;
                    case 14:
                        config.BCFormat_QR_CODE = (bool)item.Checked;
                        break;
                    case 15:
                        config.BCFormat_RSS_14 = (bool)item.Checked;
                        break;
                    case 16:
                        config.BCFormat_RSS_EXPANDED = (bool)item.Checked;
                        break;
                    case 17:
                        config.BCFormat_UPC_A = (bool)item.Checked;
                        break;
                    case 18:
                        config.BCFormat_UPC_E = (bool)item.Checked;
                        break;
                    case 19:
                        config.BCFormat_UPC_EAN_EXTENSION = (bool)item.Checked;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true at the first control whose value differs from ConfigManager. It checks the
        /// wedge, the interval, the prefix and suffix, the intent fields and the camera switch, and
        /// the format list last. It returns false only when every comparison matches.
        /// </summary>
        public override bool IsSaveRequired()
        {
            ConfigManager config = ConfigManager.Instance;

            if ((int)config.BarcodeWedge != BarcodeWedge.SelectedIndex) return true;
            if ((int)config.BarcodeWedge != BarcodeWedge.SelectedIndex) return true;
            // Compares the integer produced by GetValueAsInteger, not the raw entry text, against
            // the stored interval.
            if (config.BarcodeKeystrokeInterval != KeyStrokeInterval.GetValueAsInteger()) return true;
            if (config.BarcodePrefix != BarcodePrefix.Text) return true;
            if (config.BarcodeSuffix != BarcodeSuffix.Text) return true;

            if (config.AndroidIntentAction != AndroidIntentAction.Text) return true;
            if (config.AndroidIntentCategory != AndroidIntentCategory.Text) return true;
            if (config.AndroidIntentBarcodeString != AndroidIntentBarcodeString.Text) return true;

            if (config.UseCameraScanner != UseCamera.IsToggled) return true;

            // The format list is checked last, so its per-item loop only runs when every simpler
            // field matched.
            if (CheckBarcodeFormatsChanged()) return true;


            return false;
        }
    }
}
