/*
 * The message command, described as showing message properties. Its constructor stores a message
 * formatter, the tool and message policies, factories for MessageData and MessagePropertyData, and
 * a writer. Execute writes one fixed line through the writer.
 */
using MivoRia.Agent.Services.Tools.EngTool.Library.Formatter;
using MivoRia.Agent.Services.Tools.EngTool.Library.Writer;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    [CommandDescription("show message properties")]
    class Message : BaseCommand
    {
        private const string MessageInterfaceNameSuffix = "Message";

        private IMessageFormatter Formatter { get; set; }

        private IEngToolPolicy EngToolPolicy { get; }

        private IMessagePolicy MessagePolicy { get; }

        private MessageData.Factory MessageDataFactory { get; }

        private MessagePropertyData.Factory MessagePropertyDataFactory { get; }

        private IWriter Writer { get; }

        public Message(IMessageFormatter formatter, IEngToolPolicy engToolPolicy, IMessagePolicy messagePolicy, MessageData.Factory messageDataFactory, MessagePropertyData.Factory messagePropertyDataFactory, IWriter writer)
        {
            Formatter = formatter;
            EngToolPolicy = engToolPolicy;
            MessagePolicy = messagePolicy;
            MessageDataFactory = messageDataFactory;
            MessagePropertyDataFactory = messagePropertyDataFactory;
            Writer = writer;
        }

        public override void Execute()
        {
            Writer.WriteLine("message: NOT YET IMPLEMENTED");
        }
    }
}
