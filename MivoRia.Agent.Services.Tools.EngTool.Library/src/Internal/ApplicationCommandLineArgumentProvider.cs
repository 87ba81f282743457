/*
 * Supplies the process's command-line arguments, with the program name first, as CommandLineParser
 * expects.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    internal class ApplicationCommandLineArgumentProvider : ICommandLineArguments
    {
        public IReadOnlyList<string> Arguments => Environment.GetCommandLineArgs();
    }
}
