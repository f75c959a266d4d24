/*
 * Pairs the entered text with the dialog result so a text prompt returns both; the constructor
 * sets each.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class InputBoxResult
    {
        public string Text { get; set; }
        public DialogResult DialogResult { get; set; }

        public InputBoxResult(string text, DialogResult result)
        {
            Text = text;
            DialogResult = result;
        }
    }
}
