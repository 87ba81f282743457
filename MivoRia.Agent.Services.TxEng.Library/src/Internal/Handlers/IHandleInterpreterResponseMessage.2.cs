using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.TxEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Handlers
{
	/// <summary>
	/// The handler for interpreter response messages.
	/// </summary>
	/// <remarks>
	/// Instead of receiving all interpreter messages
	/// in one handler and then finding correct instance to call,
	/// this handler is being registered with a message id returned by interpreter
	/// to a test context responsible for that test run.
	/// </remarks>
	internal interface IHandleInterpreterResponseMessage
	{
		/// <summary>
		/// Registers test context with interpreter <see cref="MessageChannelManager"/>.
		/// Next time interpreter sends a message directed to a temporary microservice,
		/// the previously registered test context will be called.
		/// </summary>
		/// <param name="initialMessageId">The id of the message used to send to the other microservice (Interpreter)</param>
		/// <param name="testContext">The context to call back with the next message returned by interpreter</param>
		/// <returns>
		/// True if registered for the first time,
		/// false if already registered or <paramref name="initialMessageId"/> and <paramref name="testContext"/> pair already exists.
		/// </returns>
		bool RegisterInstance(UniqueMessageId initialMessageId, ITxTestContext testContext);

		/// <summary>
		/// Removes test context if registered earlier.
		/// Use to remove test context after it has finished execution.
		/// </summary>
		/// <param name="initialMessageId">
		/// The id of the message used to send to the other microservice (Interpreter).
		/// This is not the id of the message sent back.
		/// </param>
		/// <returns>False if not registered or removal did not succeed</returns>
		bool UnregisterInstance(UniqueMessageId initialMessageId);
	}
}
