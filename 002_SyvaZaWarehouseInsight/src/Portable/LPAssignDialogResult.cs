/*
 * Carries a dialog's outcome: its result, decimal amounts keyed by string, and an update action.
 */
using System.Collections.Generic;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class LPAssignDialogResult
    {
        public Enums.DialogResult DialogResult { get; set; }
        public Dictionary<string, decimal> Lines { get; set; }
        public Enums.LPUpdateAction UpdatingAction { get; set; }
    }
}
