/*
 * Holds the enumerations shared by the workflow, scanning, quantity, license plate and menu code.
 * Most use default numbering from zero, so their integer values follow declaration order and
 * inserting a member shifts every later one. A few fix their values explicitly.
 */
namespace SyvaZa.WarehouseInsight.Portable.Enums
{
	public enum BarcodeType
	{
		TransferOrder,
		AssemblyOrder,
		Badge,
		Bin,
		Configuration,
		InventoryCountSheet,
		InventoryCountTag,
		LicensePlate,
		LicensePlateTemplate,
		Location,
		ProductionOrder,
		PurchaseOrder,
		SalesOrder,
		Text,
		WarehouseActivity,
		WarehouseReceipt,
		WarehouseShipment
	}

	public enum BarcodeWedgeType
	{
		AndroindIntent,
		KeyboardWithPrefix,
		KeyboardWithTimer,
		HardwareScannerNoInput
	}

	public enum BlankBinBehavior
	{
		Skip,
		Update
	}

	public enum ColumnSortDirection
	{
		None,
		Ascending,
		Descending
	}

	public enum DefaultUnitOfMeasureBehavior
	{
		FromLine,
		FromPutaway,
		FromSales,
		FromBase,
		FromLot,
		FromBarcode
	}

	public enum DialogResult
	{
		None,
		OK,
		Cancel,
		Abort,
		Retry,
		Ignore,
		Yes,
		No
	}

	public enum DisplayModeType
	{
		/// <summary>
		/// Unknown is -1, so GridView is 0 and CardView is 1.
		/// </summary>
		Unknown = -1,
		GridView,
		CardView
	}
	
	public enum EventBehavior
	{
		None,
		ScanItem,
		ScanBin,
		ScanLP,
		ScanDocument,
		ScanTag,
		ScanText,
		ManualChangeQuantity,
		ScanLPTemplate,
		ScanLocation
	}

	public enum FieldDataType
	{
		String,
		Boolean,
		Integer,
		Decimal,
		Date,
		Option
	}

	public enum FieldEditor
	{
		None,
		TextBox,
		ComboBox,
		CheckBox,
		Label
	}

	public enum LPUpdateAction
	{
		/// <summary>
		/// The explicit values 0 to 5 fix each action's number whatever the member order.
		/// </summary>
		NONE = 0,
		MOVE_EXCESS = 1,
		REMOVE_EXCESS = 2,
		REMOVE = 3,
		UNBUILD = 4,
		UpdateSourceDocument = 5
	}

	public enum LicensePLateStatus
	{
		NONE = 0,
		QUARANTINED = 1,
		UNBUILT = 2,
		SHIPPED = 3
	}

	public enum ManualQuantityBehavior
	{
		DefaultToZero,
		DefaultToOne,
		DefaultToRemaining,
		/// <summary>
		/// The values jump: DefaultToZero 0, DefaultToOne 1, DefaultToRemaining 2, then 4, 6, and
		/// DefaultToLotQuantity 7, leaving 3 and 5 unused. These numbers line up with
		/// ScanQuantityBehavior, where 3 and 5 are the barcode and no-dialog options.
		/// </summary>
		DefaultToBinQuantity = 4,
		DefaultToLineQuantity = 6,
		DefaultToLotQuantity
	}

	public enum OverrideEvent
	{
		/// <summary>
		/// FormOpen is 0 and the rest count up from it, ending with Custom at 13.
		/// </summary>
		FormOpen = 0,
		FormClose,
		EnterQty,
		ItemScan,
		BinScan,
		LPScan,
		LPTemplateScan,
		TextScan,
		LocationScan,
		DocumentScan,
		TagScan,
		StartLP,
		StopLP,
		Custom
	}

	public enum QuantityValidationBehavior
	{
		NoLimit,
		PreventExcess,
		Validate,
		PromptandValidate
	}

	public enum ScanOrder
	{
		BinBeforeItem,
		ItemBeforeBin
	}

	public enum ScanQuantityBehavior
	{
		DefaultToZero,
		DefaultToOne,
		DefaultToRemaining,
		DeafultToBarcodeQuantity,
		DefaultToBinQuantity,
		NoDialogDefaultToOne,
		/// <summary>
		/// Setting 6 repeats what implicit numbering already gives after NoDialogDefaultToOne at 5,
		/// so DefaultToLotQuantity is 7, the same as in ManualQuantityBehavior.
		/// </summary>
		DefaultToLineQuantity = 6,
		DefaultToLotQuantity
	}

	public enum ScanRequiredBehavior
	{
		Never,
		Once,
		Always
	}

	public enum ShowRemainingMode
	{
		/// <summary>
		/// None is -1, so Quantity is 0 and LineCount is 1.
		/// </summary>
		None = -1,
		Quantity,
		LineCount
	}

	/// <summary>
	/// Menu action types (started from the "workflow").
	/// </summary>
	public enum StandardMenuAction
	{
		Undefined,
		Close,
		ChangeQuantity,
		CustomQuantity,
		CustomText,
		LicensePlateShow,
		LicensePlateCreate,
		OfflineApplication,
		LookupToBarcode,
		PromptToBarcode,
		BinInquiry,
		ItemInquiry,
		ItemPicture,
		CustomForm,
		LookupList,
		HideCompleted,
		TakePicture,
		ChoosePicture,
		StartModule,
		CustomEvent,
		SwitchTakePlace,
		Search
	}

	public enum StartFromOption
	{
		Existing,
		New,
		Override
	}

	public enum WMDMMenuBehavior
	{
		Default,
		SplitOnLandscape,
		Split,
		Popover,
		SplitOnPortrait
	}

	public enum WMDMNamedSize
	{
		Default,
		Micro,
		Small,
		Medium,
		Large
	}
}
