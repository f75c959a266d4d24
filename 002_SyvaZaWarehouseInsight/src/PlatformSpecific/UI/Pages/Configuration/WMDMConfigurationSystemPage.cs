/*
 * The System settings page: three WMDMEntry fields for configuration ID, web service and company
 * name, each filled from ConfigManager.Instance. IsSaveRequired compares each field with the
 * stored value. Save writes the three texts back to ConfigManager and saves the device
 * configuration file through FileManager. Errors in the constructor and in Save go to the shared
 * error handler.
 */
using System;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;

using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration
{
    public class WMDMConfigurationSystemPage : ConfigurationPageBase
    {
        protected WMDMConfigurationPage _page;

        protected WMDMEntry EntryConfigID;
        protected WMDMEntry EntryWebService;
	    protected WMDMEntry EntryNavCompany;

	    public WMDMConfigurationSystemPage (WMDMConfigurationPage page)
		{ 
			try
            {
                // The owning configuration page is kept in _page.
                _page = page;

                Title = TranslationManager.Instance.GetTranslation("config_mi_system");

                // Called first because the controls below are added to StackLayoutContent.
                this.InitializeContent();
                ConfigManager config = ConfigManager.Instance;

                // Each field is added after its translated WMDMLabel, so the label appears above
                // the field.
                StackLayoutContent.Padding = new Thickness(5, 0);
                StackLayoutContent.Children.Add(new WMDMLabel() { Text = TranslationManager.Instance.GetTranslation("config_system_device_code") });
                // Font size and keyboard repeat WMDMEntry's own constructor defaults.
                EntryConfigID = new WMDMEntry()
                {
                    Text = config.ConfigID,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                    Keyboard = Keyboard.Create(KeyboardFlags.None)
                };
                StackLayoutContent.Children.Add(EntryConfigID);

                StackLayoutContent.Children.Add(new WMDMLabel() { Text = TranslationManager.Instance.GetTranslation("config_system_webservice") });
                EntryWebService = new WMDMEntry()
                {
                    Text = config.WebService,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                    Keyboard = Keyboard.Create(KeyboardFlags.None)
                };
                StackLayoutContent.Children.Add(EntryWebService);

                StackLayoutContent.Children.Add(new WMDMLabel() { Text = TranslationManager.Instance.GetTranslation("config_system_company") });
                EntryNavCompany = new WMDMEntry()
                {
                    Text = config.CompanyName,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                    Keyboard = Keyboard.Create(KeyboardFlags.None)
                };
                StackLayoutContent.Children.Add(EntryNavCompany);
            }
            catch(Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, nameof(WMDMConfigurationSystemPage), ex, true);
            }
        }

        public override void Save()
        {
            try
            {
                // Update the Object
                ConfigManager config = ConfigManager.Instance;
                // All three values are copied into the shared ConfigManager before the file is
                // written, so the file receives the values from these fields.
                config.ConfigID = EntryConfigID.Text;
                config.WebService = EntryWebService.Text;
                config.CompanyName = EntryNavCompany.Text;

                // Save the Config!
                config.SaveDeviceConfigFile(FileManager.Instance);
            }
            catch(Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, nameof(WMDMConfigurationSystemPage), ex, true);
            }
        }

        /// <summary>
        /// Uses string equality, so a null stored value and an empty field count as different and
        /// report that a save is needed.
        /// </summary>
        public override bool IsSaveRequired()
        {
            ConfigManager config = ConfigManager.Instance;
            if (config.ConfigID != EntryConfigID.Text)
                return true;
            
            if (config.WebService != EntryWebService.Text)
                return true;
            
            if (config.CompanyName != EntryNavCompany.Text)
                return true;

            return false;
        }
    }
}
