/*
 * Parse splits the command line into lists of strings grouped by ChunkType.
 */
using System.Collections.Generic;
using MivoRia.Agent.Services.Tools.EngTool.Library.Internal;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces
{
    interface ICommandLineParser
    {
        IReadOnlyDictionary<ChunkType, IReadOnlyList<string>> Parse();
    }
}
