/*
 * Builds the login tab of the configuration screen: a picker for the login method and a button
 * that clears stored credentials. The picker's three translated options map by index to
 * ConfigManager.LoginMode. Save casts the selected index and writes it to ConfigManager.Instance
 * before saving the device config file, and IsSaveRequired compares that one value. The clear
 * button acts at once through UserManager and is not part of Save.
 */
using System;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using SyvaZa.WarehouseInsight.Portable;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration
{
    public class WMDMConfigurationLoginPage : ConfigurationPageBase
    {
        #region Fields
        protected WMDMConfigurationPage _page;

        protected Picker EntryLoginMethod;
        protected WMDMEntry EntryDefaultUsername;
        protected WMDMEntry EntryDefaultPassword;
        protected WMDMEntry EntryDefaultDomain;
        protected Size screenSize;
        #endregion

        #region Properties

        public string Username { get { return EntryDefaultUsername.Text; } }
        public string Password { get { return EntryDefaultPassword.Text; } }

        #endregion

        #region Public Functions

        public WMDMConfigurationLoginPage(WMDMConfigurationPage page)
        {
            // Errors while building are shown on this page instead of being thrown to the caller.
            try
            {
                _page = page;
                Title = TranslationManager.Instance.GetTranslation("config_mi_logins");
                screenSize = DependencyService.Get<IPlatformSpecificCommonFunctions>().GetScreenSize();
                InitializeContent();
                var cm = ConfigManager.Instance;
                StackLayoutContent.Padding = new Thickness(5, 0);

                StackLayoutContent.Children.Add(new WMDMLabel()
                {
                    Text = TranslationManager.Instance.GetTranslation("config_login_method"),
                });

                EntryLoginMethod = new Picker()
                {
                    Title = TranslationManager.Instance.GetTranslation("config_login_method"),
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                };
                // Option order must follow ConfigManager.LoginMode numbering, because Save stores
                // (LoginMode)SelectedIndex; choosing option2 (index 1) saves LoginMode value 1.
                EntryLoginMethod.Items.Add(TranslationManager.Instance.GetTranslation("config_login_method_option1"));
                EntryLoginMethod.Items.Add(TranslationManager.Instance.GetTranslation("config_login_method_option2"));
                EntryLoginMethod.Items.Add(TranslationManager.Instance.GetTranslation("config_login_method_option3"));
                // Starts on the first option; after the picker is added, the stored method
                // replaces this selection just below.
                EntryLoginMethod.SelectedIndex = 0;

                StackLayoutContent.Children.Add(EntryLoginMethod);

                // Turns the stored LoginMode into its integer through text and back: for LoginMode
                // value 2, i is "2" and x is 2, which becomes the selected index.
                var i = Convert.ToString((int)cm.LoginMethod);
                var x = i == string.Empty ? 0 : int.Parse(i);
                EntryLoginMethod.SelectedIndex = x;

                CreateClearCacheButton();
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WMDMConfigurationLoginPage", ex);
            }
        }

        void CreateClearCacheButton()
        {
            Button _btnLogin = new Button()
            {
                Text = TranslationManager.Instance.GetTranslation("config_login_clear_credentials"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = UI.Effects.ColorCollections.ButtonBG,
            };
            // Calls DeleteCredentialsFromConfig once with true and once with false, so a single
            // tap covers both. The user gets no confirmation, and no Save is needed for it to take
            // effect.
            _btnLogin.Clicked += async (sender, e) =>
            {
                UserManager.DeleteCredentialsFromConfig(true);
                UserManager.DeleteCredentialsFromConfig(false);
            };
            StackLayoutContent.Children.Add(_btnLogin);
        }

        public override void Save()
        {
            try
            {
                var cm = ConfigManager.Instance;
                cm.LoginMethod = (ConfigManager.LoginMode)EntryLoginMethod.SelectedIndex;
                cm.SaveDeviceConfigFile(Connections.FileManager.Instance);
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WMDMConfigurationLoginPage", ex);
            }
        }

        /// <summary>
        /// Checks only the login method, matching Save, which writes nothing else.
        /// </summary>
        public override bool IsSaveRequired()
        {
            if ((int)ConfigManager.Instance.LoginMethod != EntryLoginMethod.SelectedIndex) return true;
            
            return false;
        }

        #endregion
    }
}
