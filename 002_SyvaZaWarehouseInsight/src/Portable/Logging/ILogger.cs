namespace SyvaZa.WarehouseInsight.Portable.Logging
{
    /// <summary>
    /// Application log; the platform writes it to the log file in the configured format and level.
    /// </summary>
    public interface ILogger
    {
        void Trace(string format, params object[] args);
        void Debug(string format, params object[] args);
        void Info(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Error(string format, params object[] args);
        bool IsTraceEnabled();

        /// <summary>
        /// Re-reads the logging level from the configuration.
        /// </summary>
        void UpdateLogLevel();
    }
}
