using System;

using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TxEng.Library.Interfaces
{
	/// <summary>
	/// Contains all objects related to a single test execution.<br/>
	/// A test here can either be a Single URL or TX test. Script tests messages are not sent to this context.
	/// </summary>
	internal interface ITxTestContext : IDisposable
	{
		/// <summary>
		/// The event fired when the test ends.
		/// </summary>
		event EventHandler<EventArgs> TestEnded;

		/// <summary>
		/// Starts execution of provided test.
		/// </summary>
		/// <param name="testEnvelope">The envelope with test.</param>
		/// <param name="sourceAddress">The address of the microservice that sent the test message.</param>
		void StartExecution(ITestEnvelope testEnvelope, MicroserviceAddress sourceAddress);

		/// <summary>
		/// Called by <see cref="IMessageHandlerRegistrator"/> for every message received
		/// from a microservice associated with the test run this context is stateful to.
		/// The messages are removed from the registrator after a call being handled.
		/// </summary>
		/// <param name="message">The message from interpreter</param>
		void HandleInterpreterMessage(IMessage message);
	}
}
