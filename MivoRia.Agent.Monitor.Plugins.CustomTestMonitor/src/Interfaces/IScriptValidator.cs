/*
 * Checks a command against a maximum length and pulls a regex-checked file name from a JSON
 * dictionary.
 */
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;

interface IScriptValidator
{
    void ValidateCommand(string command, int maxLength);
    string ValidateFileNameFormat(IReadOnlyDictionary<string, string> jsonDictionary, Regex regex);
}
