/*
 * Switches the page's display mode from block settings, passing auto-advance and find-line flags
 * along with it.
 */
using System.Threading.Tasks;
using System.Xml.Linq;

using Xamarin.Forms;

using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfDisplayMode block
    /// </summary>
    class WfDisplayModeBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfDisplayModeBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param
        public WfDisplayModeBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDisplayModeBlock");
            // mode is read as a fixed field, not an evaluated input, and falls back to
            // DisplayModeType.GridView. The int is cast to the enum without a range check.
            DisplayModeType mode = (DisplayModeType)_interpreter.GetFieldValueAsInt(_blockElement, "mode", (int)DisplayModeType.GridView);
            // autoadvance defaults to "0" and findline to "1", so a block that sets neither turns
            // auto-advance off and line finding on.
            string autoAdvance = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "autoadvance", "0");
            string findLine = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "findline", "1");

            _interpreter.Page.SetDisplayMode(mode, CommonFunctions.GetBool(autoAdvance), CommonFunctions.GetBool(findLine));
            App.Logger.Trace("Stop WfDisplayModeBlock");
            return true;
        }
    }
}
