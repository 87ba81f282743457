/*
 * Declares a logging contract with five severity levels, Fatal through Debug, and two forms for
 * each level: one takes a delegate that yields the message text, the other takes an ErrorEntry.
 * Every method also accepts an optional exception and three caller parameters. C# fills those
 * parameters in at each call site with the calling file path, member name and line number, so
 * callers normally pass only the message and, if there is one, the exception.
 */
using MivoRia.Hawk.Agent.Service.Api.Models;
using System;
using System.Runtime.CompilerServices;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface ILoggerWrapper
    {
        /// <summary>
        /// Because the message arrives as a Func&lt;string&gt;, an implementation can choose when
        /// to build the text. Explicit values given for the last three arguments replace the
        /// call-site values C# would supply.
        /// </summary>
        void Fatal(Func<string> method, Exception exception = null, [CallerFilePath]string callerFile = "",
            [CallerMemberName]string callerName = "", [CallerLineNumber]int callerLine = 0);
        /// <summary>
        /// This form logs a structured ErrorEntry, the same type that IResults holds in its errors
        /// list.
        /// </summary>
        void Fatal(ErrorEntry errorEntry, Exception exception = null,
            [CallerFilePath]string callerFile = "", [CallerMemberName]string callerName = "", [CallerLineNumber]int callerLine = 0);

        void Error(Func<string> method, Exception exception = null, [CallerFilePath]string callerFile = "",
            [CallerMemberName]string callerName = "", [CallerLineNumber]int callerLine = 0);
        void Error(ErrorEntry errorEntry, Exception exception = null,
            [CallerFilePath]string callerFile = "", [CallerMemberName]string callerName = "", [CallerLineNumber]int callerLine = 0);

        void Warning(Func<string> method, Exception exception = null, [CallerFilePath]string callerFile = "",
            [CallerMemberName]string callerName = "", [CallerLineNumber]int callerLine = 0);
        void Warning(ErrorEntry errorEntry, Exception exception = null,
            [CallerFilePath]string callerFile = "", [CallerMemberName]string callerName = "", [CallerLineNumber]int callerLine = 0);

        void Info(Func<string> method, Exception exception = null, [CallerFilePath]string callerFile = "",
            [CallerMemberName]string callerName = "", [CallerLineNumber]int callerLine = 0);
        void Info(ErrorEntry errorEntry, Exception exception = null,
            [CallerFilePath]string callerFile = "", [CallerMemberName]string callerName = "", [CallerLineNumber]int callerLine = 0);

        void Debug(Func<string> method, Exception exception = null, [CallerFilePath]string callerFile = "",
            [CallerMemberName]string callerName = "", [CallerLineNumber]int callerLine = 0);
        void Debug(ErrorEntry errorEntry, Exception exception = null,
            [CallerFilePath]string callerFile = "", [CallerMemberName]string callerName = "", [CallerLineNumber]int callerLine = 0);
    }
}
