// Namespaces that files import but that hold no types.
namespace SyvaZa.WarehouseInsight.Library { }
namespace SyvaZa.WarehouseInsight.Library.Extensions { }
