/*
 * Lets test contexts be registered and unregistered under the ID of their initial message, with
 * each call reporting success as a bool.
 */
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.TxEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Handlers
{
    internal interface IHandleInterpreterResponseMessage
    {
        bool RegisterInstance(UniqueMessageId initialMessageId, ITxTestContext testContext);

        bool UnregisterInstance(UniqueMessageId initialMessageId);
    }
}
