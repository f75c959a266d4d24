/*
 * Holds one workflow's XML text together with the override code that WorkflowManager splits off
 * it.
 */
using System;

namespace SyvaZa.WarehouseInsight.Portable
{
	public class Workflow
	{
		public String XML
		{
			get;
			set;
		}

		public string OverrideCode
		{
			get;
			set;
		}
	}
}
