/*
 * Contract for checking a command against a length limit and a file name, taken from a string
 * dictionary, against a regex.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces
{
    internal interface IScriptValidator
    {
        void ValidateCommand(string command, int maxLength);

        string ValidateFileNameFormat(IReadOnlyDictionary<string, string> jsonDictionary, Regex regex);
    }
}
