/*
 * Declares a lookup by name that returns a menu icon as object.
 */
namespace SyvaZa.WarehouseInsight.Portable
{
	public interface IImageManagement
	{
		object GetMenuIconFromName(string name);
	}
}
