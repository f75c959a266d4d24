using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter
{
    /// <summary>
    /// A workflow block; true lets the chain go on to the next block.
    /// </summary>
    public interface IWfBlock
    {
        Task<bool> Execute();
    }
}
