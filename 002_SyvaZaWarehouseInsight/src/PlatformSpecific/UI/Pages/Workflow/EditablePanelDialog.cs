/*
 * Builds a modal form from a dictionary of column properties and one data row. It places a caption
 * and an editor for each visible field in a grid with a set number of fields per row, and returns
 * the edited values through a TaskCompletionSource. The constructor lays out the grid:
 * BuildControls walks the columns in order, and AddControl picks a control from the field's editor
 * and data type, recording editable ones in Controls. On OK or Enter, GetResultData reads each
 * recorded control into a result dictionary, while Cancel and back return Cancel with no data. The
 * _closing flag lets only the first close path pop the page and complete the task.
 */
namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;

    using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
    using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;

    using SyvaZa.WarehouseInsight.Portable;
    using SyvaZa.WarehouseInsight.Portable.Enums;

    using Xamarin.Forms;

    /// <summary>
    /// Outcome of the dialog: on OK, ResultData holds the edited values keyed by column name; on
    /// Cancel it is null.
    /// </summary>
    public class EditablePanelDialogResult
    {
        public Dictionary<string, object> ResultData { get; set; }
        public DialogResult DialogResult { get; set; }

        public EditablePanelDialogResult()
        {
        }
        
        public EditablePanelDialogResult(DialogResult result, Dictionary<string, object> data)
        {
            this.DialogResult = result;
            this.ResultData = data;
        }
    }

    /// <summary>
    /// A dialog for viewing and editing the fields of a data row.
    /// </summary>
    public class EditablePanelDialog : BaseOKCancelDialogPage
    {
        /// <summary>
        /// Completed once, after the page is popped, by whichever close path first sets _closing.
        /// </summary>
        private TaskCompletionSource<EditablePanelDialogResult> _tcs;

        /// <summary>
        /// Set by the first close path; later OK, Enter, Cancel or back presses return without
        /// touching the task, because a second SetResult would throw.
        /// </summary>
        private bool _closing;


        private DataRow RowData { get; set; }
        private Dictionary<string, ColumnProperty> Columns { get; set; }
        private bool LabelsOnTop { get; set; }
        private int NumberOfColumns { get; set; }
        /// <summary>
        /// Editable controls keyed by column name. Read-only label fields are never added here, so
        /// they are absent from the result.
        /// </summary>
        private Dictionary<string, View> Controls { get; set; }
        /// <summary>
        /// For each picker field of the Option type, maps a position in the picker to the option's
        /// index in OptionValues; the two differ once blank options are skipped.
        /// </summary>
        private Dictionary<string, Dictionary<int, int>> PickerOptionMap { get; set; }
        private Grid GridPanel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditablePanelDialog"/> class.
        /// </summary>
        /// <param name="tcs">
        /// The TCS.
        /// </param>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="prompt">
        /// The prompt.
        /// </param>
        /// <param name="rowdata">
        /// The row holding the initial values.
        /// </param>
        /// <param name="columns">
        /// The fields to show.
        /// </param>
        /// <param name="numColumns">
        /// The number of fields per row.
        /// </param>
        /// <param name="labelsOnTop">
        /// Whether captions are shown above the fields.
        /// </param>
        public EditablePanelDialog(TaskCompletionSource<EditablePanelDialogResult> tcs, string title, string prompt, DataRow rowdata, Dictionary<string, ColumnProperty> columns, int numColumns, bool labelsOnTop) : base(true)
        {
            this._tcs = tcs;
            this.RowData = rowdata;
            this.Columns = columns;
            this.NumberOfColumns = numColumns;
            this.LabelsOnTop = labelsOnTop;
            // Both lookups ignore case, so names that differ only in case count as the same key,
            // and adding such a duplicate to Controls throws.
            this.Controls = new Dictionary<string, View>(StringComparer.InvariantCultureIgnoreCase);
            this.PickerOptionMap = new Dictionary<string, Dictionary<int, int>>(StringComparer.InvariantCultureIgnoreCase);
            this._lblTitle.Text = title;
            this.PromptText = prompt;

            // The grid is built here rather than in OnAppearing, so the controls are created once
            // and keep their values if the page appears again.
            this.CreateGridPanel();

            this._OkCancelBar.KeyboardButton.IsVisible = false;
        }

        #region events

        /// <summary>
        /// Hooking up events for page navigation and hardware button presses.
        /// </summary>
        protected override void OnAppearing()
        {
            this.OnBackPressed += this.EditablePanelDialog_OnBackPressed;
            this._OkCancelBar.OKButton.Clicked += this.BtnOk_Clicked;
            this._OkCancelBar.CancelButton.Clicked += this.BtnCancel_Clicked;

            // Every key press reaches KeyManager_KeyPressed while the page is showing; the handler
            // is removed again in OnDisappearing.
            App.KeyManager.KeyPressed += this.KeyManager_KeyPressed;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.OnBackPressed -= this.EditablePanelDialog_OnBackPressed;
            this._OkCancelBar.OKButton.Clicked -= this.BtnOk_Clicked;
            this._OkCancelBar.CancelButton.Clicked -= this.BtnCancel_Clicked;

            App.KeyManager.KeyPressed -= this.KeyManager_KeyPressed;
            base.OnDisappearing();
        }

        private async void KeyManager_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            // Only Enter, compared after upper-casing, confirms the form; other keys are ignored
            // and not marked handled.
            if (e.Key.ToUpper() == "ENTER")
            {
                await this.DoOK();
            }
        }

        /// <summary>
        /// Software Back Button click Event. Closes dialog and returns no result data.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private async void EditablePanelDialog_OnBackPressed(object sender, EventArgs e)
        {
            if (this._closing)
            {
                return;
            }

            this._closing = true;
            // Popping first means the caller resumes only once the dialog is gone.
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            this._tcs.SetResult(new EditablePanelDialogResult() { DialogResult = DialogResult.Cancel, ResultData = null});
        }


        /// <summary>
        /// Generic Back button click event. Closes dialog and returns no result data.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (this._closing)
            {
                return;
            }

            this._closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            this._tcs.SetResult(new EditablePanelDialogResult() { DialogResult = DialogResult.Cancel, ResultData = null });
        }


        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            await this.DoOK();
        }


        public static Task<EditablePanelDialogResult> ShowEditablePanelDialog(INavigation navigation, string title, string prompt, DataRow rowdata, Dictionary<string, ColumnProperty> columns, int numColumns, bool labelsOnTop)
        {

            TaskCompletionSource<EditablePanelDialogResult> tcs = new TaskCompletionSource<EditablePanelDialogResult>();
            
            // The push is not awaited; the returned task completes when the user confirms or
            // cancels.
            navigation.PushModalAsync(new EditablePanelDialog(tcs, title, prompt, rowdata, columns, numColumns, labelsOnTop), ConfigManager.Instance.ShowPageAnimations);

            return tcs.Task;
        }

        private async Task DoOK()
        {
            if (this._closing)
            {
                return;
            }

            this._closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            // GetResultData runs after the pop and reads the controls as the user left them.
            this._tcs.SetResult(new EditablePanelDialogResult() { DialogResult = DialogResult.OK, ResultData = this.GetResultData()});
        }

        #endregion

        private void CreateGridPanel()
        {
            this.GridPanel = new Grid();
            this.GridPanel.RowSpacing = 10;
            this.GridPanel.ColumnSpacing = 0;



            // With labels on top, each field gets one star column. Otherwise it gets an auto-width
            // caption column and a star editor column, so field k uses columns 2k and 2k+1.
            for (int col = 0; col < this.NumberOfColumns; col++)
            {
                if (this.LabelsOnTop)
                {
                    this.GridPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }
                else
                {
                    this.GridPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    this.GridPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }
            }

            // Columns are defined before BuildControls adds rows and places children.
            this._slDialogContent.Children.Add(this.GridPanel);
            
            this.BuildControls();
        }

        /// <summary>
        /// Builds the controls for the visible fields.
        /// </summary>
        private void BuildControls()
        {
            // index is the field's slot within the current grid row, and row is that grid row. A
            // new auto-height row is added whenever index wraps back to 0.
            int index = 0;
            int row = -1;
            foreach (string colkey in this.Columns.Keys)
            {
                if (index == 0)
                {
                    this.GridPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    row++;
                }
                
                ColumnProperty col = this.Columns[colkey];

                // Hidden columns get no control but still use a slot, because index advances for
                // them too. With 2 fields per row and keys a, b (hidden), c: a sits in slot 0 of
                // row 0, slot 1 stays empty, and c starts row 1.
                if (col.Visible)
                {
                    string value = string.Empty;
                    // The value comes from the row's column named by MappingName. It is an empty
                    // string when there is no row or no such column, and DBNull also gives an
                    // empty string.
                    if (this.RowData != null && this.RowData.Table.Columns.Contains(col.MappingName))
                    {
                        value = this.RowData[col.MappingName].ToString();
                    }

                    this.AddControl(col, value, index, row);
                }

                index++;
                
                // Add Rows based on number of columns
                if (index == this.NumberOfColumns)
                {
                    index = 0;
                }
            }
        }

        private void AddControl(ColumnProperty col, string value, int colIndex, int rowIndex)
        {
            Label lblLabel = new Label
            {
                Text = col.Caption,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };




            View control;

            // The control is chosen in this order: None or Label gives a read-only label, CheckBox
            // gives a switch, and ComboBox with options gives a picker. After that the data type
            // decides: a decimal or integer numeric entry, or a text entry for anything else.
            if (col.Editor == FieldEditor.None || col.Editor == FieldEditor.Label)
            {
                control = new Label
                {
                    Text = value,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                };
            }
            else if (col.Editor == FieldEditor.CheckBox)
            {
                control = new Switch
                {
                    IsToggled = CommonFunctions.GetBool(value),
                    HorizontalOptions = LayoutOptions.Start,
                };
                this.Controls.Add(col.Name, control);
            }
            else if (col.Editor == FieldEditor.ComboBox && col.OptionValues.Count > 0)
            {
                // The map exists only for picker fields; GetResultData falls back to the selected
                // text when a position has no entry.
                this.PickerOptionMap[col.Name] = new Dictionary<int, int>();
                int optionNo = 0;
                int pickerPos = 0;

                control = new Picker
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Title = col.Caption,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                };

                this.Controls.Add(col.Name, control);

                foreach (string option in col.OptionValues)
                {
                    // Only add the option if if isn't empty unless it's the first item.
                    // (Weird things happened when we added empty options)
                    if (!option.Trim().Equals(string.Empty) || optionNo == 0)
                    {
                        // Only Option fields record the mapping, so only they return a number
                        // instead of the option text. With options "", "A", " ", "B", the blank
                        // third is skipped, and picker positions 0, 1, 2 map to option numbers 0,
                        // 1, 3.
                        if (col.DataType == FieldDataType.Option)
                        {
                            this.PickerOptionMap[col.Name][pickerPos] = optionNo;
                        }

                        pickerPos++;
                        // int.TryParse writes 0 when value is not a number, so a non-numeric value
                        // matches option 0. It then selects the first item unless a later option's
                        // text equals the value; the last match wins.
                        int valno = -1;
                        int.TryParse(value, out valno);
                        ((Picker)control).Items.Add(option);
                        if (option.Equals(value, StringComparison.CurrentCultureIgnoreCase) || valno == optionNo)
                        {
                            ((Picker)control).SelectedIndex = pickerPos - 1;
                        }
                    }
                    
                    optionNo++;
                }
            }
            else if (col.DataType == FieldDataType.Decimal)
            {
                // Decimal fields use ConfigManager's configured decimal places, while integer
                // fields below use 0.
                control = new NumericEntry
                {
                    Text = CommonFunctions.GetDecimal(value).ToString(),
                    DecimalPlaces = ConfigManager.Instance.DecimalPlaces,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                    TextColor = Color.Black,
                };
                this.Controls.Add(col.Name, control);
            }
            else if (col.DataType == FieldDataType.Integer)
            {
                control = new NumericEntry
                {
                    Text = CommonFunctions.GetInt(value, 0).ToString(),
                    DecimalPlaces = 0,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                    TextColor = Color.Black,
                };
                this.Controls.Add(col.Name, control);
            }
            else
            {
                control = new WMDMEntry
                {
                    Text = value,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                this.Controls.Add(col.Name, control);
            }


            if (this.LabelsOnTop)
            {
                // In labels-on-top mode, the caption and control are stacked in one panel that
                // fills the field's single grid cell.
                StackLayout panel = new StackLayout();
                panel.Margin = 0;
                panel.Padding = 0;
                panel.Orientation = StackOrientation.Vertical;
                panel.HorizontalOptions = LayoutOptions.FillAndExpand;
                panel.VerticalOptions = LayoutOptions.Fill;

                if (col.ShowCaption)
                {
                    lblLabel.VerticalOptions = LayoutOptions.FillAndExpand;
                    lblLabel.VerticalTextAlignment = TextAlignment.Start;
                    panel.Children.Add(lblLabel);
                }

                control.VerticalOptions = LayoutOptions.FillAndExpand;
                panel.Children.Add(control);
                control.VerticalOptions = LayoutOptions.End;

                this.GridPanel.Children.Add(panel, colIndex, rowIndex);
                Grid.SetColumnSpan(control, 1);
            }
            else
            {
                // In side-by-side mode, the caption goes in column 2k and the control in 2k+1;
                // without a caption, the control spans both columns. For colIndex 1, the caption
                // sits in column 2 and the control in column 3.
                control.Margin = new Thickness(5, 0, 0, 0);
                if (col.ShowCaption)
                {
                    this.GridPanel.Children.Add(lblLabel, colIndex * 2, rowIndex);
                    this.GridPanel.Children.Add(control, colIndex * 2 + 1, rowIndex);
                    Grid.SetColumnSpan(control, 1);
                }
                else
                {
                    this.GridPanel.Children.Add(control, colIndex * 2, rowIndex);
                    Grid.SetColumnSpan(control, 2);
                }
                
            }
        }

        private Dictionary<string, object> GetResultData()
        {
            // Results ignore case in their keys and are typed by control: a bool for a switch, the
            // option number or the selected text for a picker, a decimal for a numeric entry, and
            // text for the rest.
            Dictionary<string, object> ret = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            
            foreach(string key in this.Controls.Keys)
            {
                if (this.Controls[key] is Switch)
                {
                    ret.Add(key, ((Switch)this.Controls[key]).IsToggled);
                }
                else if (this.Controls[key] is Picker)
                {
                    // SelectedIndex is -1 when nothing is picked. Positions in the map start at 0,
                    // so -1 is never found, and the text fallback below applies.
                    int i = ((Picker)this.Controls[key]).SelectedIndex;
                    int optionSelected = -1;

                    if (this.PickerOptionMap.ContainsKey(key)
                        && this.PickerOptionMap[key].ContainsKey(i))
                    {
                        optionSelected = this.PickerOptionMap[key][i];
                    }

                    if (optionSelected != -1)
                    {
                        ret.Add(key, optionSelected);
                    }
                    else
                    {
                        // When no item is selected SelectedItem is null and an empty string is returned.
                        ret.Add(key, ((Picker)this.Controls[key]).SelectedItem?.ToString() ?? string.Empty);
                    }
                }
                else if (this.Controls[key] is NumericEntry)
                {
                    // Integer fields come back as decimals too, since both kinds use NumericEntry.
                    ret.Add(key, ((NumericEntry)this.Controls[key]).GetValueAsDecimal());
                }
                else
                {
                    ret.Add(key, ((Entry)this.Controls[key]).Text);
                }
            }
            
            return ret;
        }
    }
}
