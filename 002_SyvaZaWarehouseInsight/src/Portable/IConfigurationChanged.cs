namespace SyvaZa.WarehouseInsight.Portable
{
	/// <summary>
	/// Interface for platform specific configuration changed callback
	/// </summary>
	public interface IConfigurationChanged
	{
		/// <summary>
		/// Called on the platform side after the configuration changes.
		/// </summary>
		void ConfigurationChanged();
	}
}
