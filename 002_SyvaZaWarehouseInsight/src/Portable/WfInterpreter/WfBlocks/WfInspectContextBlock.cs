using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Execute the WfInspectContext block
    /// </summary>
    public class WfInspectContextBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfInspectContextBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfInspectContextBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            // The return value is the dialog's result, so closing it can decide whether the
            // workflow continues.
            App.Logger.Trace("Start WfInspectContextBlock");
            //make sure context is sorted before being displayed
            SortedDictionary<string, object> sortedContext = new SortedDictionary<string, object>();
            // SortedDictionary orders keys with the default string comparer; a key already added
            // would throw, but context keys are unique.
            foreach (string key in _interpreter.Page.GetPageContext().Keys)
            {
                sortedContext.Add(key, _interpreter.Page.GetPageContext()[key]);
            }

            bool retVal = await InspectContextDialog.ShowInspectContextDialog(_interpreter.Page.GetNavigation(), sortedContext);
            App.Logger.Trace("Stop WfInspectContextBlock");
            return retVal;
        }
    }
}
