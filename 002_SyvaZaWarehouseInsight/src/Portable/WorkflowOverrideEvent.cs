/*
 * One parsed override event: its type, names, handled flag and whether it triggers before the
 * event.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
	public class WorkflowOverrideEvent
	{
		public OverrideEvent Event { get; set; }
		public bool Handled { get; set; }
		public string OverrideEventName { get; set; }
		public bool TriggerBefore { get; set; }
		public string CustomEventName { get; set; }
	}
}
