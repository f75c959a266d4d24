/*
 * Collects string constants used as parameter and context key names, plus a few format strings and
 * a log file name. Most values are lowercase with underscores, but the item tracking group holds
 * spaced phrases and the form group uses a dot prefix. Each value is matched as exact text
 * wherever it is used. As a const it is compiled into callers, so a changed value needs every
 * dependent assembly rebuilt. Several constants share the same value under different names.
 */
using System;

namespace SyvaZa.WarehouseInsight.Portable
{
	public static class NavParameters
	{
		/// <summary>
		/// Same text as Config_Company below, so either name reaches the same key.
		/// </summary>
		public const string CompanyName = "company";
		public const string ConfigID = "config_id";
		/// <summary>
		/// Same text as Config_WebService.
		/// </summary>
		public const string WebService = "webservice";
		public const string DeviceCulture = "device_culture";
		/// <summary>
		/// Same text as Config_Login_Mode.
		/// </summary>
		public const string LoginMode = "login_mode";
		public const string DefaultUserName = "default_user_name";
		/// <summary>
		/// User and Windows defaults come as name, password and domain triples, each with its own
		/// key text.
		/// </summary>
		public const string DefaultUserPassword = "default_user_password";
		public const string DefaultUserDomain = "default_user_domain";
		public const string DefaultWindowsName = "default_windows_name";
		public const string DefaultWindowsPassword = "default_windows_password";
		public const string DefaultWindowsDomain = "default_windows_domain";
		public const string ConfigPassword = "config_password";
		public const string SendPassword = "send_pw";
		public const string UserName = "user_name";
		public const string Password = "password";
		/// <summary>
		/// Device identity keys for the addresses, unique GUID, device ID and operating system.
		/// </summary>
		public const string IPAddress = "ip_address";
		public const string MacAddress = "mac_address";
		public const string UniqueGUID = "unique_guid";
		public const string DeviceID = "device_id";
		public const string OperatingSystem = "operating_system";
		/// <summary>
		/// LocationCode and LocationCodeAlt are different texts, so a lookup under one does not
		/// find a value stored under the other.
		/// </summary>
		public const string LocationCode = "loc_code";
		public const string LocationCodeAlt = "location";
		public const string TempLocationCode = "temp_loc_code";
		public const string Workflow = "workflow";
		public const string DecimalFormat = "decimal_format";
		public const string DoubleFormat = "double_format";
		public const string AllowDecimals = "allow_decimals";
		public const string ForceBinPrefix = "force_bin_prefix";
		/// <summary>
		/// The name and the text order differ here: MaxLogSize holds log_max_size.
		/// </summary>
		public const string MaxLogSize = "log_max_size";
		public const string LogFormat = "log_format";
		public const string MasterBehavior = "master_behavior";
		public const string DefaultLabelSize = "default_label_size";
		public const string GridHeaderFontSize = "grid_header_font_size";
		public const string GridCellFontSize = "grid_cell_font_size";
		public const string DecimalPlaces = "decimal_places";
		/// <summary>
		/// Scanner input keys: wedge kind, keystroke interval, prefix, suffix, the three Android
		/// intent fields, and the camera scanner switch.
		/// </summary>
		public const string BarcodeWedge = "barcode_wedge";
		public const string BarcodeKeystrokeInterval = "barcode_keystroke_interval";
		public const string BarcodePrefix = "barcode_prefix";
		public const string BarcodeSuffix = "barcode_suffix";
		public const string AndroidIntentAction = "android_intent_action";
		public const string AndroidIntentCategory = "android_intent_category";
		public const string AndroidIntentBarcodeString = "android_intent_barcode_string";
		public const string UseCameraScanner = "use_camera_scanner";

		/// <summary>
		/// One key per barcode format, all sharing the barcode_format_ prefix.
		/// </summary>
		public const string BCFormatAztec = "barcode_format_aztec";
		public const string BCFormatCodabar = "barcode_format_codabar";
		public const string BCFormatCode39 = "barcode_format_code39";
		public const string BCFormatCode93 = "barcode_format_code93";
		public const string BCFormatCode128 = "barcode_format_code128";
		public const string BCFormatDataMatrix = "barcode_format_datamatrix";
		public const string BCFormatEan8 = "barcode_format_ean8";
		public const string BCFormatEan13 = "barcode_format_ean13";
		public const string BCFormatItf = "barcode_format_itf";
		public const string BCFormatMaxiCode = "barcode_format_maxicode";
		public const string BCFormatPdf417 = "barcode_format_pdf417";
		public const string BCFormatQRCode = "barcode_format_qrcode";
		public const string BCFormatRss14 = "barcode_format_rss14";
		public const string BCFormatRssExpanded = "barcode_format_rssexpanded";
		public const string BCFormatUpcA = "barcode_format_upca";
		public const string BCFormatUpcE = "barcode_format_upce";
		public const string BCFormatUpcEanExtension = "barcode_format_";
		public const string BCFormatMsi = "barcode_format_msi";
		public const string BCFormatPlessey = "barcode_format_plessey";
		public const string BCFormatImb = "barcode_format_imb";

		public const string ShowAnimations = "show_animations";

		/// <summary>
		/// Short keys in the set record value group, for table, view, expected record count and
		/// field.
		/// </summary>
		public const string SetRecordValueSetTable = "settable";
		public const string SetRecordValueSetView = "setview";
		public const string SetRecordValueExpectedRecords = "setexprec";
		public const string SetRecordValueSetField = "setfld";

		public const string ActionResult = "action_result";
		/// <summary>
		/// A composite format built at compile time from ActionResult; string.Format with 12 gives
		/// action_result.12.
		/// </summary>
		public const string ActionResultChooseTable = ActionResult + ".{0}";
		public const string SignatureName = "signature_name";
		public const string DialogResult = "dialog_result";
		public const string Selection = "selection";
		public const string SelectionText = "selection_text";
		/// <summary>
		/// Two date keys, one universal and one RFC 1123 form, kept under separate names.
		/// </summary>
		public const string DateUniversal = "date_universal";
		public const string DateRFC = "date_rfc1123";
		public const string Logo = "logo";
		public const string LogoHeight = "logo_height";
		public const string NewDocumentScanned = "newdocumentscanned";
		/// <summary>
		/// The name and value differ: ContextRowCount is stored under lastrowcount.
		/// </summary>
		public const string ContextRowCount = "lastrowcount";

		/// <summary>
		/// Short lowercase keys without underscores (wfversion, loglevel, lookupformat,
		/// getfilename, imageblob) sit beside underscored ones, so each must be copied exactly as
		/// written. MyBlob keeps a capital B.
		/// </summary>
		public const string WorkflowVersionAttribute = "wfversion";
		public const string Barcode = "barcode";
		public const string LogLevel = "loglevel";
		public const string TableId = "table_id";
		public const string TableFilter = "table_filter";
		public const string TableFields = "table_fields";
		public const string LookupBarcodeFormat = "lookupformat";
		public const string GetFileName = "getfilename";
		public const string ImageBlob = "imageblob";
		public const string MyBlob = "myBlob";
		public const string DisplayTime = "displaytime";

		public const string Enabled = "enabled";
		public const string DisplayItemPicture = "display_item_picture";
		public const string PictureDisplayTime = "picture_display_time";
		public const string ScreenWidth = "screen_width";
		public const string ScreenHeight = "screen_height";

		/// <summary>
		/// The text of the tracking lines column key is reservation_entries, which does not repeat
		/// its name.
		/// </summary>
		public const string Found = "found";
		public const string ItemTrackingLinesColumn = "reservation_entries";

		/// <summary>
		/// Item identity keys; the unit of measure is stored as uom and expiry as exp_date.
		/// </summary>
		public const string ItemNumber = "item_number";
		public const string VariantCode = "variant_code";
		public const string LotNumber = "lot_number";
		public const string SerialNumber = "serial_number";
		public const string UnitOfMeasure = "uom";
		public const string ExpiryDate = "exp_date";

		/// <summary>
		/// Keys with a form. prefix followed by a PascalCase field name.
		/// </summary>
		public const string EnterQty_VariantCode = "form.VariantCode";
		public const string EnterQty_LotNumber = "form.LotNumber";
		public const string EnterQty_SerialNumber = "form.SerialNumber";
		public const string EnterQty_QtyUserUOM = "form.QuantityUserUOM";
		public const string EnterQty_QtyLineUOM = "form.QuantityLineUOM";
		public const string EnterQty_TotalQtyLineUOM = "form.TotalQuantityLineUOM";
		public const string EnterQty_UOM = "form.UnitOfMeasure";
		public const string EnterQty_NumberOfLabels = "form.NumberOfLabels";
		public const string EnterQty_ExpiryDate = "form.ExpiryDate";
		
		#region "ItemTrackingCode"
		/// <summary>
		/// These values are spaced phrases that contain '_ ' sequences and are matched character
		/// for character, so spacing and underscores must stay exactly as written.
		/// </summary>
		public const string ItemTrackingCode = "Item Tracking Code";

		/// <summary>
		/// The lot keys run Specific, then Info, then inbound and outbound pairs for each area.
		/// </summary>
		public const string LN_Specific_Tracking = "Lot Specific Tracking";
		public const string LN_Info_In_Must_Exist = "Lot Info_ Inbound Must Exist";
		public const string LN_Info_Out_Must_Exist = "Lot Info_ Outbound Must Exist";

		public const string LN_Purch_In_Tracking = "Lot Purchase Inbound Tracking";
		public const string LN_Purch_Out_Tracking = "Lot Purchase Outbound Tracking";

		public const string LN_Sales_In_Tracking = "Lot Sales Inbound Tracking";
		public const string LN_Sales_Out_Tracking = "Lot Sales Outbound Tracking";

		public const string LN_Pos_Adj_In_Tracking = "Lot Pos_ Adjmt_ Inb_ Tracking";
		public const string LN_Pos_Adj_Out_Tracking = "Lot Pos_ Adjmt_ Outb_ Tracking";

		public const string LN_Neg_Adj_In_Tracking = "Lot Neg_ Adjmt_ Inb_ Tracking";
		public const string LN_Neg_Adj_Out_Tracking = "Lot Neg_ Adjmt_ Outb_ Tracking";

		public const string LN_Mfg_In_Tracking = "Lot Manuf_ Inbound Tracking";
		public const string LN_Mfg_Out_Tracking = "Lot Manuf_ Outbound Tracking";

		public const string LN_Warehouse_Tracking = "Lot Warehouse Tracking";

		public const string LN_Transfer_Tracking = "Lot Transfer Tracking";

		/// <summary>
		/// The names and values differ here: LN_IsAnyInTracked holds IsAnyLotInTracked and
		/// LN_IsAnyOutTracked holds IsAnyLotOutTracked.
		/// </summary>
		public const string LN_IsAnyLotTracked = "IsAnyLotTracked";
		public const string LN_IsAnyInTracked = "IsAnyLotInTracked";
		public const string LN_IsAnyOutTracked = "IsAnyLotOutTracked";

		/// <summary>
		/// The serial number keys mirror the lot keys, with an SN prefix in both name and value.
		/// </summary>
		public const string SN_Specific_Tracking = "SN Specific Tracking";

		public const string SN_Info_In_Must_Exist = "SN Info_ Inbound Must Exist";
		public const string SN_Info_Out_Must_Exist = "SN Info_ Outbound Must Exist";

		public const string SN_Purch_In_Tracking = "SN Purchase Inbound Tracking";
		public const string SN_Purch_Out_Tracking = "SN Purchase Outbound Tracking";

		public const string SN_Sales_In_Tracking = "SN Sales Inbound Tracking";
		public const string SN_Sales_Out_Tracking = "SN Sales Outbound Tracking";

		public const string SN_Pos_Adj_In_Tracking = "SN Pos_ Adjmt_ Inb_ Tracking";
		public const string SN_Pos_Adj_Out_Tracking = "SN Pos_ Adjmt_ Outb_ Tracking";

		public const string SN_Neg_Adj_In_Tracking = "SN Neg_ Adjmt_ Inb_ Tracking";
		public const string SN_Neg_Adj_Out_Tracking = "SN Neg_ Adjmt_ Outb_ Tracking";

		public const string SN_Mfg_In_Tracking = "SN Manuf_ Inbound Tracking";
		public const string SN_Mfg_Out_Tracking = "SN Manuf_ Outbound Tracking";

		public const string SN_Warehouse_Tracking = "SN Warehouse Tracking";

		public const string SN_Transfer_Tracking = "SN Transfer Tracking";

		/// <summary>
		/// The assembly pairs for serial and lot are grouped together after transfer instead of
		/// sitting in their own blocks.
		/// </summary>
		public const string SN_Assembly_In_Tracking = "SN Assembly Inbound Tracking";
		public const string SN_Assembly_Out_Tracking = "SN Assembly Outbound Tracking";

		public const string LN_Assembly_In_Tracking = "Lot Assembly Inbound Tracking";
		public const string LN_Assembly_Out_Tracking = "Lot Assembly Outbound Tracking";

		/// <summary>
		/// As with lots, the names are shortened: SN_IsAnyInTracked holds IsAnySerialInTracked.
		/// </summary>
		public const string SN_IsAnySerialTracked = "IsAnySerialTracked";
		public const string SN_IsAnyInTracked = "IsAnySerialInTracked";
		public const string SN_IsAnyOutTracked = "IsAnySerialOutTracked";
		#endregion

		public const string LicensePlateNo = "lp_number";
		/// <summary>
		/// The text update_action drops the LP. The constant shares its name with the
		/// LPUpdateAction enum, so inside this class the simple name refers to this string.
		/// </summary>
		public const string LPUpdateAction = "update_action";
		public const string BinCode = "bin_code";
		public const string SearchFilter = "filter";

		public const string ImageFileName = "image_file_name";

		public const string FormID = "form_id";
		public const string SourceEventID = "source_event";

		/// <summary>
		/// Keys for the item and bin inquiry app settings.
		/// </summary>
		public const string ItemInquiryApp = "item_inq_app";
		public const string BinInquiryApp = "bin_inq_app";

		//webservice call static parameters
		public const string Config_Company = "company";
		/// <summary>
		/// Same text as WebService above.
		/// </summary>
		public const string Config_WebService = "webservice";
		public const string Config_Soap = "navsoap";
		/// <summary>
		/// Same text as LoginMode above.
		/// </summary>
		public const string Config_Login_Mode = "login_mode";
		/// <summary>
		/// The texts default_domain, default_user and default_password differ from the
		/// default_user_* keys above, so the two groups do not collide.
		/// </summary>
		public const string Config_Default_Domain = "default_domain";
		public const string Config_Default_User = "default_user";
		public const string Config_Default_Password = "default_password";
		public const string Config_Reload = "reload";

		public const string OfflineEntryCount = "count";
		/// <summary>
		/// A two-placeholder format; string.Format with 3 and 1 gives entry_3_1.
		/// </summary>
		public const string OfflineEntry = "entry_{0}_{1}";

		public const string ReservationEntryNumber = "reservation_entry_number";

		/// <summary>
		/// A file name with an extension, not a parameter key.
		/// </summary>
		public const string LogFileName = "WMDMLog.txt";
	}
}
