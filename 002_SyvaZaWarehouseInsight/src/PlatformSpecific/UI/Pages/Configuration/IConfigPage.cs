/*
 * Declares the contract for configuration pages: a Save action and an IsSaveRequired check that a
 * caller can test before saving.
 */
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.CustomControls;
using SyvaZa.WarehouseInsight.Portable.Settings;
using DevExpress.Mobile.DataGrid.Theme;
using SyvaZa.WarehouseInsight.Portable.Enums;
using DevExpress.Mobile.DataGrid;
using DevExpress.Mobile.DataGrid.Columns;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration
{
	internal interface IConfigPage
	{
		void Save();
		bool IsSaveRequired();
	}
}
