using System;

namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Short forms of <see cref="ILogger.Exception(System.Exception, LoggerOptions, LoggerLevel, string, object[])"/> that callers use:
    /// options only (level Error) or a level only (named loggerLevel, default options).
    /// </summary>
    public static class LoggerExceptionExtensions
    {
        public static void Exception(this ILogger log, Exception ex, LoggerOptions options = LoggerOptions.None, LoggerLevel loggerLevel = LoggerLevel.Error, string msg = null)
        {
            log.Exception(ex, options, loggerLevel, msg);
        }

        /// <summary>The exception (and message) at Warn or Info level, as the Hawk synthetic library (009) writes them.</summary>
        public static void Warn(this ILogger log, Exception ex, string msg = null, params object[] args)
        {
            log.Exception(ex, LoggerOptions.None, LoggerLevel.Warn, msg, args);
        }

        public static void Info(this ILogger log, Exception ex, string msg = null, params object[] args)
        {
            log.Exception(ex, LoggerOptions.None, LoggerLevel.Info, msg, args);
        }
    }
}
