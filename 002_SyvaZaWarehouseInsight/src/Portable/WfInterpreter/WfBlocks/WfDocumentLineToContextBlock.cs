using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfDocumentLineToContext block
    /// </summary>
    public class WfDocumentLineToContextBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfDocumentLineToContextBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param
        public WfDocumentLineToContextBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            // Copies every field of the selected line into page context, replacing same-named
            // entries and keeping all others.
            App.Logger.Trace("Start WfDocumentLineToContextBlock");
            Dictionary<string, object> lineContext = _interpreter.Page.GetSelectedLineContext();
            foreach (string key in lineContext.Keys)
            {
                _interpreter.Page.GetPageContext()[key] = lineContext[key];
            }

            App.Logger.Trace("Stop WfDocumentLineToContextBlock");
            return await Task.FromResult(true);
        }
    }
}
