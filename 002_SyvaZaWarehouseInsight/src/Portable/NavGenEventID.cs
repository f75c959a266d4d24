/*
 * Holds the integer event IDs that identify each server operation, grouped by the prefix in each
 * constant's name.
 */
namespace SyvaZa.WarehouseInsight.Portable
{
	/// <summary>
	/// Because these are const, each value is copied into calling code at compile time, so changing
	/// one means rebuilding every assembly that uses it.
	/// </summary>
	public static class NavGenEventID
	{
		/// <summary>
		/// The whole list is in ascending numeric order, which makes a duplicate easy to spot when
		/// adding an ID. Values must stay unique, or two operations could not be told apart
		/// wherever IDs are compared.
		/// </summary>
		public const int WMDMMiscMgmt_testConnection = 5;
		public const int WMDMMiscMgmt_validateLogin = 10;
		public const int WMDMMiscMgmt_getVersionInfo = 20;
		public const int WMDMMiscMgmt_getLatestVersion = 21;
		public const int WMDMMiscMgmt_getLotQtyByUOM = 101;
		public const int WMDMMiscMgmt_getItemBinQtyByUOM = 102;
		public const int WMDMMiscMgmt_genericTableLookup = 412;
		public const int WMDMMiscMgmt_isBinValid = 500;
		public const int WMDMMiscMgmt_getDeviceConfig = 600;
		public const int WMDMMiscMgmt_getLocationConfig = 601;
		public const int WMDMMiscMgmt_decodeItemBarcode = 700;
		public const int WMDMMiscMgmt_getItemDetails = 702;
		public const int WMDMMiscMgmt_getLotInfo = 703;
		public const int WMDMMiscMgmt_getSerialInfo = 704;
		public const int WMDMMiscMgmt_createLotNumber = 801;
		public const int WMDMMiscMgmt_createSerialNumber = 802;
		public const int WMDMMiscMgmt_setRecordValue = 920;
		public const int WMDMMiscMgmt_convertUnitOfMeasure = 960;
		public const int WMDMMiscMgmt_getItemTrackingCodes = 962;
		public const int WMDMMiscMgmt_getTranslations = 972;
		public const int WMDMMiscMgmt_getIcons = 973;
		public const int WMDMMiscMgmt_getQuantityExtensions = 974;
		public const int WMDMMiscMgmt_getOfflineApplications = 975;
		/// <summary>
		/// From here on the constants use other name prefixes and much larger values, still in
		/// ascending order.
		/// </summary>
		public const int WMDMInvInquiryMgmt_getItemPicture = 10011;
		public const int WMDMMenuMgmt_generateMenu = 80000;
		public const int LicensePlateMgmt_getLicensePlate = 95001;
		public const int LicensePlateMgmt_getDocList = 95007;
		public const int WMDMWorkflowManagement_getWorkflowBlob = 96001;
		public const int WMDMWorkflowManagement_getEventOverrides = 96003;
	}
}
