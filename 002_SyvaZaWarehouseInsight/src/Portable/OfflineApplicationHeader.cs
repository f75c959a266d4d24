/*
 * Describes an offline application by code and event ID, with auto-close, entry-mode and auto-send
 * settings. Fields starts as an empty list, so fields can be added without creating it first.
 */
using System.Collections.Generic;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class OfflineApplicationHeader
    {
        public string Code { get; set; }
        public int EventID { get; set; }
        public AutoCloseOption AutoClose { get; set; }
        public EntryModeOption EntryMode { get; set; }
        public bool AutoSend { get; set; }

        public List<OfflineApplicationField> Fields = new List<OfflineApplicationField>();

        public enum AutoCloseOption
        {
            None = 0,
            AfterEntry = 1,
            AfterSend = 2
        }

        public enum EntryModeOption
        {
            Individual = 0,
            Combined = 1
        }
    }
}
