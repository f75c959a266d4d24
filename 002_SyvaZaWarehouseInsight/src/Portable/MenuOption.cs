/*
 * Builds one menu entry, either from a bare caption or from a data row returned by the backend.
 * With a caption only, every other property gets a neutral default. With a row, each column is
 * copied into a property, and which column names are read for form, node, event, custom values and
 * action depends on whether the configuration reports SaaS. On-premise action codes go through a
 * lookup table, while SaaS codes are cast straight to the enum. Setting Disabled also restyles the
 * entry, and SetImage keeps IconName and IconSource in step.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class MenuOption
    {
        protected Dictionary<string, string> IconDictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        #region Standard Properties

        public string FormID { get; set; }
        public int NodeID { get; set; }
        public string Caption { get; set; }
        public string Shortcut { get; set; }
        public bool RequireLine { get; set; }
        public bool Checkable { get; set; }
        public StandardMenuAction StandardAction { get; set; }
        public bool RefreshOnSuccess { get; set; }

        // Custom Action - NavEvent ID passed to NAV
        public int NavEventGenID { get; set; }

        // Standard Action - ChangeText
        public string TextTitle { get; set; }
        public string TextPrompt { get; set; }
        public string TextDefault { get; set; }
        public int TextMaxLength { get; set; }

        // Standard Action - Change Quantity
        public string QuantityTitle { get; set; }
        public string QuantityPrompt1 { get; set; }
        public string QuantityPrompt2 { get; set; }
        public string QuantityPrompt3 { get; set; }
        public string QuantityDefault { get; set; }
        public string QuantityMinimum { get; set; }
        public string QuantityMaximum { get; set; }

        // Require Confirm Before Action
        public bool RequireConfirm { get; set; }
        public string ConfirmTitle { get; set; }
        public string ConfirmMessage { get; set; }

        // Misc Properties
        private bool _disabled;
        /// <summary>
        /// Setting this also overwrites TextColor and FontAttribute: true gives silver italic text,
        /// false gives black plain text. Any colour or font set before a later Disabled assignment
        /// is lost.
        /// </summary>
        public bool Disabled
        {
            get { return _disabled; }
            set
            {
                _disabled = value;
                if (_disabled)
                {
                    TextColor = Color.Silver;
                    FontAttribute = FontAttributes.Italic;
                }
                else
                {
                    TextColor = Color.Black;
                    FontAttribute = FontAttributes.None;
                }
            }
        }
        public int LookupTable { get; set; }
        public string LookupFilter { get; set; }
        public Object IconSource { get; set; }
        public string IconName { get; set; }
        /// <summary>
        /// True once SetImage has stored a non-empty name. SetImage("") clears it, and so does the
        /// caption-only constructor, which never assigns IconName.
        /// </summary>
        public bool HasImage { get { return !string.IsNullOrEmpty(IconName); } }
        public string Custom1 { get; set; }
        public string Custom2 { get; set; }
        public Object Tag { get; set; }

        public bool Checked { get; set; }
        #endregion

        /// <summary>
        /// Original name
        /// </summary>
        public string OriginalCaption { get; set; }
        /// <summary>
        /// Color of text in list
        /// </summary>
        public Color TextColor { get; set; }
        public FontAttributes FontAttribute { get; set; }

        /// <summary>
        /// Every column read below must exist and hold the type it is cast to, or the explicit
        /// casts throw. useGenericIcon only matters when the row's Icon Code is empty.
        /// </summary>
        public MenuOption(IImageManagement imageManager, DataRow menuOptionCollectionFromNAV, bool useGenericIcon = false)
        {
            AssignProperties(imageManager, menuOptionCollectionFromNAV, useGenericIcon);
        }

        /// <summary>
        /// Produces an entry with no form, node, event, action or icon, so only the caption carries
        /// information.
        /// </summary>
        public MenuOption(string menuCaption)
        {
            AssignProperties(menuCaption);
        }

        private void AssignProperties(string menuCaption)
        {
            FormID = "";
            NodeID = 0;
            Caption = menuCaption;
            // Ampersands are removed everywhere in the caption, e.g. "&Close" becomes "Close", and
            // OriginalCaption later gets this stripped text.
            Caption = Caption.Replace("&", "");
            Shortcut = "";
            RequireLine = false;
            Checkable = false;
            this.StandardAction = StandardMenuAction.Undefined;
            RefreshOnSuccess = false;

            NavEventGenID = 0;

            TextTitle = "";
            TextPrompt = "";
            TextDefault = "";
            TextMaxLength = 0;

            QuantityTitle = "";
            QuantityPrompt1 = "";
            QuantityPrompt2 = "";
            QuantityPrompt3 = "";
            QuantityDefault = "";
            QuantityMinimum = "";
            QuantityMaximum = "";

            RequireConfirm = false;
            ConfirmTitle = "";
            ConfirmMessage = "";

            // Assigned through the property rather than the field so that TextColor and
            // FontAttribute are set to black and plain. Otherwise they would keep their
            // uninitialised defaults.
            this.Disabled = false;

            LookupTable = 0;
            LookupFilter = "";
            // IconSource becomes an empty string rather than null, but IconName stays unset, so
            // HasImage is false.
            IconSource = "";
            Custom1 = "";
            Custom2 = "";

            Checked = false;

            OriginalCaption = Caption;
        }

        private void AssignProperties(IImageManagement imageManager, DataRow menuOptionCollectionFromNAV, bool useGenericIcon)
        {

            // The two branches read differently named columns into the same properties. The SaaS
            // row's Standard Action integer is cast directly to the enum, while the on-premise
            // code is translated by GetOnPremiseStandardAction, because the two numberings differ.
            if (ConfigManager.Instance.IsSaaS())
            {
                FormID = (string)menuOptionCollectionFromNAV["Menu Usage"];
                NodeID = (int)menuOptionCollectionFromNAV["Menu No_"];
                NavEventGenID = (int)menuOptionCollectionFromNAV["Event ID"];
                Custom1 = (string)menuOptionCollectionFromNAV["Custom 1"];
                Custom2 = (string)menuOptionCollectionFromNAV["Custom 2"];
                StandardAction = (StandardMenuAction)(int)menuOptionCollectionFromNAV["Standard Action"];
            }
            else
            {
                FormID = (string)menuOptionCollectionFromNAV["Form ID"];
                NodeID = (int)menuOptionCollectionFromNAV["Node ID"];
                NavEventGenID = (int)menuOptionCollectionFromNAV["NavEventGenID"];
                Custom1 = (string)menuOptionCollectionFromNAV["WebService"];
                Custom2 = (string)menuOptionCollectionFromNAV["WebService Method"];
                StandardAction = GetOnPremiseStandardAction((int)menuOptionCollectionFromNAV["Standard Action"]);
            }
            Caption = (string)menuOptionCollectionFromNAV["Caption"];
            Caption = Caption.Replace("&", "");
            Shortcut = (string)menuOptionCollectionFromNAV["Shortcut"];
            // These flag columns are converted through CommonFunctions.GetBool instead of being
            // cast directly like the string and integer columns.
            RequireLine = CommonFunctions.GetBool(menuOptionCollectionFromNAV["Require Line"]);
            Checkable = CommonFunctions.GetBool(menuOptionCollectionFromNAV["Checkable"]);
            RefreshOnSuccess = CommonFunctions.GetBool(menuOptionCollectionFromNAV["Refresh On Success"]);

            TextTitle = (string)menuOptionCollectionFromNAV["Text - Title"];
            TextPrompt = (string)menuOptionCollectionFromNAV["Text - Prompt"];
            TextDefault = (string)menuOptionCollectionFromNAV["Text - Default"];
            // The max length arrives as text. Empty text gives 0, and anything else is parsed, so
            // "20" gives 20, while non-numeric text makes int.Parse throw.
            if ((string)menuOptionCollectionFromNAV["Text - Max Length"] != "")
            {
                TextMaxLength = int.Parse((string)menuOptionCollectionFromNAV["Text - Max Length"]);
            }
            else
            {
                TextMaxLength = 0;
            }

            QuantityTitle = (string)menuOptionCollectionFromNAV["Qty - Title"];
            QuantityPrompt1 = (string)menuOptionCollectionFromNAV["Qty - Prompt1"];
            QuantityPrompt2 = (string)menuOptionCollectionFromNAV["Qty - Prompt2"];
            QuantityPrompt3 = (string)menuOptionCollectionFromNAV["Qty - Prompt3"];
            QuantityDefault = (string)menuOptionCollectionFromNAV["Qty - Default"];
            QuantityMinimum = (string)menuOptionCollectionFromNAV["Qty - Min"];
            QuantityMaximum = (string)menuOptionCollectionFromNAV["Qty - Max"];

            RequireConfirm = CommonFunctions.GetBool(menuOptionCollectionFromNAV["Require Confirm"]);
            ConfirmTitle = (string)menuOptionCollectionFromNAV["Confirm Title"];
            ConfirmMessage = (string)menuOptionCollectionFromNAV["Confirm Message"];

            // Goes through the property setter, so a disabled row also gets the silver italic
            // styling.
            Disabled = CommonFunctions.GetBool(menuOptionCollectionFromNAV["Disabled"]);

            LookupTable = (int)menuOptionCollectionFromNAV["Lookup Table"];
            LookupFilter = (string)menuOptionCollectionFromNAV["Lookup Filter"];

            // An empty code with useGenericIcon loads "genericHigh.png". An empty code without it
            // clears the icon through SetImage. Any other code is looked up by name. Both operands
            // of & are evaluated, but they are plain booleans, so the result matches &&.
            string imgName = (string)menuOptionCollectionFromNAV["Icon Code"];
            if (imgName == "" & useGenericIcon)
            {
                SetImage(imageManager, "genericHigh.png");
            }
            else
            {
                SetImage(imageManager, imgName);
            }

            // Checked starts false whatever the row holds. The row has no column for it.
            Checked = false;

            // Keeps a copy of the ampersand-stripped caption that later changes to Caption do not
            // affect.
            OriginalCaption = Caption;
        }


        /// <summary>
        /// Translates on-premise action codes, whose numbering has gaps, into the enum. For
        /// example, 9 gives LookupToBarcode and 24 gives CustomForm. Any code not listed, such as 8
        /// or a negative number, falls through to Undefined.
        /// </summary>
        private StandardMenuAction GetOnPremiseStandardAction(int id)
        {
            StandardMenuAction result = StandardMenuAction.Undefined;

            switch (id)
            {
                case 0: result = StandardMenuAction.Undefined; break;
                case 1: result = StandardMenuAction.Close; break;
                case 2: result = StandardMenuAction.ChangeQuantity; break;
                case 3: result = StandardMenuAction.CustomQuantity; break;
                case 4: result = StandardMenuAction.CustomText; break;
                case 5: result = StandardMenuAction.LicensePlateShow; break;
                case 6: result = StandardMenuAction.LicensePlateCreate; break;
                case 7: result = StandardMenuAction.OfflineApplication; break;
                case 9: result = StandardMenuAction.LookupToBarcode; break;
                case 12: result = StandardMenuAction.PromptToBarcode; break;
                case 15: result = StandardMenuAction.BinInquiry; break;
                case 18: result = StandardMenuAction.ItemInquiry; break;
                case 21: result = StandardMenuAction.ItemPicture; break;
                case 24: result = StandardMenuAction.CustomForm; break;
                case 27: result = StandardMenuAction.LookupList; break;
                case 30: result = StandardMenuAction.HideCompleted; break;
                case 33: result = StandardMenuAction.TakePicture; break;
                case 34: result = StandardMenuAction.ChoosePicture; break;
                case 37: result = StandardMenuAction.StartModule; break;
                case 38: result = StandardMenuAction.CustomEvent; break;
                case 39: result = StandardMenuAction.SwitchTakePlace; break;
                case 40: result = StandardMenuAction.Search; break;
            }

            return result;
        }


        /// <summary>
        /// An empty name clears both icon properties. Any other name is stored and resolved through
        /// the image manager, so HasImage and IconSource change together.
        /// </summary>
        public void SetImage(IImageManagement imageManager, string imageName)
        {
            if (imageName == "")
            {
                IconName = "";
                IconSource = null;
            }
            else
            {
                IconName = imageName;
                IconSource = imageManager.GetMenuIconFromName(imageName);
            }
        }

    }
}
