/*
 * Passes the uri setting to the platform's IIntents service and always returns true.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfRunIntentBlock : WfBlock, IWfBlock
    {
        public WfRunIntentBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfRunIntentBlock");

            string uri = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "uri", "");
            // The platform implementation is resolved through the Xamarin.Forms DependencyService
            // each time the block runs.
            DependencyService.Get<IIntents>().RunIntent(uri);

            App.Logger.Trace("Stop WfRunIntentBlock");

            return true;
        }
    }
}
