/*
 * Keeps the device settings as one process-wide key/value store, along with the scan and find-line
 * behaviour rules and the server culture that arrive in the same XML. Values live in a
 * case-insensitive dictionary of objects. Each typed property reads through GetValue and its int,
 * double or bool converters with a fallback default, and writes through SetValue.
 * LoadDeviceConfigFile fills the store from Config.xml, or from first-run defaults when that text
 * is empty or missing. GetDeviceConfigFromNAV later overlays server XML through the same
 * ParseDeviceConfig, which also rebuilds the behaviour lists that GetScanBehavior and
 * GetFindLineBehavior query. Changes reach disk only when SaveDeviceConfigFile runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

namespace SyvaZa.WarehouseInsight.Portable
{
    /// <summary>
    /// Reached only through Instance, because the constructor is private, so every caller shares
    /// one dictionary and one set of behaviour lists.
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// Null until the first read of Instance creates it.
        /// </summary>
        private static ConfigManager _instance;

        /// <summary>
        /// Stored as an int under login_mode. ApplyConfigBarcode uses it to choose between the
        /// User* and Windows* credential properties, and None skips default credentials entirely.
        /// </summary>
        public enum LoginMode
        {
            None = 0,
            User = 1,
            Windows = 2
        };

        /// <summary>
        /// Stored as an int under loglevel. A missing key reads back as Off (0), which is why
        /// LoadDeviceConfigFile fills in 5 (Error) when the key is absent.
        /// </summary>
        public enum LogLevel
        {
            Off = 0,
            Trace = 1,
            Debug = 2,
            Info = 3,
            Warn = 4,
            Error = 5,
            Fatal = 6
        }

        /// <summary>
        /// UpdateServerCulture appends the server's short date pattern here, plus a variant with
        /// the other year length. Entries are appended on every parse that carries a CULTURE_NAME,
        /// and nothing in this class clears the list.
        /// </summary>
        public ArrayList NAVDateFormats { get; set; } = new ArrayList();

        /// <summary>
        /// Formatted into MinDateAsString by UpdateServerCulture.
        /// </summary>
        public DateTime MinDate { get; set; } = new DateTime(1974, 11, 24);
        /// <summary>
        /// Stays empty until a parsed document contains CULTURE. It is then formatted with the
        /// device's current culture, not the server culture.
        /// </summary>
        public string MinDateAsString { get; set; } = "";

        /// <summary>
        /// Like the other string settings, this maps to one dictionary key and reads as the given
        /// default, here empty, when the key is absent.
        /// </summary>
        public string LocationCode
        {
            get => GetValue("loc_code", "");
            set => SetValue("loc_code", value,"S");
        }


        public string CompanyName
        {
            get => GetValue("company", "");
            set => SetValue("company", value,"S");
        }


        public string ConfigID
        {
            get => GetValue("config_id", "");
            set => SetValue("config_id", value,"S");
        }


        public string WebService
        {
            get => GetValue("webservice", "");
            set => SetValue("webservice", value,"S");
        }

        /// <summary>
        /// The stored int is cast straight to the enum without a range check, and a missing key
        /// gives None.
        /// </summary>
        public LoginMode LoginMethod
        {
            get => (LoginMode)GetValueAsInt("login_mode", 0);
            set => SetValue("login_mode", (int)value,"I");
        }

        public string DefaultUserName
        {
            get => GetValue("default_user_name", "");
            set => SetValue("default_user_name", value,"S");
        }


        /// <summary>
        /// Kept in the same dictionary as every other value, so SaveDeviceConfigFile writes it to
        /// Config.xml as an ordinary OPTION.
        /// </summary>
        public string DefaultUserPassword
        {
            get => GetValue("default_user_password", "");
            set => SetValue("default_user_password", value,"S");
        }


        public string DefaultUserDomain
        {
            get => GetValue("default_user_domain", "");
            set => SetValue("default_user_domain", value,"S");
        }


        public string DefaultWindowsName
        {
            get => GetValue("default_windows_name", "");
            set => SetValue("default_windows_name", value,"S");
        }


        public string DefaultWindowsPassword
        {
            get => GetValue("default_windows_password", "");
            set => SetValue("default_windows_password", value,"S");
        }


        public string DefaultWindowsDomain
        {
            get => GetValue("default_windows_domain", "");
            set => SetValue("default_windows_domain", value,"S");
        }

        public string ConfigPassword
        {
            get => GetValue("config_password", "");
            set => SetValue("config_password", value,"S");
        }

        /// <summary>
        /// Defaults to true when absent. When it is false, DecimalPlaces reports 0 whatever
        /// decimal_places holds.
        /// </summary>
        public bool AllowDecimals
        {
            get => GetValueAsBool("allow_decimals", true);
            set => SetValue("allow_decimals", value,"S");
        }

        /// <summary>
        /// Read through GetValueAsDouble, which swallows conversion errors, so unparsable text
        /// yields 1.0.
        /// </summary>
        public double MaxLogSize
        {
            get => GetValueAsDouble("log_max_size", 1.0);
            set => SetValue("log_max_size", value,"D");
        }

        public string LogFormat
        {
            get => GetValue("log_format", "");

            set => SetValue("log_format", value,"S");
        }

        /// <summary>
        /// This property and the three size settings below store the enum as an int, and a missing
        /// key casts 0 to the enum.
        /// </summary>
        public WMDMMenuBehavior MenuBehavior
        {
            get => (WMDMMenuBehavior)GetValueAsInt("master_behavior", 0);
            set => SetValue("master_behavior", (int)value,"I");
        }

        public WMDMNamedSize DefaultLabelSize
        {
            get => (WMDMNamedSize)GetValueAsInt("default_label_size", 0);
            set => SetValue("default_label_size", (int)value,"I");
        }

        public WMDMNamedSize GridHeaderFontSize
        {
            get => (WMDMNamedSize)GetValueAsInt("grid_header_font_size", 0);
            set => SetValue("grid_header_font_size", (int)value,"I");
        }

        public WMDMNamedSize GridCellFontSize
        {
            get => (WMDMNamedSize)GetValueAsInt("grid_cell_font_size", 0);
            set => SetValue("grid_cell_font_size", (int)value,"I");
        }

        /// <summary>
        /// The getter hides the stored count when decimals are disallowed. For example,
        /// AllowDecimals false with decimal_places "3" returns 0. The setter stores the value and
        /// then rebuilds DecimalDisplayFormat through this getter, so with decimals disallowed the
        /// format is built for 0 places while 3 stays stored.
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                if (!AllowDecimals) return 0;
                return GetValueAsInt("decimal_places", 2);
            }
            set
            {
                SetValue("decimal_places", value,"I");
                DecimalDisplayFormat = CommonFunctions.GetDecimalDisplayFormat(DecimalPlaces);
            }
        }

        /// <summary>
        /// Not kept in the dictionary, so it is never saved. It is refreshed by the DecimalPlaces
        /// setter and after a successful load in LoadDeviceConfigFile.
        /// </summary>
        public string DecimalDisplayFormat { get; set; }

        /// <summary>
        /// Passing type "B" makes SetValue normalise the value through CommonFunctions.GetBool
        /// before storing it.
        /// </summary>
        public bool ShowPageAnimations
        {
            get => GetValueAsBool("show_animations", false);
            set => SetValue("show_animations", value, "B");
        }

        /// <summary>
        /// Null until a parsed document supplies CULTURE/CULTURE_NAME.
        /// </summary>
        public CultureInfo CachedNAVServerCulture { get; set; }

        public LogLevel LoggingLevel
        {
            get => (LogLevel)GetValueAsInt("loglevel", 0);
            set => SetValue("loglevel", (int)value, "I");
        }

        /// <summary>
        /// GetDeviceConfigFromNAV overwrites this from ParseLogo, which also sets it to empty when
        /// the server sends no logo option.
        /// </summary>
        public string Logo
        {
            get => GetValue("logo", "");
            set => SetValue("logo", value, "S");
        }

        public int LogoHeight
        {
            get => GetValueAsInt("logo_height", 0);
            set => SetValue("logo_height", value, "I");
        }

        /// <summary>
        /// Falls back to the enum value 3 when the key is absent.
        /// </summary>
        public BarcodeWedgeType BarcodeWedge
        {
            get => (BarcodeWedgeType)GetValueAsInt("barcode_wedge", 3);
            set => SetValue("barcode_wedge", (int)value,"I");
        }

        public int BarcodeKeystrokeInterval
        {
            get => GetValueAsInt("barcode_keystroke_interval", 100);
            set => SetValue("barcode_keystroke_interval", value, "I");
        }

        /// <summary>
        /// The "&lt;" and "&gt;" defaults match the keyboard fallback that
        /// InitializeConfigurationFirstTime writes.
        /// </summary>
        public string BarcodePrefix
        {
            get => GetValue("barcode_prefix", "<");
            set => SetValue("barcode_prefix", value, "S");
        }

        public string BarcodeSuffix
        {
            get => GetValue("barcode_suffix", ">");
            set => SetValue("barcode_suffix", value, "S");
        }

        public string AndroidIntentAction
        {
            get => GetValue("android_intent_action", "");
            set => SetValue("android_intent_action", value, "S");
        }

        public string AndroidIntentCategory
        {
            get => GetValue("android_intent_category", "");
            set => SetValue("android_intent_category", value, "S");
        }

        public string AndroidIntentBarcodeString
        {
            get => GetValue("android_intent_barcode_string", "");
            set => SetValue("android_intent_barcode_string", value, "S");
        }

        /// <summary>
        /// This flag and the BCFormat_* flags each read one key. Code 39, Code 128, Data Matrix and
        /// UPC-A default to true; the rest default to false.
        /// </summary>
        public bool UseCameraScanner
        {
            get => GetValueAsBool("use_camera_scanner", false);
            set => SetValue("use_camera_scanner", value, "S");
        }

        public bool BCFormat_Aztec
        {
            get => GetValueAsBool("barcode_format_aztec", false);
            set => SetValue("barcode_format_aztec", value, "S");
        }

        public bool BCFormat_CODABAR
        {
            get => GetValueAsBool("barcode_format_codabar", false);
            set => SetValue("barcode_format_codabar", value, "S");
        }

        public bool BCFormat_CODE_39
        {
            get => GetValueAsBool("barcode_format_code39", true);
            set => SetValue("barcode_format_code39", value, "S");
        }

        public bool BCFormat_CODE_93
        {
            get => GetValueAsBool("barcode_format_code93", false);
            set => SetValue("barcode_format_code93", value, "S");
        }

        public bool BCFormat_CODE_128
        {
            get => GetValueAsBool("barcode_format_code128", true);
            set => SetValue("barcode_format_code128", value, "S");
        }

        public bool BCFormat_DATA_MATRIX
        {
            get => GetValueAsBool("barcode_format_datamatrix", true);
            set => SetValue("barcode_format_datamatrix", value, "S");
        }

        public bool BCFormat_EAN_8
        {
            get => GetValueAsBool("barcode_format_ean8", false);
            set => SetValue("barcode_format_ean8", value, "S");
        }

        public bool BCFormat_EAN_13
        {
            get => GetValueAsBool("barcode_format_ean13", false);
            set => SetValue("barcode_format_ean13", value, "S");
        }

        public bool BCFormat_ITF
        {
            get => GetValueAsBool("barcode_format_itf", false);
            set => SetValue("barcode_format_itf", value, "S");
        }

        public bool BCFormat_MAXICODE
        {
            get => GetValueAsBool("barcode_format_maxicode", false);
            set => SetValue("barcode_format_maxicode", value, "S");
        }

        public bool BCFormat_PDF_417
        {
            get => GetValueAsBool("barcode_format_pdf417", false);
            set => SetValue("barcode_format_pdf417", value, "S");
        }

        public bool BCFormat_QR_CODE
        {
            get => GetValueAsBool("barcode_format_qrcode", false);
            set => SetValue("barcode_format_qrcode", value, "S");
        }

        public bool BCFormat_RSS_14
        {
            get => GetValueAsBool("barcode_format_rss14", false);
            set => SetValue("barcode_format_rss14", value, "S");
        }

        public bool BCFormat_RSS_EXPANDED
        {
            get => GetValueAsBool("barcode_format_rssexpanded", false);
            set => SetValue("barcode_format_rssexpanded", value, "S");
        }

        public bool BCFormat_UPC_A
        {
            get => GetValueAsBool("barcode_format_upca", true);
            set => SetValue("barcode_format_upca", value, "S");
        }

        public bool BCFormat_UPC_E
        {
            get => GetValueAsBool("barcode_format_upce", false);
            set => SetValue("barcode_format_upce", value, "S");
        }

        public bool BCFormat_UPC_EAN_EXTENSION
        {
            get => GetValueAsBool("barcode_format_", false);
            set => SetValue("barcode_format_", value, "S");
        }

        public bool BCFormat_MSI
        {
            get => GetValueAsBool("barcode_format_msi", false);
            set => SetValue("barcode_format_msi", value, "S");
        }

        public bool BCFormat_Plessey
        {
            get => GetValueAsBool("barcode_format_plessey", false);
            set => SetValue("barcode_format_plessey", value, "S");
        }

        public bool BCFormat_IMB
        {
            get => GetValueAsBool("barcode_format_imb", false);
            set => SetValue("barcode_format_imb", value, "S");
        }


        /// <summary>
        /// Returns true whenever the address lacks ".asmx" in any letter case, including when
        /// WebService is empty. For example, an address ending in EventManager.ASMX gives false.
        /// </summary>
        public bool IsSaaS()
        {
            return !WebService.ToLower().Contains(".asmx");
        }

        /// <summary>
        /// Keys match with invariant ignore-case rules, so "Loc_Code" and "loc_code" are the same
        /// entry. Values are strings when parsed from XML, and ints, doubles or bools when set
        /// through the typed properties.
        /// </summary>
        private Dictionary<string, object> _dicDeviceValues = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Private so that instances come only from Instance.
        /// </summary>
        private ConfigManager()
        {
        }


        /// <summary>
        /// Both lists are cleared and rebuilt by every ParseDeviceConfig call, and they stay empty
        /// until the first parse.
        /// </summary>
        private List<ScanBehavior> _scanBehaviors = new List<ScanBehavior>();
        private List<FindLineBehaviorHeader> _findLineBehaviors = new List<FindLineBehaviorHeader>();  

        public static ConfigManager Instance
        {
            get
            {
                if (_instance == null)
                {// no thread safety, single threaded
                    _instance = new ConfigManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Writes first-run defaults into the dictionary only; the callers save afterwards.
        /// DeviceConfigurator fills the ref strings, and a non-empty third one selects the intent
        /// wedge.
        /// </summary>
        private void InitializeConfigurationFirstTime()
        {
            if (App.Logger!=null) App.Logger.Trace("Start ConfigManager::InitializeConfigurationFirstTime");
            string intentAction = "";
            string intentCategory = "";
            string flowwIntent = "";
            string keyboardPrefix = "";
            string keyboardSuffix = "";
            string epsonPassword = "";
            bool NAVDelaysAccepted = true;

            DeviceConfigurator.AutoConfigureDevice(ref intentAction, ref intentCategory, ref flowwIntent, ref keyboardPrefix, ref keyboardSuffix, ref epsonPassword, ref NAVDelaysAccepted);
            if (!string.IsNullOrEmpty(flowwIntent))
            {
                BarcodeWedge = BarcodeWedgeType.AndroindIntent;
                AndroidIntentAction = intentAction;
                AndroidIntentCategory = intentCategory;
                AndroidIntentBarcodeString = flowwIntent;
            }
            else
            {
                BarcodeWedge = BarcodeWedgeType.KeyboardWithPrefix;
                // Only the prefix decides this branch. The suffix is copied as given, even when
                // empty.
                if (!string.IsNullOrEmpty(keyboardPrefix))
                {
                    BarcodePrefix = keyboardPrefix;
                    BarcodeSuffix = keyboardSuffix;
                }
                else
                {
                    BarcodePrefix = "<";
                    BarcodeSuffix = ">";
                }
            }
            ConfigPassword = "1234";
            GridCellFontSize = WMDMNamedSize.Default;
            GridHeaderFontSize = WMDMNamedSize.Default;
            DefaultLabelSize = WMDMNamedSize.Default;
            // Going through the property setter also recomputes DecimalDisplayFormat.
            DecimalPlaces = 2;
            LogFormat = "[${longdate}]  [${level}]${newline}${message}${newline}";
            MaxLogSize = 1.0;
            LoggingLevel = LogLevel.Error;
            ShowPageAnimations = false;
            LoginMethod = LoginMode.Windows;
            if (App.Logger!=null) App.Logger.Trace("Stop ConfigManager::InitializeConfigurationFirstTime");
        }

        /// <summary>
        /// Empty file text and FileNotFoundException both lead to the defaults and an immediate
        /// save. Other exceptions, such as malformed XML from ParseDeviceConfig, propagate to the
        /// caller. The loglevel fill-in and device_culture below run on both handled paths but are
        /// not saved here.
        /// </summary>
        public async Task LoadDeviceConfigFile(IFileManagement fileManagement)
        {
            try
            {
                string deviceConfigText = await fileManagement.LoadTextFromFile("Config.xml");
                if (string.IsNullOrEmpty(deviceConfigText))
                {
                    InitializeConfigurationFirstTime();
                    // Runs before the loglevel and device_culture writes below, so the saved file
                    // lacks device_culture until the next save.
                    SaveDeviceConfigFile(fileManagement);
                }
                else
                    ParseDeviceConfig(deviceConfigText);

                // Only the non-exception path reaches this line. The exception path gets the
                // format from the DecimalPlaces setter inside InitializeConfigurationFirstTime.
                DecimalDisplayFormat = CommonFunctions.GetDecimalDisplayFormat(DecimalPlaces);
            }
            catch (System.IO.FileNotFoundException e)
            {
                if (App.Logger != null)
                {
                    App.Logger.Error("Configuration file not found.");
                    App.Logger.Error(e.Message);
                }
                InitializeConfigurationFirstTime();
                SaveDeviceConfigFile(fileManagement);
            }

            // The -1 default is returned only when loglevel is missing or empty. First-run
            // defaults always set it, so this mainly affects loaded files that lack the key. The
            // value 5 equals LogLevel.Error.
            if(GetValueAsInt("loglevel",-1)==-1)
            {
                SetValue("loglevel", 5,"I");
            }

            // Overwritten on every load with the current culture name, for example "en-US".
            SetValue("device_culture", CultureInfo.CurrentCulture.Name,"S");
        }

        /// <summary>
        /// Writes each dictionary entry as an OPTION element with value and key attributes under a
        /// CONFIG root. No type attribute is written, so reloaded values come back as raw strings.
        /// XAttribute converts non-string values through XmlConvert, so a stored bool is saved as
        /// "true" or "false".
        /// </summary>
        public void SaveDeviceConfigFile(IFileManagement fileManagement)
        {
            if (App.Logger != null) App.Logger.Trace("Start ConfigManager::SaveDeviceConfigFile");
            List<XNode> xElementList = new List<XNode>();

            foreach (var key in _dicDeviceValues.Keys)
            {
                xElementList.Add(new XElement("OPTION", new XAttribute("value", _dicDeviceValues[key]),
                                              new XAttribute("key", key)));
            }

            string xml = new XDocument(
                            new XElement("CONFIG", xElementList)
                        ).ToString();

            fileManagement.SaveTextToFile("Config.xml", xml);
            if (App.Logger != null) App.Logger.Trace("Stop ConfigManager::SaveDeviceConfigFile");
        }

        /// <summary>
        /// App.Logger is used without a null check here, so it must already exist.
        /// ParseDeviceConfig merges the server OPTIONs over existing values, so keys the server
        /// omits keep their local values, while the behaviour lists are replaced.
        /// </summary>
        public async Task GetDeviceConfigFromNAV()
        {
            App.Logger.Trace("Start ConfigManager::GetDeviceConfigFromNAV");
            string textFromServer = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getDeviceConfig);
            CommonFunctions.CheckError(textFromServer, true);
            ParseDeviceConfig(textFromServer);
            // Parses the same text a second time. If the response has no logo option, the Logo set
            // by ParseDeviceConfig's merge is replaced with an empty string.
            Logo = ParseLogo(textFromServer);
            App.Logger.Trace("Stop ConfigManager::GetDeviceConfigFromNAV");
        }

        /// <summary>
        /// Returns the value attribute of an OPTION whose key attribute is "logo", looked up
        /// through XmlTools under the root element, or "" when none is found. XDocument.Parse
        /// throws on malformed text.
        /// </summary>
        public string ParseLogo(string textFromServer)
        {

            XDocument configDoc = XDocument.Parse(textFromServer);
            string Logo = "";
            if (configDoc.Root != null)
            {
                XElement xLogo = XmlTools.SelectSingleNode(configDoc.Elements().FirstOrDefault(), "OPTION", "key", "logo");
                if (xLogo != null)
                    Logo = xLogo.Attribute("value").Value;
            }
            return Logo;
        }
        
        /// <summary>
        /// The dictionary lookup already ignores case with invariant rules. The loop runs only on a
        /// miss and retries using the current culture's case rules. Stored objects are turned into
        /// text with Convert.ToString, so a stored bool true reads back as "True".
        /// </summary>
        public string GetValue(string key,string defaultValue)
        {
            string retVal = defaultValue;
            if (_dicDeviceValues.ContainsKey(key))
            {
                retVal = Convert.ToString(_dicDeviceValues[key]);
            }
            else
            {
                key = key.ToLower();
                foreach (string dicKey in _dicDeviceValues.Keys)
                {
                    if (string.Equals(key, dicKey, StringComparison.CurrentCultureIgnoreCase))
                    {
                        retVal = Convert.ToString(_dicDeviceValues[dicKey]);
                        break;
                    }
                }
            }

            return retVal;
        }

        protected string GetValue(string key)
        {
            return GetValue(key, "");
        }

        /// <summary>
        /// Missing or empty values return the default. Any other text goes to Convert.ToInt32 with
        /// no catch, so "abc" throws a FormatException to the caller, unlike GetValueAsDouble.
        /// </summary>
        public int GetValueAsInt(string key, int defaultValue)
        {
            string stringValue = GetValue(key);
            if (string.IsNullOrEmpty(stringValue))
            {
                return defaultValue;
            }
            else
            {
                return Convert.ToInt32(stringValue);
            }
        }

        public double GetValueAsDouble(string key, double defaultValue)
        {
            double retval = defaultValue;
            try
            {
                string stringValue = GetValue(key);
                if (string.IsNullOrEmpty(stringValue))
                {
                    retval = defaultValue;
                }
                else
                {
                    retval = Convert.ToDouble(stringValue);
                }
            }
            catch
            {
            }
            return retval;
        }

        /// <summary>
        /// The value is lower-cased before CommonFunctions.GetBool, so a stored bool that
        /// Convert.ToString renders as "True" arrives as "true".
        /// </summary>
        public bool GetValueAsBool(string key, bool defaultValue)
        {
            string stringValue = GetValue(key).ToLower();
            if (string.IsNullOrEmpty(stringValue))
            {
                return defaultValue;
            }
            else
            {
                return CommonFunctions.GetBool(stringValue);
            }
        }

        /// <summary>
        /// Only type "B", in any case, is normalised through CommonFunctions.GetBool. "S", "I", "D"
        /// and the empty type from XML all store the object unchanged. Existing keys are
        /// overwritten, so later parses replace earlier values.
        /// </summary>
        public void SetValue(string key, object value, string type)
        {
            if (type.Equals("B", StringComparison.CurrentCultureIgnoreCase))
                _dicDeviceValues[key] = CommonFunctions.GetBool(value);
            else
                _dicDeviceValues[key] = value;
        }

        /// <summary>
        /// Copies every entry into target, overwriting keys it already has and leaving its other
        /// keys in place. Whether two keys match depends on target's own comparer.
        /// </summary>
        public void Copy(Dictionary<string, object> target)
        {
            foreach (string key in _dicDeviceValues.Keys)
            {
                target[key] = _dicDeviceValues[key];
            }
        }

        /// <summary>
        /// Swaps the EventManager.asmx endpoint name for ImageDownloadHandler.ashx, ignoring case.
        /// For example, ".../EventManager.asmx" becomes ".../ImageDownloadHandler.ashx".
        /// </summary>
        public static string GetImageDownloadService()
        {
            return CommonFunctions.ReplaceString(Instance.GetValue("webservice", ""),
                                                @"EventManager.asmx", @"ImageDownloadHandler.ashx",
                                                System.StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Returns the first rule for the screen in list order, ignoring item fields, or null when
        /// none matches.
        /// </summary>
        public ScanBehavior GetScanBehavior(string workflowName)
        {
            foreach(ScanBehavior sb in _scanBehaviors)
            {
                if (sb.ApplicationScreen.Equals(workflowName, StringComparison.CurrentCultureIgnoreCase))
                    return sb;
            }
            return null;
        }

        public bool IsScanBehaviorExactMatch()
        {
            //This new feature was deprecated
            return true ;
        }

        /// <summary>
        /// A rule matches when its screen equals workflowName and each of its category, tracking,
        /// variant and item fields is either empty, acting as a wildcard, or equal to the argument.
        /// The highest Rank wins. Example: for screen "PICK", a rule with ItemNo "A1" (rank 10)
        /// beats one with category "FOOD" and variant "V" (3+5=8) for item A1, variant V, category
        /// FOOD. OrderByDescending is stable, so on equal ranks the earlier rule wins.
        /// ProductGroupCode takes no part. Returns null when nothing matches.
        /// </summary>
        public ScanBehavior GetScanBehavior(string workflowName, string itemNumber, string variantCode, string itemCategoryCode, string itemTrackingCode)
        {

            return _scanBehaviors.Where(b =>
                {
                    if(b.ApplicationScreen.Equals(workflowName, StringComparison.CurrentCultureIgnoreCase))
                        if(b.ItemCategoryCode.Equals("") || b.ItemCategoryCode.Equals(itemCategoryCode, StringComparison.CurrentCultureIgnoreCase))
                            if(b.ItemTrackingCode.Equals("") || b.ItemTrackingCode.Equals(itemTrackingCode, StringComparison.CurrentCultureIgnoreCase))
                                if(b.VariantCode.Equals("") || b.VariantCode.Equals(variantCode, StringComparison.CurrentCultureIgnoreCase))
                                    if(b.ItemNo.Equals("") || b.ItemNo.Equals(itemNumber, StringComparison.CurrentCultureIgnoreCase))
                                        return true;
                    return false;
                }
            ).OrderByDescending(b => b.Rank).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first template whose APPLICATION_CODE equals the screen name, ignoring case,
        /// or null.
        /// </summary>
        public FindLineBehaviorHeader GetFindLineBehavior(string workflowName)
        {
            foreach(FindLineBehaviorHeader flbHeader in _findLineBehaviors)
            {
                if(flbHeader.ApplicationScreen.Equals(workflowName, StringComparison.CurrentCultureIgnoreCase))
                    return flbHeader;
            }

            return null;
        }

        /// <summary>
        /// The lists are cleared before parsing, so malformed XML leaves them empty when
        /// XDocument.Parse throws. OPTION values merge into the dictionary, while behaviours and
        /// templates are replaced wholesale.
        /// </summary>
        protected void ParseDeviceConfig(string DeviceConfigText)
        {
            _scanBehaviors.Clear();
            _findLineBehaviors.Clear(); 

            XDocument DeviceConfigDoc = XDocument.Parse(DeviceConfigText);
            if (DeviceConfigDoc.Root != null)
            {
                XElement rootNode = DeviceConfigDoc.Root;

                // Only direct children of the root are read here and for QUANTITYBEHAVIOR.
                IEnumerable<XElement> lstValues = rootNode.Elements("OPTION");


                if (lstValues != null)
                {
                    foreach (XElement option in lstValues)
                    {
                        string type = "";
                        if (option.Attribute("type") != null)
                        {
                            type = option.Attribute("type").Value;
                        }
                        // Every OPTION needs key and value attributes, otherwise .Value on a null
                        // attribute throws. A missing type attribute becomes "", so the raw string
                        // is stored.
                        SetValue(option.Attribute("key").Value, option.Attribute("value").Value, type);
                    }
                }

                IEnumerable<XElement> lstQuantityBehaviors = rootNode.Elements("QUANTITYBEHAVIOR");

                if (lstQuantityBehaviors != null)
                {
                    foreach (XElement behavior in lstQuantityBehaviors)
                    {
                        ScanBehavior scanBehavior = new ScanBehavior
                        {
                            ConfigID = XmlTools.GetText(behavior, "config_id"),
                            ApplicationScreen = XmlTools.GetText(behavior, "application_screen"),
                            ItemCategoryCode = XmlTools.GetText(behavior, "item_category_code"),
                            ProductGroupCode = XmlTools.GetText(behavior, "product_group_code"),
                            ItemTrackingCode = XmlTools.GetText(behavior, "item_tracking_code"),
                            ItemNo = XmlTools.GetText(behavior, "item_no"),
                            VariantCode = XmlTools.GetText(behavior, "variant_code"),
                            Description = XmlTools.GetText(behavior, "description"),
                            ScanRequiredBehavior = (ScanRequiredBehavior)XmlTools.GetInt(behavior, "scan_required_behavior"),
                            ScanQuantityBehavior = (ScanQuantityBehavior)XmlTools.GetInt(behavior, "scan_quantity_behavior"),
                            DefaultUnitOfMeasureBehavior = (DefaultUnitOfMeasureBehavior)XmlTools.GetInt(behavior, "default_uom_behavior"),
                            ManualQuantityBehavior = (ManualQuantityBehavior)XmlTools.GetInt(behavior, "manual_quantity_behavior"),
                            QuantityValidationBehavior = (QuantityValidationBehavior)XmlTools.GetInt(behavior, "quantity_validation"),
                            QuantityExtensionCode = XmlTools.GetText(behavior, "qty_ext_code"),
                            Rank = 0
                        };

                        // The weights 1, 3, 5 and 10 make an item-number rule outrank any mix of
                        // the others, since 1+3+5=9. Example: a rule with category "FOOD" and
                        // variant "V" ranks 8.
                        if (!string.IsNullOrEmpty(scanBehavior.ItemTrackingCode))
                            scanBehavior.Rank += 1;
                        if (!string.IsNullOrEmpty(scanBehavior.ItemCategoryCode))
                            scanBehavior.Rank += 3;
                        if (!string.IsNullOrEmpty(scanBehavior.VariantCode))
                            scanBehavior.Rank += 5;
                        if (!string.IsNullOrEmpty(scanBehavior.ItemNo))
                            scanBehavior.Rank += 10;

                        _scanBehaviors.Add(scanBehavior);
                    }
                }


                // Descendants searches every depth, unlike the direct-child reads above.
                foreach (XElement templateNode in DeviceConfigDoc.Descendants("FINDLINETEMPLATE"))
                {
                    FindLineBehaviorHeader flbHeader = new FindLineBehaviorHeader();
                    XElement headerNode = XmlTools.SelectSingleNode(templateNode, "FINDLINETEMPLATEHEADER");
                    
                    flbHeader.ApplicationScreen = XmlTools.GetText(headerNode, "APPLICATION_CODE");
                    flbHeader.IgnoreBins = CommonFunctions.GetBool(XmlTools.GetText(headerNode, "IGNORE_BINS"));
                    flbHeader.ConsiderQuantity = CommonFunctions.GetBool(XmlTools.GetText(headerNode, "CONSIDER_QUANTITY"));

                    flbHeader.TemplateLines = new List<FindLineBehaviorLine>();

                    foreach(XElement lineNode in templateNode.Descendants("FINDLINETEMPLATELINE"))
                    {
                        FindLineBehaviorLine fblLine = new FindLineBehaviorLine
                        {
                            MatchItemNumber = CommonFunctions.GetBool(XmlTools.GetText(lineNode, "FIND_ITEM")),
                            MatchVariantCode = CommonFunctions.GetBool(XmlTools.GetText(lineNode, "FIND_VARIANT")),
                            MatchLotNumber = CommonFunctions.GetBool(XmlTools.GetText(lineNode, "FIND_LOT")),
                            MatchSerialNumber = CommonFunctions.GetBool(XmlTools.GetText(lineNode, "FIND_SERIAL")),
                            MatchUnitOfMeasure = CommonFunctions.GetBool(XmlTools.GetText(lineNode, "FIND_UOM")),
                            MatchBinCode = CommonFunctions.GetBool(XmlTools.GetText(lineNode, "FIND_BIN")),
                            MatchShelfNumber = CommonFunctions.GetBool(XmlTools.GetText(lineNode, "FIND_SHELF")),
                            MatchExpiryDate = CommonFunctions.GetBool(XmlTools.GetText(lineNode, "FIND_EXPIRY"))
                        };

                        flbHeader.TemplateLines.Add(fblLine);
                    }

                    _findLineBehaviors.Add(flbHeader);
                }

                // Runs only when the document has a root, after all options and behaviours are
                // loaded.
                UpdateServerCulture(DeviceConfigDoc);
            }
            
        }

        /// <summary>
        /// Example: "en-US" gives the short pattern "M/d/yyyy", which is added. Upper-casing gives
        /// "M/d/YYYY", and replacing YYYY adds "M/d/yy". A pattern like "dd.MM.yy" instead adds
        /// "dd.MM.yyyy". An unknown culture name makes the CultureInfo constructor throw
        /// CultureNotFoundException.
        /// </summary>
        private void UpdateServerCulture(XDocument configDoc)
        {
            //<CULTURE>
            //  <CULTURE_NAME>en-US</CULTURE_NAME>
            //</CULTURE>
            XElement xCulture =  XmlTools.SelectSingleNode(configDoc, "CULTURE");
            if (xCulture != null)
            {
                XElement xCultureName = XmlTools.SelectSingleNode(xCulture, "CULTURE_NAME");
                if (xCultureName != null)
                {
                    CachedNAVServerCulture = new CultureInfo(xCultureName.Value);
                    string format = CachedNAVServerCulture.DateTimeFormat.ShortDatePattern;
                    NAVDateFormats.Add(format);
                    // Upper-casing the year letters lets the four-digit check run first without
                    // "yy" also matching inside "yyyy" after the replacement.
                    format = format.Replace("y", "Y");

                    if (format.Contains("YYYY"))
                    {
                        NAVDateFormats.Add(format.Replace("YYYY", "yy"));
                    }
                    else if (format.Contains("YY"))
                    {
                        NAVDateFormats.Add(format.Replace("YY", "yyyy"));
                    }
                }

                // Runs whenever CULTURE exists, even without CULTURE_NAME.
                MinDateAsString = MinDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
            }
        }

        /// <summary>
        /// A parameter is applied only when the barcode has it; for the first four, even an empty
        /// string counts. An unparsable login_mode becomes LoginMode -1, which is not None and not
        /// User, so credentials go to the Windows fields. Returns whether a reload parameter
        /// exists, whatever its value.
        /// </summary>
        public bool ApplyConfigBarcode(ConfigurationBarcode configBarcode, IFileManagement fileManager)
        {
            string configID = configBarcode.GetConfigParam("config_id");
            if (configID != null) this.ConfigID = configID;

            string company = configBarcode.GetConfigParam("company");
            if (company != null) this.CompanyName = company;

            string webService = configBarcode.GetConfigParam("webservice");
            if(webService != null) this.WebService  = webService;

            string loginMode = configBarcode.GetConfigParam("login_mode");
            if(loginMode != null) this.LoginMethod = (LoginMode)CommonFunctions.GetInt(loginMode, -1);

            // Reads the mode after the update above, so a barcode without login_mode uses the mode
            // already stored.
            if (this.LoginMethod != LoginMode.None)
            {
                string defaultDomain = configBarcode.GetConfigParam("default_domain");
                if (!string.IsNullOrEmpty(defaultDomain))
                {
                    if (this.LoginMethod == LoginMode.User)
                        this.DefaultUserDomain = defaultDomain;
                    else
                        this.DefaultWindowsDomain = defaultDomain;
                }

                string defaultUser = configBarcode.GetConfigParam("default_user");
                if (!string.IsNullOrEmpty(defaultUser))
                {
                    if (this.LoginMethod == LoginMode.User)
                        this.DefaultUserName = defaultUser;
                    else
                        this.DefaultWindowsName = defaultUser;
                }

                string defaultPassword = configBarcode.GetConfigParam("default_password");
                if (!string.IsNullOrEmpty(defaultPassword))
                {
                    if (this.LoginMethod == LoginMode.User)
                        this.DefaultUserPassword = defaultPassword;
                    else
                        this.DefaultWindowsPassword = defaultPassword;
                }
            }

            // Saves every setting, not only the ones this barcode changed.
            SaveDeviceConfigFile(fileManager);

            return (configBarcode.GetConfigParam("reload") != null);
        }
    }
}
