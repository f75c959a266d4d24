/*
 * Describes one input field of an offline application: its name, caption, prompt, data type,
 * whether it is required, its allowed option values and default, and a repeat mode numbered 0 to
 * 2.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;
using System.Collections.Generic;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class OfflineApplicationField
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public string Prompt { get; set; }
        public FieldDataType DataType { get; set; }
        public bool Required { get; set; }
        public List<string> OptionValues { get; set; }
        public string DefaultValue { get; set; }
        public RepeatModeOption RepeatMode { get; set; }

        public enum RepeatModeOption
        {
            NoRepeat = 0,
            RepeatAndShow = 1,
            RepeatAndSkip = 2
        }
    }
}
