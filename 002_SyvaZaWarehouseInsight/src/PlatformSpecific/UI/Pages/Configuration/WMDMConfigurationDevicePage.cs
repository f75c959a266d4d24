/*
 * Builds the device settings tab of the configuration screen. It is a vertical list of labelled
 * controls for decimal places, page animations, the configuration password, master menu behavior
 * and three named font sizes, and each control is prefilled from ConfigManager.Instance. Save
 * copies every control back into ConfigManager and writes the device config file through
 * Connections.FileManager.Instance. IsSaveRequired compares the same seven values against
 * ConfigManager without writing anything, so the two methods must cover the same settings. Picker
 * choices are stored as plain indexes cast to and from enums, so each picker's item order is what
 * ties a choice to a stored value.
 */
using System;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Configuration
{
    public class WMDMConfigurationDevicePage : ConfigurationPageBase
    {
        #region Fields
        /// <summary>
        /// Configuration page that created this tab, kept from the constructor.
        /// </summary>
        protected WMDMConfigurationPage _page;
        #endregion

        #region Properties

        /// <summary>
        /// Save and IsSaveRequired read these same controls, so replacing one after construction
        /// changes what gets saved and compared.
        /// </summary>
        public NumericEntry DecimalPlaces { get; set; }
        public Switch ShowPageAnimation { get; set; }
        public WMDMEntry EntryConfigPassword { get; set; }
        public Picker MasterMenuBehavior { get; set; }
        public Picker LabelSize { get; set; }
        public Picker GridHeaderFontSize { get; set; }
        public Picker GridCellFontSize { get; set; }

        #endregion

        #region Public Functions

        /// <summary>
        /// Unlike the logging and login tabs, this constructor has no try/catch, so a failure in a
        /// translation lookup or in ConfigManager access propagates to whoever creates the page.
        /// </summary>
        public WMDMConfigurationDevicePage(WMDMConfigurationPage page)
        {
            _page = page;
            Title = TranslationManager.Instance.GetTranslation("config_mi_device");
            // Runs before any use of StackLayoutContent below, since the padding and every child
            // are set on that layout.
            InitializeContent();

            StackLayoutContent.Padding = new Thickness(5, 0);

            StackLayoutContent.Children.Add(new WMDMLabel()
            {
                Text = TranslationManager.Instance.GetTranslation("config_decimal_places"),
            });

            // The font size is taken once here from the current DefaultLabelSize. Changing the
            // label-size picker further down does not resize this page's controls; only pages
            // built after a save see the new size.
            DecimalPlaces = new NumericEntry()
            {
                MinimumValue = 0,
                DecimalPlaces = 0,
                Text = ConfigManager.Instance.DecimalPlaces.ToString(),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };
            StackLayoutContent.Children.Add(DecimalPlaces);

            StackLayoutContent.Children.Add(new WMDMLabel()
            {
                Text = TranslationManager.Instance.GetTranslation("config_show_animations"),
            });

            ShowPageAnimation = new Switch()
            {
                IsToggled = ConfigManager.Instance.ShowPageAnimations,
                HorizontalOptions = LayoutOptions.Start,
            };
            StackLayoutContent.Children.Add(ShowPageAnimation);

            StackLayoutContent.Children.Add(new WMDMLabel()
            {
                Text = TranslationManager.Instance.GetTranslation("config_password"),
            });

            EntryConfigPassword = new WMDMEntry()
            {
                Text = ConfigManager.Instance.ConfigPassword,
                IsPassword = true,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };
            StackLayoutContent.Children.Add(EntryConfigPassword);

            StackLayoutContent.Children.Add(new WMDMLabel()
            {
                Text = TranslationManager.Instance.GetTranslation("master_menu_behavior"),
            });

            MasterMenuBehavior = new Picker()
            {
               FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            };
            // Item order must follow the numeric values of WMDMMenuBehavior, because Save casts
            // the selected index straight to that enum; picking "Split" (index 2) stores
            // (WMDMMenuBehavior)2.
            MasterMenuBehavior.Items.Add("Default");
            MasterMenuBehavior.Items.Add("Split On Landscape");
            MasterMenuBehavior.Items.Add("Split");
            MasterMenuBehavior.Items.Add("Popover");
            MasterMenuBehavior.Items.Add("Split On Portrait");
            // Selects the item whose index equals the stored enum's integer value, the reverse of
            // the cast in Save.
            MasterMenuBehavior.SelectedIndex = (int)ConfigManager.Instance.MenuBehavior;
            StackLayoutContent.Children.Add(MasterMenuBehavior);

            StackLayoutContent.Children.Add(new WMDMLabel()
            {
                Text = TranslationManager.Instance.GetTranslation("label_size"),
            });

            LabelSize = new Picker()
            {
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            };
            // Same index-to-enum rule as the menu picker, here with WMDMNamedSize: "Medium" at
            // index 3 is saved as (WMDMNamedSize)3. The two grid pickers below repeat this list
            // and must keep the same order.
            LabelSize.Items.Add("Default");
            LabelSize.Items.Add("Micro");
            LabelSize.Items.Add("Small");
            LabelSize.Items.Add("Medium");
            LabelSize.Items.Add("Large");
            LabelSize.SelectedIndex = (int)ConfigManager.Instance.DefaultLabelSize;
            StackLayoutContent.Children.Add(LabelSize);

            StackLayoutContent.Children.Add(new WMDMLabel()
            {
                Text = TranslationManager.Instance.GetTranslation("grid_header_font_size"),
            });

            GridHeaderFontSize = new Picker()
            {
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            };
            GridHeaderFontSize.Items.Add("Default");
            GridHeaderFontSize.Items.Add("Micro");
            GridHeaderFontSize.Items.Add("Small");
            GridHeaderFontSize.Items.Add("Medium");
            GridHeaderFontSize.Items.Add("Large");
            GridHeaderFontSize.SelectedIndex = (int)ConfigManager.Instance.GridHeaderFontSize;
            StackLayoutContent.Children.Add(GridHeaderFontSize);

            StackLayoutContent.Children.Add(new WMDMLabel()
            {
                Text = TranslationManager.Instance.GetTranslation("grid_cell_font_size"),
            });

            GridCellFontSize = new Picker()
            {
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            };
            GridCellFontSize.Items.Add("Default");
            GridCellFontSize.Items.Add("Micro");
            GridCellFontSize.Items.Add("Small");
            GridCellFontSize.Items.Add("Medium");
            GridCellFontSize.Items.Add("Large");
            GridCellFontSize.SelectedIndex = (int)ConfigManager.Instance.GridCellFontSize;
            StackLayoutContent.Children.Add(GridCellFontSize);
        }
        
        /// <summary>
        /// Assigns the seven controls to ConfigManager.Instance one by one, then writes the device
        /// config file once. If any step throws, the error is shown on this page and the remaining
        /// assignments and the file write are skipped, while the earlier assignments stay applied
        /// in memory.
        /// </summary>
        public override void Save()
        {
            try
            {
                var cm = ConfigManager.Instance;
                // Uses the same GetValueAsInteger call as IsSaveRequired, so both methods see the
                // field as the same number.
                cm.DecimalPlaces = DecimalPlaces.GetValueAsInteger();
                cm.ShowPageAnimations = ShowPageAnimation.IsToggled;
                cm.ConfigPassword = EntryConfigPassword.Text;
                cm.MenuBehavior = (WMDMMenuBehavior)MasterMenuBehavior.SelectedIndex;
                cm.DefaultLabelSize = (WMDMNamedSize)LabelSize.SelectedIndex;
                cm.GridHeaderFontSize = (WMDMNamedSize)GridHeaderFontSize.SelectedIndex;
                cm.GridCellFontSize = (WMDMNamedSize)GridCellFontSize.SelectedIndex;
                cm.SaveDeviceConfigFile(Connections.FileManager.Instance);
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WMDMConfigurationDevicePage", ex);
            }
        }

        /// <summary>
        /// Returns true at the first of the seven settings whose control differs from
        /// ConfigManager, using the same conversions as Save (enum to int for the pickers). It
        /// therefore checks exactly the values Save would write.
        /// </summary>
        public override bool IsSaveRequired()
        {
            var cm = ConfigManager.Instance;
            if (cm.DecimalPlaces != DecimalPlaces.GetValueAsInteger())
                return true;
            if (cm.ShowPageAnimations != ShowPageAnimation.IsToggled)
                return true;
            // Ordinary string inequality, so any change in case or whitespace counts as a change.
            if (cm.ConfigPassword != EntryConfigPassword.Text)
                return true;
            if ((int)cm.MenuBehavior != MasterMenuBehavior.SelectedIndex)
                return true;
            if ((int)cm.DefaultLabelSize != LabelSize.SelectedIndex)
                return true;
            if ((int)cm.GridHeaderFontSize != GridHeaderFontSize.SelectedIndex)
                return true;
            if ((int)cm.GridCellFontSize != GridCellFontSize.SelectedIndex)
                return true;
            return false;
        }

        #endregion
    }
}
