/*
 * Exposes the command-line arguments as a read-only list of strings.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    interface ICommandLineArguments
    {
        IReadOnlyList<string> Arguments { get; }
    }
}
