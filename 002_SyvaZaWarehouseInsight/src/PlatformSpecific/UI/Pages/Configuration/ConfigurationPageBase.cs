/*
 * Configuration pages share this base: each one hides the camera scanner overlay when it appears,
 * and must say whether it has unsaved changes and how to save them. CheckSave asks the user to
 * confirm only when IsSaveRequired is true. It calls Save on Yes and returns whether saving
 * happened, so the caller can decide to reload.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration
{
    public abstract class ConfigurationPageBase : NavPage, IConfigPage
    {
        protected override void OnAppearing()
        {
            var overlay = DependencyService.Get<ICameraScannerOverlay>();
            overlay.SetOverlayVisible(false);

            base.OnAppearing();
        }

        public abstract void Save();
        public abstract bool IsSaveRequired();

        public async Task<bool> CheckSave()
        {
            bool reload = false;
            if (IsSaveRequired()) 
            {
                var tm = TranslationManager.Instance;
                var result = await ConfirmDialog.ShowConfirmDialog(this.Navigation, 
                                                                tm.GetTranslation("dialog_confirm_title"),
                                                                "Save Changes?");
                // Any answer other than Yes, including dismissing the dialog, leaves the changes
                // unsaved and returns false.
                if (result == DialogResult.Yes)
                {
                    Save();
                    reload = true;
                }
            }

            return reload;
        }
    }
}
