/*
 * The help command, described as showing policy properties. Its constructor stores a policy
 * formatter, a writer, the help and tool policies, and a PolicyData factory. Execute writes one
 * fixed line through the writer.
 */
using MivoRia.Agent.Services.Tools.EngTool.Library.Formatter;
using MivoRia.Agent.Services.Tools.EngTool.Library.Writer;
using static MivoRia.Agent.Services.Tools.EngTool.Library.Formatter.PolicyData;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    [CommandDescription("show policy properties")]
    class Help : BaseCommand
    {
        private const string PolicyClassNameSuffix = "Policy";

        private IPolicyFormatter Formatter { get; }

        private IWriter Writer { get; }

        private IHelpPolicy HelpPolicy { get; }

        private IEngToolPolicy EngToolPolicy { get; }

        /// <summary>
        /// Factory is the PolicyData.Factory delegate, made visible by the using static import; it
        /// builds a PolicyData from a class name, name, description and default value.
        /// </summary>
        private Factory PolicyDataFactory { get; }

        public Help(IPolicyFormatter formatter, IWriter writer, IHelpPolicy helpPolicy, IEngToolPolicy engToolPolicy, Factory policyDataFactory)
        {
            Formatter = formatter;
            Writer = writer;
            HelpPolicy = helpPolicy;
            EngToolPolicy = engToolPolicy;
            PolicyDataFactory = policyDataFactory;
        }

        public override void Execute()
        {
            Writer.WriteLine("help: NOT YET IMPLEMENTED");
        }
    }
}
