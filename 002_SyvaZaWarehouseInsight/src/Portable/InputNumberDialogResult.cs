/*
 * Pairs the entered decimal with the dialog result so a number prompt returns both from one call;
 * the constructor sets each.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class InputNumberDialogResult
    {
        public decimal OutputValue { get; set; }
        public DialogResult DialogResult { get; set; }

        public InputNumberDialogResult(decimal value, DialogResult result)
        {
            OutputValue = value;
            DialogResult = result;
        }
    }
}
