/*
 * First-line checks on the raw JSON input and on the script file name it names. Each failure
 * raises a ValidationException whose message is the error code.
 */
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal
{
    internal class ScriptValidator : IScriptValidator
    {
        public void ValidateCommand(string command, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                throw new ValidationException("cp-shell.results.error.empty-json-input");
            }

            // The limit counts UTF-8 bytes, not characters. For example, maxLength 10 rejects six
            // two-byte characters, which is 12 bytes even though the length is 6.
            if (Encoding.UTF8.GetByteCount(command.ToCharArray()) > maxLength)
            {
                throw new ValidationException("cp-shell.results.error.command-too-long");
            }
        }

        public string ValidateFileNameFormat(IReadOnlyDictionary<string, string> jsonDictionary, Regex regex)
        {
            // The key must match exactly, because the dictionary from JsonParser uses the default
            // case-sensitive comparer.
            if (!jsonDictionary.TryGetValue("shell_command_file_name", out string shell_command_file_name))
            {
                throw new ValidationException("cp-shell.results.error.file-name-not-found");
            }

            if (string.IsNullOrWhiteSpace(shell_command_file_name))
            {
                throw new ValidationException("cp-shell.results.error.empty-file-name");
            }

            // IsMatch accepts a match anywhere in the name, so whether the whole name must match
            // depends on anchors in the policy's pattern.
            if (!regex.IsMatch(shell_command_file_name))
            {
                throw new ValidationException("cp-shell.results.error.file-name-invalid-format");
            }

            return shell_command_file_name;
        }
    }
}
