/*
 * Raises OnSendControlMessage through Invoke. Invoke first rejects a null sender or null args with
 * ArgumentNullException, and does nothing when there are no subscribers.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
	internal class HostControlEvents : IHostControlEvents
	{
		public event EventHandler<HostControlEventArgs> OnSendControlMessage;

		public void Invoke(object sender, HostControlEventArgs args)
		{
			if (sender == null)
				throw new ArgumentNullException(nameof(sender));

			if (args == null)
				throw new ArgumentNullException((nameof(args)));

			OnSendControlMessage?.Invoke(sender, args);
		}
	}
}
