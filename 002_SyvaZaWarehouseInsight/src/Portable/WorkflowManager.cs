/*
 * Fetches workflow definitions from NAV on first request and caches them by name in the single
 * instance until ClearWorkflows empties the cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable
{
	public class WorkflowManager
	{
		private static WorkflowManager _instance;

		private Dictionary<string, Workflow> Workflows
		{
			get; set;
		}

		private WorkflowManager()
		{
			Workflows = new Dictionary<string, Workflow>(System.StringComparer.InvariantCultureIgnoreCase);
		}

		public static WorkflowManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new WorkflowManager();
				}
				return _instance;
			}
		}

		public void ClearWorkflows()
		{
			Workflows.Clear();
		}

		public async Task<Workflow> GetWorkFlow(string workflowname)
		{
			App.Logger.Trace("Start WorkflowManager::GetWorkFlow");
			try
			{
				// Lowering plus the case-insensitive dictionary means "Pick" and "PICK" share one
				// cached entry and one server request.
				workflowname = workflowname.ToLower();
				if (!Workflows.ContainsKey(workflowname))
				{
					var parameters = new Dictionary<string, object>(System.StringComparer.InvariantCultureIgnoreCase);
					parameters["workflow"] = workflowname;
					parameters["include_override"] = "1";
					var workFlowXML = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMWorkflowManagement_getWorkflowBlob, parameters);
					CommonFunctions.CheckError(workFlowXML, true);

					// check if we have overrides
					string overrideCode = string.Empty;
					var overindex = workFlowXML.IndexOf("<OVERRIDE>");
					// Cuts the override block from the response: for
					// "<WF/><OVERRIDE>ABC</OVERRIDE>" the tag sits at 5, the code is the 3
					// characters from 15, and Remove keeps "<WF/>". A tag at position 0 is not
					// split off.
					if (overindex > 0)
					{
						var overindexEnd = workFlowXML.IndexOf("</OVERRIDE>");
						overrideCode = workFlowXML.Substring(overindex + 10, overindexEnd - overindex - 10);
						workFlowXML = workFlowXML.Remove(overindex);
					}

					Workflows[workflowname] = new Workflow { XML = workFlowXML, OverrideCode = overrideCode };
				}
				App.Logger.Trace("Stop WorkflowManager::GetWorkFlow");
				return Workflows[workflowname];
			}
			catch (System.Exception e)
			{
				// Logs the failure with the workflow name and rethrows it, so a failed fetch
				// caches nothing for that name.
				App.Logger.Error("Error loading workflow: {0}", workflowname);
				App.Logger.Error(e.Message);
				throw e;
			}
		}
	}
}
