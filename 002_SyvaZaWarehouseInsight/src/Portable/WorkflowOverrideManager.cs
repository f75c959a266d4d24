/*
 * Loads every event override from NAV in one request, parses the XML into WorkflowOverride objects
 * keyed by lowered override code, and answers lookups from that map. LoadOverridesFromNAV must run
 * before GetOverride or GetOverrideEvent can return anything, and each load replaces the whole
 * map.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
	public class WorkflowOverrideManager
	{
		private static WorkflowOverrideManager _instance;

		private Dictionary<string, WorkflowOverride> Overrides
		{
			get; set;
		}

		private WorkflowOverrideManager()
		{
			Overrides = new Dictionary<string, WorkflowOverride>(System.StringComparer.InvariantCultureIgnoreCase);
		}

		public static WorkflowOverrideManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new WorkflowOverrideManager();
				}
				return _instance;
			}
		}

		public void ClearOverrides()
		{
			Overrides.Clear();
		}

		/* Exiting on a workflow doesn't have a custom event name */
		public WorkflowOverrideEvent GetOverrideEvent(string code, OverrideEvent overrideEvent, bool triggerBefore)
		{
			// Passes an empty custom name, so only events whose CUSTOMEVENTNAME is empty match.
			return GetOverrideEvent(code, overrideEvent, triggerBefore, "");
		}

		/* Check if there's an override event for this triggerbefore
         * and custom event name */
		public WorkflowOverrideEvent GetOverrideEvent(string code, OverrideEvent overrideEvent, bool triggerBefore, string customEventName)
		{
			var current = GetOverride(code);
			if (current != null)
			{
				foreach (var _event in current.OverrideEvents)
				{
					if (_event.Event == overrideEvent &&
						 _event.TriggerBefore == triggerBefore &&
						 _event.CustomEventName.Equals(customEventName, System.StringComparison.CurrentCultureIgnoreCase))
					{
						return _event;
					}
				}
			}
			return null;
		}

		public WorkflowOverride GetOverride(string code)
		{
			// Lowered to match the keys written by ParseOverridesXML; a missing code gives null
			// rather than an exception.
			code = code.ToLower();
			if (Overrides.ContainsKey(code))
			{
				return Overrides[code];
			}
			return null;
		}

		public async Task LoadOverridesFromNAV()
		{
			App.Logger.Trace("Start OverrideManager::LoadOverridesFromNAV");
			// Cleared before the request, so a failed fetch leaves no overrides rather than the
			// old ones.
			ClearOverrides();
			var overridesxml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMWorkflowManagement_getEventOverrides);
			CommonFunctions.CheckError(overridesxml, true);
			ParseOverridesXML(overridesxml);
			App.Logger.Trace("Stop OverrideManager::LoadOverridesFromNAV");
		}

		private void ParseOverridesXML(string xml)
		{
			if (!string.IsNullOrEmpty(xml))
			{
				var xdoc = XDocument.Parse(xml);
				var root = xdoc.Root;
				if (root != null)
				{
					// A repeated CODE replaces the earlier entry, and a missing CODE, APPCODE or
					// event child element throws because Element returns null.
					foreach (var el in root.Descendants("OVERRIDE"))
					{
						var code = el.Element("CODE").Value.ToLower();
						var appCode = el.Element("APPCODE").Value;
						var workFlowOverride = new WorkflowOverride { WorkflowName = appCode };
						// Descendants also picks up EVENT elements nested deeper inside this
						// override.
						foreach (var el2 in el.Descendants("EVENT"))
						{
							var evt = new WorkflowOverrideEvent
							{
								Event = (OverrideEvent)CommonFunctions.GetInt(el2.Element("EVENTTYPE").Value, -1),
								OverrideEventName = el2.Element("EVENTNAME").Value,
								CustomEventName = el2.Element("CUSTOMEVENTNAME").Value,
								Handled = CommonFunctions.GetBool(el2.Element("HANDLED").Value),
								//ConfirmChange root xml node Attribute value in Dynamics NAV = 0 to open page before the Navigate-Backward event
								TriggerBefore = CommonFunctions.GetInt(el2.Element("EVENTTRIGGER").Value, -1) == 0
							};
							workFlowOverride.OverrideEvents.Add(evt);
						}
						Overrides[code] = workFlowOverride;
					}
				}
			}
		}

	}
}
