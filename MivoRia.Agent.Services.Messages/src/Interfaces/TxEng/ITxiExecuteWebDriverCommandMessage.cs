

/*
 * Declares the message TxInterp sends to TxEng asking it to perform one WebDriver command during a
 * script run. The receiver rebuilds the full request from Method and CommandPath, inserting
 * SessionId when the command needs one. It uses SenderId to find the script run the command
 * belongs to.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    [MessageDescription("Message sent from the TxInterpreter to instruct the TxEng to perform a WebDriver command.")]
    [MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
    public interface ITxiExecuteWebDriverCommandMessage : IMessage
    {
        /// <summary>
        /// Example: with SessionId "abc", Method "POST" and CommandPath "url", the command becomes
        /// POST /session/abc/url. When SessionId is null, CommandPath is used without a session
        /// prefix.
        /// </summary>
        [MessageDescription("Contains the HTTP path fragment of the WebDriver command to execute. The '/session/{session id}/' leading part of the path is omitted and the session id is instead carried in the SessionIdproperty for any command requiring a session id. The property along with the Method and SessionId (if required) properties form the complete WebDriver command being executed. This conforms to the WebDriver Wire Protocol standard.")]
        string CommandPath { get; }

        [MessageDescription("Contains the HTTP method string associated with the WebDriver command supplied in the CommandPathproperty. This property along with the CommandPath and SessionId (if required) properties will form the complete WebDriver command being executed. This conforms to the WebDriver Wire Protocol standard.")]
        string Method { get; }

        [MessageDescription("Contains the parameter data associated with the WebDriver command specified in the CommandPathproperty. The parameter data is in JSON format and the format of the JSON depends upon the command being executed. If a WedDriver command does not require parameter data, this property will be null.")]
        string RequestData { get; }

        /// <summary>
        /// Null is the only way to signal that no session applies. An empty or all-whitespace value
        /// is outside the contract for commands that need a session.
        /// </summary>
        [MessageDescription("Contains the unique id of an active WebDriver execution session. This property is expected to be a non-null, non all-whitespace string for any WebDriver command expecting a session identifier. It will be null otherwise.")]
        string SessionId { get; }

        [MessageDescription("Unique message id of the ITxiExecuteTxScriptMessage message object that initiated the transaction script execution session to which this WebDriver command belongs. This property, along with the CommandPath and Method properties, form a complete WebDriver command that requires a session identifier.")]
        UniqueMessageId SenderId { get; }
    }
}
