using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfDocumentHeaderToContext block
    /// </summary>
    class WfDocumentHeaderToContextBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfDocumentHeaderToContextBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param
        public WfDocumentHeaderToContextBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            // Header values overwrite page context entries of the same key; keys not in the header
            // stay as they were.
            App.Logger.Trace("Start WfDocumentHeaderToContextBlock");
            Dictionary<string, object> headerContext = _interpreter.Page.GetHeaderContext();
            foreach (string key in headerContext.Keys)
            {
                _interpreter.Page.GetPageContext()[key] = headerContext[key];
            }

            App.Logger.Trace("Stop WfDocumentHeaderToContextBlock");
            return await Task.FromResult(true);
        }
    }
}
