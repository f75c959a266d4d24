/*
 * Groups the override events loaded for one override code, with the app code stored as
 * WorkflowName.
 */
using System.Collections.Generic;
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
	public class WorkflowOverride
	{
		public string WorkflowName { get; set; }
		public List<WorkflowOverrideEvent> OverrideEvents = new List<WorkflowOverrideEvent>();
	}
}
