/*
 * The start command, described as starting a microservice. It stores the tool and start policies
 * and a writer, and Execute writes one fixed line through the writer.
 */
using MivoRia.Agent.Services.Tools.EngTool.Library.Policies;
using MivoRia.Agent.Services.Tools.EngTool.Library.Writer;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    [CommandDescription("TODO: start a microservice")]
    class Start : BaseCommand
    {
        private IEngToolPolicy EngToolPolicy { get; }

        private IStartPolicy StartPolicy { get; }

        private IWriter Writer { get; }

        public Start(IEngToolPolicy engToolPolicy, IStartPolicy startPolicy, IWriter writer)
        {
            EngToolPolicy = engToolPolicy;
            StartPolicy = startPolicy;
            Writer = writer;
        }

        public override void Execute()
        {
            Writer.WriteLine("start: NOT YET IMPLEMENTED");
        }
    }
}
