/*
 * Shows a modal form for entering or editing one row of an offline data table, with one input
 * control for each field in the header's field list. A caller awaits ShowOfflineCombinedPage,
 * which pushes the page and returns a task that completes with OK or Cancel when the page closes.
 * The constructor builds a grid with a label and a typed control per field. A control's starting
 * value comes from the row being edited, else from the previous row for RepeatAndShow fields, else
 * from the field default. On OK, required fields are checked, then control values are written into
 * a new table row or into the edited row, and the page pops. The Controls dictionary, keyed by
 * field name, links building, validating, reading back and focusing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.OfflineApplication {
    public class OfflineCombinedEntryPage : BaseOKCancelDialogPage {
        /// <summary>
        /// Completed exactly once, with OK or Cancel, when the page closes; the task returned by
        /// ShowOfflineCombinedPage is this source's task.
        /// </summary>
        private TaskCompletionSource<DialogResult> _tcs;
        /// <summary>
        /// Set by the first close path to run so that later Enter, back or button events cannot pop
        /// the page again or call SetResult a second time, which would throw
        /// InvalidOperationException.
        /// </summary>
        private bool _closing;
        private OfflineApplicationHeader OfflineHeader { get; set; }
        private DataTable _dataset;
        private Grid GridPanel { get; set; }
        private int NumberOfColumns { get; set; }
        /// <summary>
        /// Row entered before this one; RepeatAndShow fields take their starting value from it, and
        /// RepeatAndSkip fields get no control and copy its value on save.
        /// </summary>
        private DataRow PreviousEntry { get; set; }
        /// <summary>
        /// Row being edited; when null, OK adds a new row to _dataset instead. Its values override
        /// every other starting value.
        /// </summary>
        private DataRow UpdateEntry { get; set; }
        /// <summary>
        /// Case-insensitive map from field name to the control built for it; fields skipped by
        /// BuildControls have no entry, and GetControlValue and ValidateValues rely on that
        /// absence.
        /// </summary>
        private Dictionary<string, View> Controls { get; set; }
        /// <summary>
        /// The push is not awaited; the caller awaits the returned task, which only finishes once
        /// the user confirms or cancels and the page has been popped.
        /// </summary>
        public static Task<DialogResult> ShowOfflineCombinedPage(INavigation navigation, OfflineApplicationHeader header, DataRow previousEntry, DataRow updateEntry, DataTable dataset) {
            TaskCompletionSource<DialogResult> tcs = new TaskCompletionSource<DialogResult>();
            navigation.PushModalAsync(new OfflineCombinedEntryPage(tcs, header, previousEntry, updateEntry, dataset), ConfigManager.Instance.ShowPageAnimations);
            return tcs.Task;
        }
        public OfflineCombinedEntryPage(TaskCompletionSource<DialogResult> tcs, OfflineApplicationHeader header, DataRow previousEntry, DataRow updateEntry, DataTable dataset) 
            : base(true) {
            _tcs = tcs;
            this.OfflineHeader = header;
            this.PreviousEntry = previousEntry;
            this.UpdateEntry = updateEntry;
            // Set before CreateGridPanel runs, because it decides how many grid columns are
            // created and where BuildControls wraps to a new row.
            this.NumberOfColumns = 1;
            this._dataset = dataset;
            // Created before CreateGridPanel, since building the controls adds to this dictionary.
            this.Controls = new Dictionary<string, View>(StringComparer.InvariantCultureIgnoreCase);
            this._lblTitle.Text = header.Code;
            this.PromptText = "";
            _slScrollView.Content = _slDialogContent;
            this.CreateGridPanel();
        }
        protected override void OnAppearing() {
            // Handlers are attached here and detached in OnDisappearing as a pair. This keeps them
            // from stacking if the page appears again, and stops the app-wide Enter key event from
            // reaching a page that is gone.
            this.OnBackPressed += EditablePanelDialog_OnBackPressed;
            this._OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            this._OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;
            App.KeyManager.EnterPressed += KeyManager_EnterPressed;
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
            base.OnAppearing();
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
            // Runs after the controls exist, moving focus to the first control that still looks
            // empty.
            this.FocusFirstEmptyControl();
        }        
        protected override void OnDisappearing() {
            this.OnBackPressed -= EditablePanelDialog_OnBackPressed;
            this._OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            this._OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;
            App.KeyManager.EnterPressed -= KeyManager_EnterPressed;
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
            base.OnDisappearing();
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
            // Clears focus from text and numeric entries as the page leaves the screen.
            this.UnFocusAllControls();
        }        
        private async void KeyManager_EnterPressed(object sender, KeyPressedEventArgs e) {
            // Marks the key as handled so nothing else reacts to this Enter; pressing Enter acts
            // like tapping OK, including validation.
            e.Handled = true;
            await this.DoOK();
        }
        private async void EditablePanelDialog_OnBackPressed(object sender, EventArgs e) {
            if (_closing) return;
            // Set before the awaited pop so a second back press during the animation returns at
            // the check above.
            _closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            this._tcs.SetResult(DialogResult.Cancel);
        }
        private async void BtnCancel_Clicked(object sender, EventArgs e) {
            if (_closing) return;
            _closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            this._tcs.SetResult(DialogResult.Cancel);
        }
        private async void BtnOk_Clicked(object sender, EventArgs e) {
            await DoOK();
        }
        /// <summary>
        /// Validation runs first; only when every required field passes are values written to a row
        /// and the page closed with OK.
        /// </summary>
        private async Task DoOK() {
            if (await this.ValidateValues()) {
                if (this.UpdateEntry == null) {
                    // New row gets every field's value. A field without a control takes
                    // PreviousEntry's value through GetControlValue.
                    DataRow dr = _dataset.NewRow();
                    foreach (OfflineApplicationField field in this.OfflineHeader.Fields) {
                        dr[field.FieldName] = this.GetControlValue(field);
                    }
                    _dataset.Rows.Add(dr);
                }
                else {
                    foreach (OfflineApplicationField field in this.OfflineHeader.Fields) {
                        this.UpdateEntry[field.FieldName] = this.GetControlValue(field);
                    }
                }
                // The guard comes after the row is written, so the page closes and SetResult runs
                // only once even if Enter and the OK button both reach this point.
                if (_closing) return;
                _closing = true;
                await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
                this._tcs.SetResult(DialogResult.OK);
            }
        }
        /// <summary>
        /// Stops at the first required field that fails, focusing its control and awaiting the
        /// error message, and returns false. Fields without a control are skipped because their
        /// values are carried over from the previous row.
        /// </summary>
        private async Task<bool> ValidateValues() {
            bool validated = true;
            foreach (OfflineApplicationField field in this.OfflineHeader.Fields) {
                // Boolean and Date fields fall through the switch untouched; validated is still
                // true at that point because the loop breaks on the first false.
                if (field.Required && Controls.ContainsKey(field.FieldName)) {
                    switch (field.DataType) {
                        case FieldDataType.String:
                            validated = !string.IsNullOrEmpty(((Entry)Controls[field.FieldName]).Text);
                            break;
                        case FieldDataType.Integer:
                        case FieldDataType.Decimal:
                            // A required number counts as missing when it is zero, so 0 can never
                            // be saved for a required Integer or Decimal field.
                            validated = ((NumericEntry)Controls[field.FieldName]).GetValueAsDecimal() != 0;
                            break;
                        case FieldDataType.Option:
                            validated = ((Picker)Controls[field.FieldName]).SelectedItem != null;
                            break;
                    }
                    if (!validated) {
                        Controls[field.FieldName].Focus();
                        await Messages.ShowError(null, string.Format(TranslationManager.Instance.GetTranslation("err_must_enter_value_for"), field.Caption));
                        break;
                    }
                }
            }
            return validated;
        }
        private void CreateGridPanel() {
            this.GridPanel = new Grid();
            this.GridPanel.RowSpacing = 10;
            this.GridPanel.ColumnSpacing = 0;
            // One star-width column per configured column, so every column gets an equal share of
            // the width.
            for (int colIndex = 0; colIndex < this.NumberOfColumns; colIndex++) {
                this.GridPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }
            this._slDialogContent.Children.Add(this.GridPanel);
            this.BuildControls();
        }
        /// <summary>
        /// Fields fill the grid left to right, starting a new Auto-height row whenever colIndex
        /// wraps back to 0. With NumberOfColumns = 1, fields A, B and C land in rows 0, 1 and 2.
        /// </summary>
        private void BuildControls() {
            int colIndex = 0;
            int rowIndex = -1;

            foreach (OfflineApplicationField field in this.OfflineHeader.Fields) {
                if (colIndex == 0) {
                    this.GridPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    rowIndex += 1;
                }
                // RepeatAndSkip fields get no control once there is a previous row, but colIndex
                // still advances. In the one-column case the skipped field leaves an empty
                // Auto-height row.
                if (!(field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndSkip && this.PreviousEntry != null)) {
                    this.AddControl(field, colIndex, rowIndex);
                }
                colIndex += 1;
                if (colIndex == this.NumberOfColumns) {
                    colIndex = 0;
                }
            }
        }
        /// <summary>
        /// Wraps the label and the control in a vertical stack placed in one grid cell. It also
        /// registers the control under its field name; a duplicate name, ignoring case, makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private void AddControl(OfflineApplicationField field, int colIndex, int rowIndex) {
            WMDMLabel lbl = new WMDMLabel() { Text = field.Prompt, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center  };
            View ctrl = null;
            switch (field.DataType) {
                case FieldDataType.Boolean:
                    ctrl = this.CreateBooleanControl(field);
                    break;
                case FieldDataType.Option:
                    ctrl = this.CreateOptionControl(field);
                    break;
                case FieldDataType.String:
                    ctrl = this.CreateStringControl(field);
                    break;
                case FieldDataType.Integer:
                    ctrl = this.CreateNumericControl(field, true);
                    break;
                case FieldDataType.Decimal:
                    ctrl = this.CreateNumericControl(field, false);
                    break;
                case FieldDataType.Date:
                    ctrl = this.CreateDateControl(field);
                    break;
            }
            this.Controls.Add(field.FieldName, ctrl);
            StackLayout panel = new StackLayout() { Margin = new Thickness(0), Padding = new Thickness(0), Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
            lbl.VerticalOptions = LayoutOptions.FillAndExpand;
            lbl.VerticalTextAlignment = TextAlignment.Start;
            panel.Children.Add(lbl);

            ctrl.VerticalOptions = LayoutOptions.FillAndExpand;
            panel.Children.Add(ctrl);
            // Only this last assignment is in effect, so the control sits at the bottom of its
            // stack under the label.
            ctrl.VerticalOptions = LayoutOptions.End;

            this.GridPanel.Children.Add(panel, colIndex, rowIndex);
            Grid.SetColumnSpan(ctrl, 1);
        }
        /// <summary>
        /// A RepeatAndShow value from the previous row takes the place of the default. A value from
        /// UpdateEntry then overrides both, whether it is stored as a bool, as written by
        /// GetControlValue, or as a string.
        /// </summary>
        private View CreateBooleanControl(OfflineApplicationField field) {
            Xamarin.Forms.Switch test = new Xamarin.Forms.Switch() {  HorizontalOptions = LayoutOptions.Start};
            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && this.PreviousEntry != null) {
                test.IsToggled = CommonFunctions.GetBool(this.PreviousEntry[field.FieldName]);
            }
            else if (!string.IsNullOrEmpty(field.DefaultValue)) {
                test.IsToggled = CommonFunctions.GetBool(field.DefaultValue);
            }
            if (this.UpdateEntry != null) {
                if (this.UpdateEntry[field.FieldName] is bool) {
                    test.IsToggled = (bool)this.UpdateEntry[field.FieldName];
                }
                else {
                    test.IsToggled = CommonFunctions.GetBool((string)this.UpdateEntry[field.FieldName]);
                }
            }
            return test;
        }
        /// <summary>
        /// Starting selection is chosen as default, then previous row for RepeatAndShow, then the
        /// edited row. With options A, B and C and a starting value of B, SelectedIndex becomes 1.
        /// </summary>
        private View CreateOptionControl(OfflineApplicationField field) {
            Picker picker = new Picker() { HorizontalOptions = LayoutOptions.FillAndExpand, Title = field.Caption, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) };
            foreach (string optionValue in field.OptionValues) {
                picker.Items.Add(optionValue);
            }
            string defaultOption = field.DefaultValue;
            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && this.PreviousEntry != null) {
                defaultOption = (string)this.PreviousEntry[field.FieldName];
            }
            if (this.UpdateEntry != null) {
                defaultOption = (string)this.UpdateEntry[field.FieldName];
            }
            // A value not found among the options gives IndexOf -1, which leaves the picker with
            // no selection; a required Option field then fails validation until one is picked.
            picker.SelectedIndex = field.OptionValues.IndexOf(defaultOption);
            return picker;
        }

        /// <summary>
        /// Same order as the picker, ending with the edited row's value; the cell must hold a
        /// string, or the cast throws InvalidCastException.
        /// </summary>
        private View CreateStringControl(OfflineApplicationField field) {
            WMDMEntry entry = new WMDMEntry() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand };
            string strValue = field.DefaultValue;
            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && this.PreviousEntry != null) {
                strValue = (string)this.PreviousEntry[field.FieldName];
            }
            if (this.UpdateEntry != null) {
                strValue = (string)this.UpdateEntry[field.FieldName];
            }
            entry.Text = strValue;
            return entry;
        }

        /// <summary>
        /// Integer fields use zero decimal places and Decimal fields use the configured count.
        /// ToString is used instead of a cast here, so a stored int or decimal from GetControlValue
        /// loads without a cast error.
        /// </summary>
        private View CreateNumericControl(OfflineApplicationField field, bool isInteger) {
            int decimalPlaces = 0;
            if (!isInteger) {
                decimalPlaces = ConfigManager.Instance.DecimalPlaces;
            }
            NumericEntry entry = new NumericEntry() { DecimalPlaces = decimalPlaces, FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize), TextColor = Color.Black };
            string strValue = field.DefaultValue;

            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && this.PreviousEntry != null) {
                strValue = this.PreviousEntry[field.FieldName].ToString();
            }
            if (this.UpdateEntry != null) {
                strValue = this.UpdateEntry[field.FieldName].ToString();
            }
            // An empty default or an empty cell becomes "0" before parsing, so the entry always
            // starts with a number. FocusFirstEmptyControl then treats that 0 as empty.
            if (string.IsNullOrEmpty(strValue)) {
                strValue = "0";
            }
            if (isInteger) {
                entry.Text = CommonFunctions.GetInt(strValue, 0).ToString();
            }
            else {
                entry.Text = CommonFunctions.GetDecimal(strValue).ToString();
            }

            return entry;
        }

        /// <summary>
        /// Starts at the current date and time unless a previous or edited row supplies a value.
        /// </summary>
        private View CreateDateControl(OfflineApplicationField field) {
            DatePicker picker = new DatePicker() { Format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern };

            DateTime dt = DateTime.Now;
            if (field.RepeatMode == OfflineApplicationField.RepeatModeOption.RepeatAndShow && this.PreviousEntry != null) {
                // The stored value is the short date string written by GetControlValue and is
                // parsed with the current culture, so it reads back correctly only under the same
                // culture that wrote it.
                dt = DateTime.Parse((string)this.PreviousEntry[field.FieldName]);
            }
            if (this.UpdateEntry != null) {
                dt = DateTime.Parse((string)this.UpdateEntry[field.FieldName]);
            }
            picker.Date = dt;
            return picker;
        }

        /// <summary>
        /// Converts each control back to the value stored in the row: bool for Boolean, the
        /// selected text or "" for Option, the entry text for String, integer or decimal for
        /// numbers, and a current-culture short date string for Date.
        /// </summary>
        private object GetControlValue(OfflineApplicationField field) {
            object returnValue = null;
            if (!Controls.ContainsKey(field.FieldName)) {
                // Reached for RepeatAndSkip fields, which have no control, so the previous row's
                // value is carried into the saved row unchanged.
                returnValue = PreviousEntry[field.FieldName];
            }
            else {
                switch (field.DataType) {
                    case FieldDataType.Boolean:
                        returnValue = ((Xamarin.Forms.Switch)Controls[field.FieldName]).IsToggled;
                        break;
                    case FieldDataType.Option:
                        if (((Picker)Controls[field.FieldName]).SelectedItem == null) {
                            returnValue = "";
                        }
                        else {
                            returnValue = ((Picker)Controls[field.FieldName]).SelectedItem.ToString();
                        }
                        break;
                    case FieldDataType.String:
                        returnValue = ((Entry)Controls[field.FieldName]).Text;
                        break;
                    case FieldDataType.Integer:

                        returnValue = ((NumericEntry)Controls[field.FieldName]).GetValueAsInteger();
                        break;
                    case FieldDataType.Decimal:
                        returnValue = ((NumericEntry)Controls[field.FieldName]).GetValueAsDecimal();
                        break;
                    case FieldDataType.Date:
                        returnValue = ((DatePicker)Controls[field.FieldName]).Date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                        break;
                }
            }
            return returnValue;
        }
        protected OfflineApplicationField GetFieldFromFieldName(string fieldname) {
            // Compares names case-sensitively, unlike the Controls dictionary. A key differing
            // only by case finds no field and is skipped by the callers' null checks.
            return this.OfflineHeader.Fields.FirstOrDefault(f => f.FieldName.Equals(fieldname));
        }

        /// <summary>
        /// Returns null instead of throwing when no control was built for the name.
        /// </summary>
        protected object GetControlByFieldName(string fieldname) {
            object ctrl = null;
            if (this.Controls.ContainsKey(fieldname)) {
                ctrl = this.Controls[fieldname];
            }
            return ctrl;
        }

        /// <summary>
        /// Returns an empty string when index is past the end of the keys; a negative index passes
        /// the check and makes ElementAt throw ArgumentOutOfRangeException.
        /// </summary>
        protected string GetFieldNameByControlIndex(int index) {
            string fieldname = string.Empty;

            if (this.Controls.Keys.Count > index) {
                fieldname = this.Controls.Keys.ElementAt(index);
            }
            return fieldname;
        }
        /// <summary>
        /// Only String, Integer and Decimal controls are unfocused; switches, pickers and date
        /// pickers are left as they are.
        /// </summary>
        protected void UnFocusAllControls() {
            foreach (string fieldName in this.Controls.Keys) {
                object ctrl = this.GetControlByFieldName(fieldName);
                OfflineApplicationField field = this.GetFieldFromFieldName(fieldName);
                if (ctrl != null && field != null) {
                    switch (field.DataType) {
                        case FieldDataType.String:
                            ((WMDMEntry)Controls[field.FieldName]).Unfocus();
                            break;
                        case FieldDataType.Integer:
                            ((NumericEntry)Controls[field.FieldName]).Unfocus();
                            break;
                        case FieldDataType.Decimal:
                            ((NumericEntry)Controls[field.FieldName]).Unfocus();
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Walks the controls in dictionary order and focuses the first one whose value counts as
        /// empty, then stops.
        /// </summary>
        protected void FocusFirstEmptyControl() {
            foreach (string fieldName in this.Controls.Keys) {
                object ctrl = this.GetControlByFieldName(fieldName);
                OfflineApplicationField field = this.GetFieldFromFieldName(fieldName);
                if (ctrl != null && field != null) {
                    switch (field.DataType) {
                        case FieldDataType.Boolean:
                            ((Xamarin.Forms.Switch)Controls[field.FieldName]).Focus();
                            // A Boolean control has no empty state, so whenever one is reached
                            // before any empty control it takes focus and ends the search.
                            return;
                        case FieldDataType.Option:
                            Picker listPicker = (Picker)Controls[field.FieldName];
                            if (listPicker.SelectedItem == null || string.IsNullOrEmpty(listPicker.SelectedItem.ToString())) {
                                listPicker.Focus();
                                return;
                            }
                            break;
                        case FieldDataType.String:
                            WMDMEntry entryString = ((WMDMEntry)Controls[field.FieldName]);
                            if (string.IsNullOrEmpty(entryString.Text)) {
                                entryString.Focus();
                                return;
                            }
                            break;
                        case FieldDataType.Integer:
                            NumericEntry entryNumber = ((NumericEntry)Controls[field.FieldName]);
                            // Zero counts as empty, matching ValidateValues, so a numeric entry
                            // that started at 0 is picked as the focus target.
                            if (entryNumber.GetValueAsInteger() == 0) {
                                entryNumber.Focus();
                                return;
                            }
                            break;
                        case FieldDataType.Decimal:
                            NumericEntry entryDecimal = ((NumericEntry)Controls[field.FieldName]);
                            if (entryDecimal.GetValueAsDecimal() == 0) {
                                entryDecimal.Focus();
                                return;
                            }
                            break;
                        case FieldDataType.Date:
                            DatePicker datePicker = ((DatePicker) Controls[field.FieldName]);
                            // CreateDateControl always fills the picker from the current time or a
                            // stored row value, so this matches only when that value equals the
                            // configured MinDate.
                            if (datePicker.Date == ConfigManager.Instance.MinDate) {
                                datePicker.Focus();
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
