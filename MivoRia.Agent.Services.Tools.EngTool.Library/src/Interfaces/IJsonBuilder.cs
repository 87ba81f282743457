/*
 * Turns a JSON body and a factory-created header message into a list of messages; Send delivers
 * the first of them.
 */
using System.Collections.Generic;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces
{
    interface IJsonBuilder
    {
        IReadOnlyList<IMessage> BuildMessages(string jsonMessageBody, IMessage messageHeader);
    }
}
