/*
 * Wraps NLog loggers behind the shared ILogger interface and rebuilds NLog's global configuration
 * from ConfigManager settings. GetLog wraps the named NLog logger and then calls UpdateLogLevel.
 * That call replaces the whole LoggingConfiguration, so each new logger reapplies the current
 * level, format and size to every logger.
 */
using NLog.Config;
using NLog.Targets;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Logging;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.HelperClasses.LogManager_Android))]
namespace SyvaZa.WarehouseInsight.Droid.HelperClasses
{
    /// <summary>
    /// NLog loggers writing the log file in the configured format, size and level.
    /// </summary>
    public class LogManager_Android : ILogManager
    {
        public ILogger GetLog(string name)
        {
            var logger = new Logger_Android(NLog.LogManager.GetLogger(name));
            logger.UpdateLogLevel();
            return logger;
        }
    }

    public class Logger_Android : ILogger
    {
        private readonly NLog.Logger _logger;

        public Logger_Android(NLog.Logger logger)
        {
            _logger = logger;
        }

        public void Trace(string format, params object[] args) => _logger.Trace(format, args);
        public void Debug(string format, params object[] args) => _logger.Debug(format, args);
        public void Info(string format, params object[] args) => _logger.Info(format, args);
        public void Warn(string format, params object[] args) => _logger.Warn(format, args);
        public void Error(string format, params object[] args) => _logger.Error(format, args);
        public bool IsTraceEnabled() => _logger.IsTraceEnabled;

        /// <summary>
        /// Applies the configured level, format and maximum size (in MB) to the log file.
        /// </summary>
        public void UpdateLogLevel()
        {
            var config = ConfigManager.Instance;
            // MaxLogSize is in megabytes, so 0.5 gives 524288 bytes. Above that size the file is
            // archived, and only one archive is kept. The file is reopened for each write.
            var file = new FileTarget("file")
            {
                FileName = SaveAndLoad_Android.GetPath(NavParameters.LogFileName),
                Layout = config.LogFormat,
                ArchiveAboveSize = (long)(config.MaxLogSize * 1024 * 1024),
                MaxArchiveFiles = 1,
                KeepFileOpen = false
            };
            var logging = new LoggingConfiguration();
            // When the level is Off, no rule is added, and the empty configuration still replaces
            // the old one, so nothing is written.
            if (config.LoggingLevel != ConfigManager.LogLevel.Off)
            {
                // The enum value minus one is read as an NLog ordinal, where 0 is Trace and 5 is
                // Fatal. A LoggingLevel of 3, for example, enables Info through Fatal.
                logging.AddRule(NLog.LogLevel.FromOrdinal((int)config.LoggingLevel - 1), NLog.LogLevel.Fatal, file);
            }
            NLog.LogManager.Configuration = logging;
        }
    }
}
