/*
 * Builds Xamarin.Forms input controls for the fields of a quantity extension header and appends
 * them to a StackLayout. BuildExtensionsControlsAsync walks the header's Extensions in order and,
 * by DataType, awaits one of six creators. Each creator awaits a default value from
 * QuantityExtensionManager, stores it in field.ResultValue, and adds a caption label whose text is
 * resolved by EquationSolver.SolveText with the same context. It then stores the input view in
 * field.ControlView and wires a change handler that keeps ResultValue in step with the control.
 * Because each creator is awaited before the next starts, controls appear in field order, each
 * label directly above its input.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.MathSolver;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using Xamarin.Forms;

#endregion

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
    /// <summary>
    /// Holds only static methods and keeps no state between calls; a control's state lives on its
    /// QuantityExtensionField and in the closures of its event handlers.
    /// </summary>
    public class QuantityExtensionControlBuilder
    {
        #region individul controls

        /// <summary>
        /// Builds a text entry with a calendar image beside it. The entry text is the field's
        /// value; tapping the image opens a date dialog seeded from that text and writes the picked
        /// date back into the entry.
        /// </summary>
        public static async Task CreateExtDateField(QuantityExtensionField field,
            Dictionary<string, object> context,
            INavigation navigation,
            StackLayout layout)
        {
            var defaultValue = await QuantityExtensionManager.Instance
                .GetExtControlDefaultValue(field.DefaultEventID, "", context);
            // ResultValue is set before any control exists, so the field already has a result if
            // the user never edits it.
            field.ResultValue = defaultValue;

            var label = new WMDMLabel
                           {Text = field.Caption, HorizontalOptions = LayoutOptions.Start};
            // The caption is resolved against the context, so the shown label text can differ from
            // field.Caption.
            label.Text = EquationSolver.SolveText(label.Text, context);

            var entry = new WMDMEntry
                           {Text = defaultValue};
            field.ControlView = entry;

            // ResultValue follows the raw entry text, not a parsed date; the text is only parsed
            // when the calendar image is tapped.
            entry.TextChanged += async (sender, e) =>
            {
                try
                {
                    field.ResultValue = entry.Text;
                }
                catch (Exception exception)
                {
                    // Refocusing is posted to the main thread and delayed 100 ms, so it runs after
                    // this handler has returned rather than inside it.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(100);
                        entry.Focus();
                    });
                    WMDMExceptionHandle.ShowErrorMessage(null, "", exception, true);
                }
            };
            var img = new Image
            {
                BackgroundColor = Color.Transparent,
                Source = "calendar.png"
            };

            img.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    try
                    {
                        // Disabling the image blocks a second tap from opening another dialog
                        // until the finally block re-enables it, including after a failure.
                        img.IsEnabled = false;

                        var selectedDate = DateTime.Now;
                        // Empty text opens the dialog at the current date. Any other text goes
                        // through DateTime.Parse with the current culture; text that does not
                        // parse throws into the catch, which refocuses the entry and reports the
                        // error tagged "Ext_Calendar_Clicked".
                        if (!entry.Text.Equals(""))
                        {
                            selectedDate = DateTime.Parse(entry.Text);
                        }
                        var result = await ChooseDateDialog.ShowChooseDateDialog(navigation,
                            "Choose Date", "", selectedDate, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                        if (result.DialogResult == DialogResult.OK)
                        {
                            // Formatting uses the same short date pattern passed to the dialog, so
                            // the next tap can parse the text back under the same culture. Setting
                            // Text raises TextChanged, which updates ResultValue.
                            entry.Text = result.DisplayDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                        }
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Task.Delay(100);
                            entry.Focus();
                        });
                        WMDMExceptionHandle.ShowErrorMessage(null, "Ext_Calendar_Clicked", ex, true);
                    }
                    finally
                    {
                        img.IsEnabled = true;

                    }
                })
            });


            // One star row and two columns: the entry takes the remaining width and the image a
            // fixed 40 units. Zero spacing places the two side by side with no gap.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition
            { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            { Width = new GridLength(40) });

            grid.Children.Add(entry, 0, 0);
            grid.Children.Add(img, 1, 0);
            grid.RowSpacing = 0;
            grid.ColumnSpacing = 0;
            layout.Children.Add(label);
            layout.Children.Add(grid);
        }

        /// <summary>
        /// Plain text field: ResultValue starts as the default text and afterwards is always the
        /// entry's current string.
        /// </summary>
        public static async Task CreateExtTextField(QuantityExtensionField field, Dictionary<string, object> context,
            StackLayout layout)
        {
            var defaultValue = await QuantityExtensionManager.Instance
                .GetExtControlDefaultValue(field.DefaultEventID, "", context);
            field.ResultValue = defaultValue;

            var label = new WMDMLabel
                           {Text = field.Caption, HorizontalOptions = LayoutOptions.Start};
            label.Text = EquationSolver.SolveText(label.Text, context);

            var entry = new WMDMEntry
                           {Text = defaultValue};

            field.ControlView = entry;

            entry.TextChanged += async (sender, e) =>
            {
                try
                {
                    field.ResultValue = entry.Text;
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(100);
                        entry.Focus();
                    });
                    WMDMExceptionHandle.ShowErrorMessage(null, "", ex, true);
                }
            };
            layout.Children.Add(label);
            layout.Children.Add(entry);
        }

        /// <summary>
        /// Integer field: ResultValue starts as the default text and, after the first edit, holds
        /// the value from GetValueAsInteger, so its runtime type changes.
        /// </summary>
        public static async Task CreateExtIntegerField(QuantityExtensionField field,
            Dictionary<string, object> context,
            StackLayout layout)
        {
            var defaultValue = await QuantityExtensionManager.Instance
                .GetExtControlDefaultValue(field.DefaultEventID, "", context);
            field.ResultValue = defaultValue;

            var label = new WMDMLabel
                           {Text = field.Caption, HorizontalOptions = LayoutOptions.Start};
            label.Text = EquationSolver.SolveText(label.Text, context);

            // DecimalPlaces is 0 here. The font size comes from the configured default label size,
            // matching the decimal and option controls.
            var entry = new NumericEntry
            {
                Text = defaultValue.ToString(),
                DecimalPlaces = 0,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                TextColor = Color.Black
            };
            field.ControlView = entry;

            entry.TextChanged += async (sender, e) =>
            {
                try
                {
                    // If conversion throws, ResultValue keeps its previous value, the error is
                    // shown, and focus returns to the entry.
                    field.ResultValue = entry.GetValueAsInteger();
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(100);
                        entry.Focus();
                    });
                    WMDMExceptionHandle.ShowErrorMessage(null, "", ex, true);
                }
            };
            layout.Children.Add(label);
            layout.Children.Add(entry);
        }

        /// <summary>
        /// Same as the integer field, but decimalPlaces comes from the caller, so every decimal
        /// field built in one BuildExtensionsControlsAsync call shares the same precision.
        /// </summary>
        public static async Task CreateExtDecimalField(QuantityExtensionField field, int decimalPlaces,
            Dictionary<string, object> context,
            StackLayout layout)
        {
            var defaultValue = await QuantityExtensionManager.Instance
                .GetExtControlDefaultValue(field.DefaultEventID, "", context);
            field.ResultValue = defaultValue;

            var label = new WMDMLabel
                           {Text = field.Caption, HorizontalOptions = LayoutOptions.Start};
            label.Text = EquationSolver.SolveText(label.Text, context);

            var entry = new NumericEntry
            {
                Text = defaultValue.ToString(),
                DecimalPlaces = decimalPlaces,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                TextColor = Color.Black
            };
            field.ControlView = entry;

            entry.TextChanged += async (sender, e) =>
            {
                try
                {
                    // After an edit ResultValue holds the result of GetValueAsDecimal instead of
                    // the default text.
                    field.ResultValue = entry.GetValueAsDecimal();
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(100);
                        entry.Focus();
                    });
                    WMDMExceptionHandle.ShowErrorMessage(null, "", ex, true);
                }
            };
            layout.Children.Add(label);
            layout.Children.Add(entry);
        }

        /// <summary>
        /// Boolean field shown as a Switch. Here "0" is passed to the default lookup instead of the
        /// empty string the other creators use, and CommonFunctions.GetBool turns the returned text
        /// into the initial toggle state.
        /// </summary>
        public static async Task CreateExtBooleanField(QuantityExtensionField field,
            Dictionary<string, object> context,
            StackLayout layout)
        {
            var defaultValue = await QuantityExtensionManager.Instance
                .GetExtControlDefaultValue(field.DefaultEventID, "0", context);
            field.ResultValue = defaultValue;

            var label = new WMDMLabel
                           {Text = field.Caption, HorizontalOptions = LayoutOptions.Start};
            label.Text = EquationSolver.SolveText(label.Text, context);

            var entry = new Switch            
            {
                IsToggled = CommonFunctions.GetBool(defaultValue),
                HorizontalOptions = LayoutOptions.Start
            };

            field.ControlView = entry;

            entry.Toggled += async (sender, e) =>
            {
                try
                {
                    // Once toggled, ResultValue holds a bool rather than the default text.
                    field.ResultValue = entry.IsToggled;
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(100);
                        entry.Focus();
                    });
                    WMDMExceptionHandle.ShowErrorMessage(null, "", ex, true);
                }
            };
            layout.Children.Add(label);
            layout.Children.Add(entry);
        }

        /// <summary>
        /// Option field built from a comma-separated default: the first element names the item to
        /// select and the remaining elements become the picker items. For "B,A,B,C" the items are
        /// A, B and C, the selected index is 1, and ResultValue becomes "B".
        /// </summary>
        public static async Task CreateExtOptionField(QuantityExtensionField field,
            Dictionary<string, object> context,
            StackLayout layout)
        {
            var defaultValue = await QuantityExtensionManager.Instance
                .GetExtControlDefaultValue(field.DefaultEventID, "", context);
            field.ResultValue = defaultValue;

            var label = new WMDMLabel
                           {Text = field.Caption, HorizontalOptions = LayoutOptions.Start};
            label.Text = EquationSolver.SolveText(label.Text, context);

            var entry = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Title = field.Caption,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };
            field.ControlView = entry;

            // The handler is attached before the items are filled, so setting SelectedIndex during
            // setup runs it and records the initial selection in both SelectedIndex and
            // ResultValue.
            entry.SelectedIndexChanged += async (sender, e) =>
            {
                try
                {
                    field.SelectedIndex = entry.SelectedIndex;
                    // ResultValue holds the item text, while field.SelectedIndex keeps its
                    // position in the picker list.
                    field.ResultValue = entry.SelectedItem.ToString();
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(100);
                        entry.Focus();
                    });
                    WMDMExceptionHandle.ShowErrorMessage(null, "", ex, true);
                }
            };

            var items = new List<string>(defaultValue.Split(new char[] { ',' }));
            if (items.Count > 0)
            {
                var selectedItem = items[0];
                // The whole comma-separated default is replaced by an empty result; only a
                // selection, including the initial one, sets a real value.
                field.ResultValue = "";
                // The first element is removed, so it only marks the selection and is not offered
                // as a choice unless it also appears later in the list.
                items.RemoveAt(0);
                foreach (var item in items)
                {
                    entry.Items.Add(item);
                }

                // A default with no comma leaves the picker empty, with nothing selected and
                // ResultValue empty. If the first element matches none of the items, IndexOf
                // returns -1 and nothing is selected.
                if (entry.Items.Count > 0)
                {
                    entry.SelectedIndex = entry.Items.IndexOf(selectedItem);
                }
            }

            layout.Children.Add(label);
            layout.Children.Add(entry);
        }

        #endregion

        /// <summary>
        /// Entry point for building every extension control of a header into one layout. A DataType
        /// with no matching case adds nothing.
        /// </summary>
        public static async Task BuildExtensionsControlsAsync(QuantityExtensionHeader qtyExtension,
            int decimalPlaces, Dictionary<string, object> context,
            INavigation navigation,
            StackLayout layout)
        {
            // One try block wraps the whole loop. An exception from any creator stops the loop,
            // leaves the controls already added in the layout, and shows a single error message.
            try
            {
                foreach (var field in qtyExtension.Extensions)
                {
                    switch (field.DataType)
                    {
                        case FieldDataType.Date:
                            await CreateExtDateField(field, context, navigation, layout);
                            break;
                        case FieldDataType.String:
                            await CreateExtTextField(field, context, layout);
                            break;
                        case FieldDataType.Integer:
                            await CreateExtIntegerField(field, context, layout);
                            break;
                        case FieldDataType.Decimal:
                            await CreateExtDecimalField(field, decimalPlaces, context, layout);
                            break;
                        case FieldDataType.Boolean:
                            await CreateExtBooleanField(field, context, layout);
                            break;
                        case FieldDataType.Option:
                            await CreateExtOptionField(field, context, layout);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "", ex, true);
            }
        }
    }
}
