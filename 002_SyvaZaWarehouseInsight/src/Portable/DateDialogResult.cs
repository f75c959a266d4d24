/*
 * Pairs a chosen date with the dialog result so a date prompt returns both at once; the
 * constructor sets each.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;
using System;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class DateDialogResult
    {
        public DateTime DisplayDate { get; set; }
        public DialogResult DialogResult { get; set; }

        public DateDialogResult(DateTime value, DialogResult result)
        {
            DisplayDate = value;
            DialogResult = result;
        }
    }
}
