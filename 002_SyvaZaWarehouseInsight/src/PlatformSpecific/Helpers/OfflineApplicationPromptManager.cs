/*
 * Collects and edits rows of an offline application's DataTable by asking the user for each field
 * defined in the header. EntryMode routes either to one dialog per field, chosen by the field's
 * data type, or to a single combined page. Each per-type prompt resolves the value the same way.
 * RepeatAndSkip copies the previous row's value without asking; otherwise a dialog opens with a
 * default taken from the field definition, the previous row under RepeatAndShow, or the existing
 * value when modifying. A cancelled dialog yields null, which stops the whole entry.
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.OfflineApplication;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
    public class OfflineApplicationPromptManager
    {
        /// <summary>
        /// Interactively prompt for an offline application entry
        /// </summary>
        /// <param name="previousEntry">The previous entry, used for repeat mode</param>
        /// <returns>True if the entry was committed to the dataset, false if not</returns>
        public static async Task<bool> PromptForEntry(OfflineApplicationHeader header, DataRow previousEntry, DataTable dataset)
        {
            // Any mode other than Individual goes to the combined page.
            if (header.EntryMode == OfflineApplicationHeader.EntryModeOption.Individual)
            {
                return await PromptForIndividualEntry(header, previousEntry, dataset);
            }
            else
            {
                return await PromptForCombinedEntry(header, previousEntry, dataset);
            }            
        }
		
		/// <summary>
		/// Modify an existing entry
		/// </summary>
		/// <param name="header">The application header</param>
		/// <param name="entry">The entry to modify</param>
		/// <returns></returns>
        public static async Task<bool> ModifyEntry(OfflineApplicationHeader header, DataRow entry)
        {
			if (header.EntryMode == OfflineApplicationHeader.EntryModeOption.Individual)
            {
                return await ModifyIndividualEntry(header, entry);
            }
            else
            {
                return await ModifyCombinedEntry(header, entry);
            }
        }

        /// <summary>
        /// Interactively prompt the user individually for offline entries
        /// </summary>
        /// <param name="header">Header.</param>
        /// <param name="previousEntry">Previous entry.</param>
        /// <param name="dataset">Dataset.</param>
        public static async Task<bool> PromptForIndividualEntry(OfflineApplicationHeader header, DataRow previousEntry, DataTable dataset)
        {
            object value = null;
            // The new row is added to the table only after every field has a value, so cancelling
            // any prompt discards it.
            DataRow row = dataset.NewRow();
            foreach (var field in header.Fields)
            {
                // A data type with no case leaves value as the previous field's result; on the
                // first field it is still null and the method returns false.
                switch (field.DataType)
                {
                    case FieldDataType.Boolean:
                        value = await PromptForBoolean(field, previousEntry, null);
                        break;
                    case FieldDataType.String:
                        value = await PromptForString(field, previousEntry, null);
                        break;
                    case FieldDataType.Decimal:
                        value = await PromptForDecimal(field, previousEntry, null);
                        break;
                    case FieldDataType.Option:
                        value = await PromptForOption(field, previousEntry, null);
                        break;
                    case FieldDataType.Integer:
                        value = await PromptForInteger(field, previousEntry, null);
                        break;
                    case FieldDataType.Date:
                        value = await PromptForDate(field, previousEntry, null);
                        break;
                }

                if (value == null)
                {
                    return false;
                }
                // The returned object is stored as is, so its runtime type (bool, string, decimal,
                // int or date text) must suit the column.
                row[field.FieldName] = value;
            }

            dataset.Rows.Add(row);
            return await Task.FromResult(true);
        }

        public static async Task<bool> PromptForCombinedEntry(OfflineApplicationHeader header, DataRow previousEntry, DataTable dataset)
        {
            // The combined page receives previousEntry and the dataset but no row to edit, and
            // this method reports true whatever happens on the page.
            await OfflineCombinedEntryPage.ShowOfflineCombinedPage(Application.Current.MainPage.Navigation, header, previousEntry, null, dataset);
            return await Task.FromResult(true);
        }

        public static async Task<bool> ModifyIndividualEntry(OfflineApplicationHeader header, DataRow entry)
        {
            object value = null;
            foreach (var field in header.Fields)
            {
                switch (field.DataType)
                {
                    case FieldDataType.Boolean:
                        // Modification passes no previous entry, so repeat modes never skip a
                        // prompt here and the row's current value becomes the dialog default.
                        value = await PromptForBoolean(field, null, entry[field.FieldName]);
                        break;
                    case FieldDataType.String:
                        value = await PromptForString(field, null, entry[field.FieldName]);
                        break;
                    case FieldDataType.Decimal:
                        value = await PromptForDecimal(field, null, entry[field.FieldName]);
                        break;
                    case FieldDataType.Option:
                        value = await PromptForOption(field, null, entry[field.FieldName]);
                        break;
                    case FieldDataType.Integer:
                        value = await PromptForInteger(field, null, entry[field.FieldName]);
                        break;
                    case FieldDataType.Date:
                        value = await PromptForDate(field, null, entry[field.FieldName]);
                        break;
                }

                if (value == null)
                {
                    return false;
                }
                // Each field is written back as soon as it is answered, so a cancel partway
                // through leaves earlier fields already changed and still returns false.
                entry[field.FieldName] = value;
            }

            return await Task.FromResult(true);
        }

        public static async Task<bool> ModifyCombinedEntry(OfflineApplicationHeader header, DataRow entry)
        {
            // The existing row goes in the editing slot with no dataset, since no row is added;
            // true is returned regardless of the page's outcome.
            await OfflineCombinedEntryPage.ShowOfflineCombinedPage(Application.Current.MainPage.Navigation, header, null, entry, null);
            return await Task.FromResult(true);
        }

        public static async Task<object> PromptForBoolean(OfflineApplicationField field, DataRow previousEntry, object defaultValueForUpdate)
        {
            bool result = false;

            // RepeatAndSkip needs both a previous row and a matching column; without them the
            // field is prompted like any other.
            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndSkip && previousEntry != null && previousEntry.Table.Columns.Contains(field.FieldName))
            {
                result = CommonFunctions.GetBool(previousEntry[field.FieldName]);
            }
            else
            {
                // Default precedence, from lowest to highest: the field's DefaultValue, then the
                // previous row under RepeatAndShow, then the value being modified.
                var currentValue = CommonFunctions.GetBool(field.DefaultValue);
                if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && previousEntry != null)
                {
                    currentValue = CommonFunctions.GetBool(previousEntry[field.FieldName]);
                }
                if (defaultValueForUpdate != null)
                {
                    // The existing value may arrive as a boxed bool from the DataRow or as text,
                    // so both forms are handled.
                    if (defaultValueForUpdate is bool)
                    {
                        currentValue = (bool)defaultValueForUpdate;
                    }
                    else
                    {
                        currentValue = CommonFunctions.GetBool((string)defaultValueForUpdate);
                    }
                }
				CheckboxDialogResult cbr = await CheckboxDialog.ShowCheckboxDialog(Application.Current.MainPage.Navigation, field.Caption, field.Prompt, currentValue);
                if (cbr.DialogResult == DialogResult.OK)
                {
                    result = cbr.Value;
                }
                else
                {
                    // Null, not false, signals a cancel to the callers, because false is a valid
                    // answer.
                    return null;
                }
            }

            return result;
        }

        public static async Task<string> PromptForString(OfflineApplicationField field, DataRow previousEntry, object defaultValueForUpdate)
        {
            string result = null;
            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndSkip && previousEntry != null && previousEntry.Table.Columns.Contains(field.FieldName))
            {
                // The previous value must be stored as a string for this cast.
                result = (string)previousEntry[field.FieldName];
            }
            else
            {
                string defaultText = field.DefaultValue;
                if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && previousEntry != null)
                {
                    defaultText = (string)previousEntry[field.FieldName];
                }

                if (defaultValueForUpdate != null)
                {
                    defaultText = (string)defaultValueForUpdate;
                }

                InputBoxResult ibr  = await EnterTextDialog.ShowEnterTextDialog(Application.Current.MainPage.Navigation, 
                    field.Caption, field.Prompt, defaultText, 250, false, false, true, field.Required, "", true);
                
                // Any result other than OK leaves result null, which the caller treats as a
                // cancel.
                if (ibr.DialogResult == Portable.Enums.DialogResult.OK)
                {
                    result = ibr.Text;
                }
            }
            return result;
        }

        public static async Task<object> PromptForDecimal(OfflineApplicationField field, DataRow previousEntry, object defaultValueForUpdate)
        {
            decimal result = 0.0m;
            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndSkip && previousEntry != null && previousEntry.Table.Columns.Contains(field.FieldName))
            {
                result = Convert.ToDecimal(previousEntry[field.FieldName]);
            }
            else
            {
                decimal defaultValue = 0.0m;
                // Unlike the boolean prompt, the field default is read only when RepeatAndShow
                // does not apply; an update value still overrides both.
                if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && previousEntry != null)
                {
                    defaultValue = Convert.ToDecimal(previousEntry[field.FieldName]);
                }
                else if (!string.IsNullOrEmpty(field.DefaultValue))
                {
                    defaultValue = CommonFunctions.GetDecimal(field.DefaultValue);
                }
                if (defaultValueForUpdate != null)
                {
                    // Parsed from its text form under the current culture, so either a stored
                    // decimal or a string works.
                    defaultValue = decimal.Parse(defaultValueForUpdate.ToString());
                }

				// The dialog allows the full decimal range with the configured number of decimal
				// places.
				InputNumberDialogResult dlog = await EnterNumberDialog.ShowEnterNumberDialog (Application.Current.MainPage.Navigation, field.Caption, field.Prompt, defaultValue, decimal.MinValue, decimal.MaxValue, ConfigManager.Instance.DecimalPlaces, true, field.Required);
                if (dlog.DialogResult == Portable.Enums.DialogResult.OK)
                {
                    result = dlog.OutputValue;
                }
                else
                {
                    return null;
                }
            }

            return result;
        }

        public static async Task<object> PromptForOption(OfflineApplicationField field, DataRow previousEntry, object defaultValueForUpdate)
        {
            string result = "";
            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndSkip && previousEntry != null && previousEntry.Table.Columns.Contains(field.FieldName))
            {
                result = (string)previousEntry[field.FieldName];
            }
            else
            {
                string defaultValue = field.DefaultValue;
                if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && previousEntry != null)
                {
                    defaultValue = (string)previousEntry[field.FieldName];
                }
                if (defaultValueForUpdate != null)
                {
                    defaultValue = (string)defaultValueForUpdate;
                }
                // IndexOf returns -1 when the default is not among OptionValues, and that index is
                // what the picker receives.
                int index = field.OptionValues.IndexOf(defaultValue);

                ChooseOptionDialogResult cbr = await ChoosePickerDialog.ShowChoosePickerDialog(Application.Current.MainPage.Navigation, field.Caption, 
                    field.Prompt, field.OptionValues, index, field.Required);
                if (cbr.DialogResult == Portable.Enums.DialogResult.OK)
                {
                    result = cbr.OptionText;
                }
                else
                {
                    // Null here propagates as a cancel, unlike the empty string the method starts
                    // with.
                    result = null;
                }
            }
            return result;
        }

        public static async Task<object> PromptForInteger(OfflineApplicationField field, DataRow previousEntry, object defaultValueForUpdate)
        {
            int result = 0;
            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndSkip && previousEntry != null && previousEntry.Table.Columns.Contains(field.FieldName))
            {
                // The previous value must already be a boxed int; the direct cast does not convert
                // other numeric types.
                result = (int)previousEntry[field.FieldName];
            }
            else
            {
                int defaultValue = 0;
                if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && previousEntry != null)
                {
                    defaultValue = (int)previousEntry[field.FieldName];
                }
                else if (!string.IsNullOrEmpty(field.DefaultValue))
                {
                    defaultValue = CommonFunctions.GetInt(field.DefaultValue, 0);
                }

                if (defaultValueForUpdate != null)
                {
                    defaultValue = int.Parse(defaultValueForUpdate.ToString());
                }

				// Zero decimal places are requested, while the bounds are the decimal range rather
				// than the int range.
				InputNumberDialogResult dlog = await EnterNumberDialog.ShowEnterNumberDialog(Application.Current.MainPage.Navigation, field.Caption, field.Prompt, defaultValue, decimal.MinValue, decimal.MaxValue, 0, true, field.Required);            
                if (dlog.DialogResult == Portable.Enums.DialogResult.OK)
                {
                    // The decimal-to-int cast truncates toward zero; for example, 7.9 becomes 7.
                    result = (int)dlog.OutputValue;
                }
                else
                {
                    return null;
                }
            }

            return result;
        }

        public static async Task<string> PromptForDate(OfflineApplicationField field, DataRow previousEntry, object defaultValueForUpdate)
        {
            string result = null;
            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndSkip && previousEntry != null && previousEntry.Table.Columns.Contains(field.FieldName))
            {
                // Dates are stored as strings, so the previous value is copied as text.
                result = (string)previousEntry[field.FieldName];
            }
            else
            {
                // With no repeat value or update value, the dialog opens on the current date and
                // time.
                DateTime defaultValue = DateTime.Now;
                if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && previousEntry != null)
                {
                    // Stored text is parsed with the current culture, matching the short date
                    // pattern used when the value is written below.
                    defaultValue = DateTime.Parse((string)previousEntry[field.FieldName]);
                }

                if (defaultValueForUpdate != null)
                {
                    defaultValue = DateTime.Parse((string)defaultValueForUpdate);
                }

				DateDialogResult ddr = await ChooseDateDialog.ShowChooseDateDialog(Application.Current.MainPage.Navigation, field.Caption, field.Prompt, defaultValue, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                if (ddr.DialogResult == DialogResult.OK)
                {
                    // Only the date, in the culture's short pattern, is kept, so the time of day
                    // is dropped.
                    result = ddr.DisplayDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                }
            }
            return result;
        }
        
    }
}
