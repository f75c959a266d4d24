/*
 * Carries an option-choosing dialog's outcome: the chosen option's text and index, plus how the
 * dialog was closed, all set by the constructor.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class ChooseOptionDialogResult
    {
        public string OptionText { get; set; }
        public int OptionIndex { get; set; }
        public DialogResult DialogResult { get; set; }

        public ChooseOptionDialogResult(string text, int index, DialogResult result)
        {
            this.OptionText = text;
            this.OptionIndex = index;
            this.DialogResult = result;
        }

    }
}
