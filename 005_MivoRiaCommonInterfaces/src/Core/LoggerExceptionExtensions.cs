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
    }
}
