namespace SyvaZa.WarehouseInsight.Portable.Logging
{
    /// <summary>
    /// Platform factory for named loggers.
    /// </summary>
    public interface ILogManager
    {
        ILogger GetLog(string name);
    }
}
