using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfOpenURL block
    /// </summary>
    public class WfOpenURLBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfOpenURLBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param
        public WfOpenURLBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfOpenURLBlock");
            string myURL = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "url", "");
            // An empty or malformed url makes the Uri constructor throw.
            Device.OpenUri(new Uri(myURL));
            App.Logger.Trace("Stop WfOpenURLBlock");
            return true;
    }
    }
}
