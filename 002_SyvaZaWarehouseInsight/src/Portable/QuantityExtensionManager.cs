/*
 * Loads quantity extension definitions from NAV and supports the extra input fields they describe.
 * Each EXTENSION becomes a QuantityExtensionHeader keyed by lower-cased code. Each header lists
 * fields with their data type and optional default and validation events.
 * GetExtControlDefaultValue resolves a field's default through its event. The field objects also
 * carry the control, result value and selected index that GetFocusedControl, ProcessTextScan and
 * ValidateExtensionControls read. Validation feeds every field's value into one shared context
 * passed to the validation events.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Globalization;

namespace SyvaZa.WarehouseInsight.Portable
{
    /// <summary>
    /// One extra input field, where an event ID of 0 means there is no default lookup or no
    /// validation. ResultValue and SelectedIndex are read during validation, and ControlView is
    /// read when finding the focused control and applying scans.
    /// </summary>
    public class QuantityExtensionField
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public int DefaultEventID { get; set; }
        public int ValidationEventID { get; set; }
        public FieldDataType DataType { get; set; }
        public object ResultValue { get; set; }
        public int SelectedIndex { get; set; }
        public View ControlView { get; set; }
    }

    public class QuantityExtensionHeader
    {
        public string Code { get; set; }
        public bool NewPage { get; set; }
        public string PageTitle { get; set; }
        /// <summary>
        /// Initialised here so the loader can append fields directly.
        /// </summary>
        public List<QuantityExtensionField> Extensions = new List<QuantityExtensionField>();
    }

    public class QuantityExtensionManager
    {
        private static QuantityExtensionManager _instance;
        /// <summary>
        /// Keyed by lower-cased code, with a case-insensitive comparer as well.
        /// </summary>
        private Dictionary<string, QuantityExtensionHeader> Extensions;

        private QuantityExtensionManager()
        {
            Extensions = new Dictionary<string, QuantityExtensionHeader>(StringComparer.InvariantCultureIgnoreCase);
        }

        public static QuantityExtensionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new QuantityExtensionManager();
                }

                return _instance;
            }
        }

        public void ClearExtensions()
        {
            Extensions.Clear();
        }

        /// <summary>
        /// Clears first, so a failed request leaves no extensions loaded. A repeated CODE
        /// overwrites the earlier header, and each HEADER and FIELD child read below must be
        /// present.
        /// </summary>
        public async Task LoadQuantityExtensionsFromNAV()
        {
            App.Logger.Trace("Start QuantityExtensions::LoadQuantityExtensionsFromNAV");
            
            ClearExtensions();

            string responseNav = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getQuantityExtensions);
            CommonFunctions.CheckError(responseNav);
            var document = System.Xml.Linq.XDocument.Parse(responseNav);
            foreach (var element in document.Descendants("EXTENSION"))
            {
                var elementHeader = element.Element("HEADER");
                var extHeader = new QuantityExtensionHeader
                {
                    Code = elementHeader.Element("CODE").Value,
                    NewPage = CommonFunctions.GetBool(elementHeader.Element("NEW_PAGE").Value),
                    PageTitle = elementHeader.Element("PAGE_TITLE").Value,
                };

                foreach (var el in element.Descendants("FIELD"))
                {
                    extHeader.Extensions.Add(new QuantityExtensionField
                    {
                        FieldName = el.Element("FIELD_NAME").Value,
                        Caption = el.Element("FIELD_CAPTION").Value,
                        DefaultEventID = CommonFunctions.GetInt(el.Element("DEFAULT_EVENT").Value),
                        ValidationEventID = CommonFunctions.GetInt(el.Element("VALIDATION_EVENT").Value),
                        DataType = (FieldDataType)CommonFunctions.GetInt(el.Element("DATA_TYPE").Value),
                    });
                }
                Extensions[extHeader.Code.ToLower()] = extHeader;

            }
            App.Logger.Trace("Stop QuantityExtensions::LoadQuantityExtensionsFromNAV");
        }

        /// <summary>
        /// Returns null for unknown codes instead of throwing.
        /// </summary>
        public QuantityExtensionHeader GetExtension(string key)
        {
            key = key.ToLower();

            if (!Extensions.ContainsKey(key))
            {
                return null;
            }

            return Extensions[key];
        }


        /// <summary>
        /// Event 0 returns defaultValue unchanged. Any other event returns the value taken from
        /// NAV's response, and defaultValue is not used.
        /// </summary>
        public async Task<string> GetExtControlDefaultValue(int eventID, string defaultValue, Dictionary<string, object> context)
        {
            string returnValue = defaultValue;
            if (eventID == 0)
            {
                return returnValue;
            }

            string res = CommonFunctions.GetValueResult(await NAVConnectionManagement.Instance.GetResponseFromNAV(eventID, context));
            return res;
        }

        /// <summary>
        /// Stores value under fieldName and selectedIndex under fieldName_index before checking the
        /// event. The context therefore collects every field even without a validation event, and
        /// later fields' events see earlier values. E.g. field LOT with "L1" and index -1 adds
        /// LOT="L1" and LOT_index=-1. Every return here is true, so a failure can only come out as
        /// an exception.
        /// </summary>
        public async Task<bool> ValidateExtControlValue(int eventID, string fieldName, string value, int selectedIndex, Dictionary<string, object> context)
        {
            context[fieldName] = value;
            context[string.Format("{0}_index", fieldName)] = selectedIndex;
            if (eventID == 0)
            {
                return true;
            }

            var responseNav = await NAVConnectionManagement.Instance.GetResponseFromNAV(eventID, context);
            CommonFunctions.CheckError(responseNav);
            return true;
        }

        /// <summary>
        /// Validates fields in list order against one shared context and stops at the first
        /// failure. Exceptions are caught, shown through WMDMExceptionHandle and turned into false,
        /// so callers only see the boolean.
        /// </summary>
        public async Task<bool> ValidateExtensionControls(QuantityExtensionHeader extension, Dictionary<string, object> context)
        {
            try
            {
                foreach (var ext in extension.Extensions)
                {
                    if (!await ValidateExtControlValue(ext.ValidationEventID, ext.FieldName, ext.ResultValue.ToString(), ext.SelectedIndex, context))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "ValidateExtensionControls", e, true);
                return false;
            }
        }

        /// <summary>
        /// Returns the first field whose control exists and has focus, or null.
        /// </summary>
        public View GetFocusedControl(QuantityExtensionHeader extension)
        {
            foreach (var ext in extension.Extensions)
            {
                if (ext.ControlView != null && ext.ControlView.IsFocused)
                {
                    return ext.ControlView;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies scanned text to the first field whose control has focus, converting by data
        /// type; the break after the switch ends the search there. Date text is parsed with current
        /// culture rules and rewritten in the short date pattern. Integers and decimals are parsed
        /// and reprinted, so "007" becomes "7". Parse errors propagate to the caller.
        /// </summary>
        public void ProcessTextScan(QuantityExtensionHeader extension, string value)
        {
            foreach (var ext in extension.Extensions)
            {
                if (ext.ControlView.IsFocused)
                {
                    switch (ext.DataType)
                    {
                        case FieldDataType.Date:
                            (ext.ControlView as WMDMEntry).Text = DateTime.Parse(value).ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                            break;
                        case FieldDataType.String:
                            (ext.ControlView as WMDMEntry).Text = value;
                            break;
                        case FieldDataType.Integer:
                            (ext.ControlView as NumericEntry).Text = int.Parse(value).ToString();
                            break;
                        case FieldDataType.Decimal:
                            (ext.ControlView as NumericEntry).Text = decimal.Parse(value).ToString();
                            break;
                        // Selects the option whose text matches the scan, ignoring case. The loop
                        // keeps going after a match, so the last match wins; no match leaves the
                        // selection unchanged.
                        case FieldDataType.Option:
                            int count = 0;
                            var picker = ext.ControlView as Picker;
                            foreach (string option in picker.Items)
                            {
                                if (option.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    picker.Unfocus();
                                    picker.SelectedIndex = count;
                                }
                                count++;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                }
            }
        }
    }
}
