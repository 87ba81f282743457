/*
 * Pairs a script file name with an optional string dictionary and is built only through Create.
 * Both values are fixed after creation, and the dictionary is null when omitted.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities
{
    internal class ScriptResult
    {
        public string ScriptFileName { get; private set; }

        public IReadOnlyDictionary<string, string> JsonDictionary { get; private set; }

        private ScriptResult()
        {
        }

        public static ScriptResult Create(string scriptFileName, IReadOnlyDictionary<string, string> jsonDictionary = null)
        {
            return new ScriptResult
            {
                ScriptFileName = scriptFileName,
                JsonDictionary = jsonDictionary
            };
        }
    }
}
