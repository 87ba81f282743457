/*
 * Attribute that labels a command class with the HTTP method and the path of the request it
 * handles; it can be applied once per class and is not inherited.
 */
using System;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    internal sealed class CommandMappingAttribute : Attribute
    {
        public string CommandPath { get; }
        public string Method { get; }

        /// <summary>
        /// Takes the method first and the path second, so "DELETE", "session" sets Method to
        /// "DELETE" and CommandPath to "session".
        /// </summary>
        public CommandMappingAttribute(string method, string commandPath)
        {
            CommandPath = commandPath;
            Method = method;
        }
    }
}
