/*
 * Builds the logging tab of the configuration screen: a log level picker, maximum log size and log
 * format entries, and buttons that empty or copy the log text file. The constructor calls the
 * Create methods in order, and that order is the order the controls appear in StackLayoutContent.
 * Save writes the three settings back to ConfigManager.Instance and saves the device config file,
 * and IsSaveRequired compares the same three values. The two buttons act at once through
 * ISaveAndLoad and IClipboardService from DependencyService and are not part of Save.
 */
using System;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using SyvaZa.WarehouseInsight.Portable;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration
{
    public class WMDMConfigurationLoggingPage : ConfigurationPageBase
    {
        #region Fields
        protected WMDMConfigurationPage _page;
        Picker LogLevelPicker;
        NumericEntry MaxLogSize;
        WMDMEntry LogFormat;
        #endregion

        #region Public Functions

        public WMDMConfigurationLoggingPage(WMDMConfigurationPage page)
        {
            // An exception while building is caught and shown on this page, so the page still
            // opens but lacks the controls after the failing step.
            try
            {
                _page = page;
                Title = TranslationManager.Instance.GetTranslation("config_mi_logging");                
                InitializeContent();
                var cm = ConfigManager.Instance;
                StackLayoutContent.Padding = new Thickness(5, 0);

                CreateLogLevelEntry();
                CreateLogMaxSizeEntry();
                CreateLogFormatEntry();
                CreateClearLogButton();
                CreateCopyLogButton();

            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WMDMConfigurationBarcodingPage", ex);
            }
        }

        void CreateLogLevelEntry()
        {
            StackLayoutContent.Children.Add(new WMDMLabel()
            {
                Text = TranslationManager.Instance.GetTranslation("config_log_level"),
            });

            LogLevelPicker = new Picker()
            {
                Title = TranslationManager.Instance.GetTranslation("config_log_level"),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            };
            // Items are added from the LogLevel names from Off to Fatal. Save casts the selected
            // index back to ConfigManager.LogLevel, so index 3 ("Info") must equal the integer
            // value of LogLevel.Info.
            LogLevelPicker.Items.Add(ConfigManager.LogLevel.Off.ToString());
            LogLevelPicker.Items.Add(ConfigManager.LogLevel.Trace.ToString());
            LogLevelPicker.Items.Add(ConfigManager.LogLevel.Debug.ToString());
            LogLevelPicker.Items.Add(ConfigManager.LogLevel.Info.ToString());
            LogLevelPicker.Items.Add(ConfigManager.LogLevel.Warn.ToString());
            LogLevelPicker.Items.Add(ConfigManager.LogLevel.Error.ToString());
            LogLevelPicker.Items.Add(ConfigManager.LogLevel.Fatal.ToString());
            LogLevelPicker.SelectedIndex = (int)ConfigManager.Instance.LoggingLevel;
            StackLayoutContent.Children.Add(LogLevelPicker);
        }        

        void CreateLogMaxSizeEntry()
        {
            StackLayoutContent.Children.Add(new WMDMLabel()
            {
                Text = TranslationManager.Instance.GetTranslation("config_log_max_size"),
            });

            // Allows two decimal places and is read back with GetValueAsDouble in both Save and
            // IsSaveRequired. Unlike the other inputs, it gets no label-size font.
            MaxLogSize = new NumericEntry()
            {
                DecimalPlaces = 2,
                Text = ConfigManager.Instance.MaxLogSize.ToString(),
            };
            StackLayoutContent.Children.Add(MaxLogSize);
        }

        void CreateLogFormatEntry()
        {
            StackLayoutContent.Children.Add(new WMDMLabel()
            {
                Text = TranslationManager.Instance.GetTranslation("config_log_format"),
            });

            LogFormat = new WMDMEntry()
            {
                Text = ConfigManager.Instance.LogFormat,
            };
            StackLayoutContent.Children.Add(LogFormat);
        }

        void CreateClearLogButton()
        {
            Button _btnLogin = new Button()
            {
                Text = TranslationManager.Instance.GetTranslation("config_log_btn_clear"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ColorCollections.ButtonBG,
            };
            // Overwrites the log file with an empty string, and the confirmation appears only
            // after SaveText has completed.
            _btnLogin.Clicked += async (sender, e) =>
            {
                // This file name must match the one read by the copy button below.
                await DependencyService.Get<ISaveAndLoad>().SaveText("WMDMLog.txt", string.Empty);
                await Messages.ShowMessage(this, TranslationManager.Instance.GetTranslation("config_log_msg_clear"));
            };
            StackLayoutContent.Children.Add(_btnLogin);
        }

        void CreateCopyLogButton()
        {
            Button _btnLogin = new Button()
            {
                Text = TranslationManager.Instance.GetTranslation("config_log_btn_copy"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ColorCollections.ButtonBG,
            };
            _btnLogin.Clicked += async (sender, e) =>
            {
                // Loads the whole log text into memory and passes it to the clipboard in one call,
                // so a large log is copied in full.
                string contents = await DependencyService.Get<ISaveAndLoad>().LoadText("WMDMLog.txt");
                DependencyService.Get<IClipboardService>().SendTextToClipboard(contents);
                await Messages.ShowMessage(this, TranslationManager.Instance.GetTranslation("config_log_msg_copy"));
            };
            StackLayoutContent.Children.Add(_btnLogin);
        }

        /// <summary>
        /// Writes the three logging settings and saves the device config file. A failure shows an
        /// error on this page and skips the remaining steps.
        /// </summary>
        public override void Save()
        {
            try
            {
                var cm = ConfigManager.Instance;
                cm.LoggingLevel = (ConfigManager.LogLevel)LogLevelPicker.SelectedIndex;
                cm.MaxLogSize = MaxLogSize.GetValueAsDouble();
                cm.LogFormat = LogFormat.Text;
                cm.SaveDeviceConfigFile(Connections.FileManager.Instance);
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WMDMConfigurationLoggingPage", ex);
            }
        }

        public override bool IsSaveRequired()
        {
            var cm = ConfigManager.Instance;
            // Each check returns as soon as one setting differs, so the order of the checks does
            // not affect the result.
            if ((int)cm.LoggingLevel != LogLevelPicker.SelectedIndex) return true;
            if (cm.MaxLogSize != MaxLogSize.GetValueAsDouble()) return true;
            if (cm.LogFormat != LogFormat.Text) return true;

            return false;
        }

        #endregion
    }
}
