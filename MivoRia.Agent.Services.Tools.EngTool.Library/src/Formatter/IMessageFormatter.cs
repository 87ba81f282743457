/*
 * Formats a message description, a message property description, or a live IMessage, through three
 * Format overloads.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Formatter
{
    public interface IMessageFormatter
    {
        void Format(MessageData obj);

        void Format(MessagePropertyData obj);

        void Format(IMessage message);
    }
}
