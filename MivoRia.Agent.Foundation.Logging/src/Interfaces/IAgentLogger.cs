namespace MivoRia.Agent.Foundation.Logging.Interfaces;

/// <summary>
/// Manages logging output throughout the C# components.
/// </summary>
public interface IAgentLogger
{
	// Info methods

	/// <summary>
	/// Outputs a message if the output log format enables Info messages.
	/// </summary>
	/// <param name="messageTemplate">The message template to be output.</param>
	/// <param name="propertyValues">The values associated with the message template.</param>
	void Info(string messageTemplate, params object[] propertyValues);

	/// <summary>
	/// Outputs a message if the output log format enables Info messages.
	/// </summary>
	/// <param name="messageTemplate">The message template to be output.</param>
	/// <param name="eventProperties">Additional properties to include in the log event.</param>
	/// <param name="propertyValues">The values associated with the message template.</param>
	void Info(string messageTemplate, LogProperties eventProperties, params object[] propertyValues);

	// Warning methods

	/// <summary>
	/// Outputs a message if the output log format enables Warning messages.
	/// </summary>
	/// <param name="messageTemplate">The message template to be output.</param>
	/// <param name="propertyValues">The values associated with the message template.</param>
	void Warning(string messageTemplate, params object[] propertyValues);

	/// <summary>
	/// Outputs a message if the output log format enables Warning messages.
	/// </summary>
	/// <param name="messageTemplate">The message template to be output.</param>
	/// <param name="eventProperties">Additional properties to include in the log event.</param>
	/// <param name="propertyValues">The values associated with the message template.</param>
	void Warning(string messageTemplate, LogProperties eventProperties, params object[] propertyValues);

	// Error methods

	/// <summary>
	/// Outputs a message if the output log format enables Error messages. THe specified exception's
	/// stack trace is appended to this message.
	/// </summary>
	/// <param name="messageTemplate">The message template to be output.</param>
	/// <param name="exception">The exception whose stack trace is to be appended to this message.</param>
	/// <param name="propertyValues">The values associated with the message template.</param>
	void Error(string messageTemplate, Exception exception, params object[] propertyValues);

	/// <summary>
	/// Outputs a message if the output log format enables Error messages. THe specified exception's
	/// stack trace is appended to this message.
	/// </summary>
	/// <param name="messageTemplate">The message template to be output.</param>
	/// <param name="exception">The exception whose stack trace is to be appended to this message.</param>
	/// <param name="eventProperties">Additional properties to include in the log event.</param>
	/// <param name="propertyValues">The values associated with the message template.</param>
	void Error(string messageTemplate, Exception exception, LogProperties eventProperties, params object[] propertyValues);

	/// <summary>
	/// Outputs a message if the output log format enables Error messages.
	/// </summary>
	/// <param name="messageTemplate">The message to be output.</param>
	/// <param name="propertyValues">The values associated with the message template.</param>
	void Error(string messageTemplate, params object[] propertyValues);

	/// <summary>
	/// Outputs a message if the output log format enables Error messages.
	/// </summary>
	/// <param name="messageTemplate">The message to be output.</param>
	/// <param name="eventProperties">Additional properties to include in the log event.</param>
	/// <param name="propertyValues">The values associated with the message template.</param>
	void Error(string messageTemplate, LogProperties eventProperties, params object[] propertyValues);
}
