/*
 * Declares the calls a monitor uses to send a control message or an error message, each tagged
 * with a WebDriver session id and a code.
 */
using MivoRia.Agent.Monitor.Sdk.DataTypes;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    public interface IHostControl
    {
        void SendControlMessage(WebDriverSessionId sessionId, string messageCode, string messageDetails);
        void SendErrorControlMessage(WebDriverSessionId sessionId, string errorCode, string errorDetails);
    }
}
