/*
 * Declares control of a camera scanner overlay: showing or hiding it, requesting permissions, and
 * checking whether permission is granted.
 */
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.CustomControls;
using SyvaZa.WarehouseInsight.Portable.Database;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.Helpers;
using SyvaZa.WarehouseInsight.Portable.Settings;
using SyvaZa.WarehouseInsight.Portable.UI.Pages.LP;
using SyvaZa.WarehouseInsight.Portable.UI.Pages.Workflow;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.Portable
{
	public interface ICameraScannerOverlay
	{
		void SetOverlayVisible(bool visible);
		void RequestPermissions();
		/// <summary>
		/// Returns a synchronous bool, while RequestPermissions returns nothing.
		/// </summary>
		bool IsPermissionGranted();
	}
}
