/*
 * Extension methods on the logger interfaces that either tag a message with where it came from or
 * prefix it with a network outage marker. The From variants build their text through LogCtx, using
 * the caller member name and line number that the compiler fills in. The outage From variants pass
 * those values on, so the recorded location is their own caller and not this class. The outage
 * methods do nothing when the logger is null.
 */
using System.Runtime.CompilerServices;

using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Hawk.Synthetic.Library.Logging
{
    public static class NetworkOutageLoggerExtensions
    {
        private const string NetworkOutagePrefix = "NETWORK OUTAGE";
        /// <summary>
        /// Both prefixes are built at compile time from the shared "NETWORK OUTAGE" marker, so
        /// changing that marker changes all three texts.
        /// </summary>
        private const string NetworkOutageDetectedPrefix = NetworkOutagePrefix + " DETECTED!";
        private const string NetworkOutagePauseEndingPrefix = NetworkOutagePrefix + " PAUSE ENDING";
        
        
        public static void InfoFrom(this ILogger logger, object fromThisObj, string msg,
            [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0)
        {
            logger.Info(LogCtx(fromThisObj, msg, callerName, callerLine));
        }
        
        public static void WarnFrom(this ILogger logger, object fromThisObj, string msg,
            [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0)
        {
            logger.Warn(LogCtx(fromThisObj, msg, callerName, callerLine));
        }


        public static void NetworkOutageBegin(this ILoggerWithCallerInfo logger, string msg)
        {
            logger?.Warn($"{NetworkOutageDetectedPrefix} {msg}");
        }

        public static void NetworkOutageDetail(this ILoggerWithCallerInfo logger, string msg)
        {
            logger?.Warn($"{NetworkOutagePrefix} - {msg}");
        }

        public static void NetworkOutageDetailFrom(this ILogger logger, object fromThisObj, string msg,
            [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0)
        {
            if (logger != null)
            {
                // callerName and callerLine must be passed on explicitly; if they were left to
                // default, the log would record NetworkOutageDetailFrom and this line instead of
                // the real caller.
                logger.WarnFrom(fromThisObj, $"{NetworkOutagePrefix} - {msg}", callerName, callerLine);
            }
        }

        public static void NetworkOutagePauseEnding(this ILoggerWithCallerInfo logger, string msg)
        {
            logger?.Info($"{NetworkOutagePauseEndingPrefix} - {msg}");
        }
        
        public static void NetworkOutagePauseEndingFrom(this ILogger logger, object fromThisObj, string msg,
            [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0)
        {
            if (logger != null)
            {
                logger.InfoFrom(fromThisObj, $"{NetworkOutagePauseEndingPrefix} - {msg}", callerName, callerLine);
            }
        }


        /// <summary>
        /// GetType gives the runtime type, so a subclass name appears rather than the declaring
        /// class; fromThisObj must not be null.
        /// </summary>
        private static string LogCtx(object fromThisObj, string msg, string callerName, int callerLine)
        {
            // should only be called for non-null loggers
            return $"{fromThisObj.GetType().Name}.{callerName}#{callerLine}: {msg}";
        }
    }
}
