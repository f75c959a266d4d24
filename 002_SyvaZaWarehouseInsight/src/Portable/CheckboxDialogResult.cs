/*
 * Carries a checkbox dialog's outcome: the ticked state in Value and how the dialog was closed in
 * DialogResult.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class CheckboxDialogResult
    {
        public bool Value { get; set; }
        public DialogResult DialogResult { get; set; }

        public CheckboxDialogResult(bool value, DialogResult result)
        {
            this.Value = value;
            this.DialogResult = result;
        }
    }
}
