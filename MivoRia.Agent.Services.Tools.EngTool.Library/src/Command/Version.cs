using System.Reflection;
using MivoRia.Agent.Services.Tools.EngTool.Library.Writer;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    [CommandDescription("show version of current program")]
    class Version : BaseCommand
    {
        private IWriter Writer { get; }

        public Version(IWriter writer)
        {
            this.Writer = writer;
        }

        public override void Execute()
        {
            // Uses the entry assembly, so the printed version is the host program's, not this
            // library's.
            Writer.WriteLine($"v{Assembly.GetEntryAssembly().GetName().Version}");
        }

    }
}
