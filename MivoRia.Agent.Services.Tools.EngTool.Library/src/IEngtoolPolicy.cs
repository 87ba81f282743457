/*
 * Tool settings: service root paths, one general and one for each of Unix and Windows, plus a
 * timeout in milliseconds for waiting on a response message.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.Tools.EngTool.Library
{
    public interface IEngToolPolicy
    {
        string ServiceRoot { get; }

        string ServiceRootUnix { get; }
        
        string ServiceRootWindows { get; }

        Milliseconds ResponseMessageWaitTimeout { get; }
    }
}
