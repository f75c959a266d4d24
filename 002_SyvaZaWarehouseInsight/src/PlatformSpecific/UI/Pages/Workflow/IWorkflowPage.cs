/*
 * Declares what workflow logic needs from a page. It covers reading, copying and clearing the
 * page, header and line context dictionaries, and reading the selected line's bin, item, lot,
 * serial and variant. It also covers loading and updating the data set by event ID, and setting
 * display, status, title and scan state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
	public interface IWorkflowPage
	{
		void AddHeaderLabel(string caption, string value, bool forceColon);
		void ClearHeaderContextFromPageContext();
		void ClearLineContextFromPageContext();
		Task ClosePage();
		void ConfigureLineFields(CommonLineFields lineFields);
		void CopyLineContextToPageContext();
		void CopyContext(Dictionary<string, object> context);
		void CopyHeaderContextToPageContext();
		Dictionary<string, object> CopyPageContext();
		/// <summary>
		/// FindAnyLine searches a named column for a value. FindMatchingLine takes no arguments, so
		/// its criteria must come from the implementation's own state.
		/// </summary>
		Task<bool> FindAnyLine(string columnToFind, string searchValue);
		Task<bool> FindMatchingLine();
		WfPageController GetController();
		Dictionary<string, object> GetHeaderContext();
		int GetLineNumber();
		List<LPRequiredLine> GetLPAssignableLines(string toteSourceNumber);
		INavigation GetNavigation();
		ContentPage GetPage();
		Dictionary<string, object> GetPageContext();
		Task<QuantityDialogDetail> GetQuantityDialogDetails(EventBehavior eventbehavior, StartFromOption startingFrom);
		string GetSelectedBinCode();
		string GetSelectedItemNumber();
		Dictionary<string, object> GetSelectedLineContext();
		string GetSelectedLotNumber();
		string GetSelectedSerialNumber();
		string GetSelectedVariantCode();
		bool HasTextOnlyBarcodeBlock();
		void HideActivityIndicator();
		bool IsDisposed();
		bool IsLineSelected();
		/// <summary>
		/// LoadDataSetAsync and UpdateDataSetAsync have the same signature, an event ID in and an
		/// int out, so only the name tells them apart.
		/// </summary>
		Task<int> LoadDataSetAsync(int eventID);
		void OnStartLicensePlate();
		void OnStopLicensePlate();
		void ScanBarcode(string barcode);
		void SetCurrentBehavior(EventBehavior behavior);
		void SetDisplayMode(DisplayModeType mode, bool autoAdvance, bool allowFindLine);
		Task SetHideCompletedAsync(bool hideCompleted);
		void SetLastBarcodeScanned(SyvaZa.WarehouseInsight.Portable.Barcodes.Barcode barcode);
		/// <summary>
		/// SetLineScanned and WasLineScanned take the same line number, one to mark a line's scan
		/// state and one to test it.
		/// </summary>
		void SetLineScanned(int lineNumber);
		void SetShowRemaining(ShowRemainingMode mode);
		void SetStatusBarText(string text);
		void SetTitle(string text);
		Task ShowActivityIndicatorAsync();
		void ShowSearchControl(bool visible);
		Task<int> UpdateDataSetAsync(int eventID);
		bool WasLineScanned(int lineNumber);
		void SetListenForScans(bool listen);
	}
}
