namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Threading;
	using Autofac;
	using Autofac.Features.AttributeFilters;
	using MivoRia.Agent.Foundation.Container;
	using MivoRia.Agent.Foundation.Security;
	using MivoRia.Agent.Services.Messages;
	using MivoRia.Agent.Services.Messages.Interfaces;
	using static ChannelDirectionFlags;

	internal class CancellationTokenProvider : ICancellationToken
	{
		public bool IsCancellationRequested => this.CancellationTokenSource.IsCancellationRequested;

		public CancellationToken Token => this.CancellationTokenSource.Token;

		public CancellationTokenSource CancellationTokenSource { get; private set; }

		public CancellationTokenProvider()
		{
			this.CancellationTokenSource = new CancellationTokenSource();
		}

		public void Cancel() => this.CancellationTokenSource.Cancel();
	}

	internal class LegacyEncryptionProvider : IEncryptionProvider
	{
		public LegacyEncryptionProvider()
		{
			this.LegacyEncryptUtility = new EncryptUtility(EncryptUtility.Choice.AESWin32, useSalt: true);
		}

		protected const string UnimplementedReason = "Not yet needed.";
		protected virtual EncryptUtility LegacyEncryptUtility { get; }

		public string Decrypt(byte[] encryptedData, byte[] key)
		{
			return this.LegacyEncryptUtility.DecryptString(encryptedData, key);
		}

		public string Decrypt(string inputDatFile, string keyFile)
		{
			throw new NotImplementedException(UnimplementedReason);
		}

		public (byte[] encryptedData, byte[] secret) Encrypt(string plainText)
		{
			throw new NotImplementedException(UnimplementedReason);
		}

		public void Encrypt(string plainText, string outputDatFile, string keyFile)
		{
			throw new NotImplementedException(UnimplementedReason);
		}
	}

	internal class MessageDispatcher : IMessageDispatcher
	{
		private IMessagingProvider _MessagingProvider { get; set; }

		/// <summary>
		/// Concurrent because DeliverMessage can add channels from several threads; the last writer
		/// for a destination wins.
		/// </summary>
		private IDictionary<MicroserviceAddress, IMessageChannel> _outputChannelTable = new ConcurrentDictionary<MicroserviceAddress, IMessageChannel>();

		public MessageDispatcher(IMessagingProvider messagingProvider)
		{
			_MessagingProvider = messagingProvider ?? throw new ArgumentNullException(nameof(messagingProvider));

			BuildChannelTable(messagingProvider);
		}

		public void DeliverMessage(IMessage message)
		{
			if (message == null) throw new ArgumentNullException(nameof(message));

			// Unknown destinations get an Operations output channel opened on demand and cached
			// for later messages.
			if (!_outputChannelTable.TryGetValue(message.Destination, out IMessageChannel channel))
			{
				/// if it doesn't already exist, create it.
				channel = this.OpenOperationsChannel(message.Destination);
			}

			channel.PostMessage(message);
		}

		/// <summary>
		/// Open a per-destination 'operations' channel.
		/// </summary>
		public virtual IMessageChannel OpenOperationsChannel(MicroserviceAddress destination)
		{
			// Rejected before anything is opened, so the table never holds an entry for the
			// invalid address.
			if (destination == MicroserviceAddress.Invalid) throw new ArgumentException($"Invalid microservice address: {destination.Value}.", nameof(destination));

			IMessageChannel channel = _MessagingProvider.OpenChannel($"{destination.Value}.{StandardChannels.Operations}", Output);

			_outputChannelTable[destination] = channel;

			return channel;
		}

		/// <summary>
		/// Called from the constructor.
		/// </summary>
		private void BuildChannelTable(IMessagingProvider messagingProvider)
		{
			if (messagingProvider == null) throw new ArgumentNullException(nameof(messagingProvider));

			// Only output channels whose second name segment is Operations or Output are recorded,
			// at most one per destination.
			foreach (IMessageChannel domainChannel in messagingProvider.ActiveChannels)
			{
				if (domainChannel == null) throw new InvalidOperationException("INTEGRITY FAILURE - null channel in ActiveChannels list.");

				if (!domainChannel.Flags.HasFlag(Output)) continue;

				(StandardChannels id, MicroserviceAddress destination) = TemporaryRecoverChannelIdAndAddressFromChannelName(domainChannel.Name);

				/// only want operations and generic output channels here
				if (id != StandardChannels.Operations && id != StandardChannels.Output) continue;

				/// we expect a precise one-to-one channel mapping for "operations" and "output" channels,
				/// in addition to the pattern of at least the one output-only channel per component.
				/// This would mean that a second operations channel was trying to open. Prevent this at any cost.
				if (_outputChannelTable.TryGetValue(destination, out IMessageChannel priorChannel))
					throw new InvalidOperationException(
						$"INTEGRITY FAILURE - an Output-style channel for component " +
						$"'{destination}' is already in the channel table ({priorChannel.Name}). " +
						"Attempting to add '" + domainChannel.Name + "' to the table. " +
						"Make certain that there is no more than 1 of each 'Operations(Output)' or 'Output(Output)'" +
						"channel open per message destination component.");


				else _outputChannelTable.Add(destination, domainChannel);
			}
		}

		private (StandardChannels, MicroserviceAddress) TemporaryRecoverChannelIdAndAddressFromChannelName(string channelName)
		{
			// Assumes the "address.Channel" layout; a name without a dot throws
			// IndexOutOfRangeException, and an unknown suffix throws from Enum.Parse.
			string[] namePieces = channelName.Split(new char[] { '.', });
			StandardChannels channel = (StandardChannels)Enum.Parse(typeof(StandardChannels), namePieces[1]);
			var destinationString = namePieces[0];
			var destination = new MicroserviceAddress(destinationString);

			return (channel, destination);
		}
	}

	/************************************************************************************************************|
	 **                                       MessageFeatureDispatcher                                         **|
	\************************************************************************************************************/

	///
	/// This class is a basic example that can be used to do more generic/configurable delegate-based
	/// message feature dispatching. This would allow us to remove all of our tight coupling to "OnMessage".
	///

	internal class MessageFeatureDispatcher
		: IMessageReceiver
	{
		public MessageFeatureDispatcher
		(
			IContainerScopeProvider scopeProvider,
			[KeyFilter("MessageTypeToInterfaceTypeTable")]
			IReadOnlyDictionary<Type, Type> messageInterfaceTypeTable
		)
		{
			this._ScopeProvider = scopeProvider;
			this._MessageInterfaceTypeTable = messageInterfaceTypeTable;
		}

		private static readonly Type MessageHandlerGenericType
			= typeof(IMessageHandler<>);

		void IMessageReceiver.ReceiveMessage(IMessage message)
		{
			/// Get a scope and use it to create a handler for an IMessage-implementing interface
			/// Each IMessage implementing interface defines an operation-like feature open to
			/// dynamic extension (Handler implementations).
			ILifetimeScope svcScope = this._ScopeProvider.GlobalScope;

			/// Get the particular interface feature this message is realizing...
			Type implementI = GetImplementedMessageInterfaceType(message);

			/// Make the interface generic type out of the particular message's feature interface
			Type handlerIType = MessageHandlerGenericType.MakeGenericType(implementI);

			/// Ask the container for an instance of a type that implements that generic interface type...
			if (svcScope.TryResolve(handlerIType, out object handler))
			{
				/// Call the Execute function that message interface requires...
				object parameter = message;
				// Execute is found by name at runtime, so any exception it throws reaches the
				// caller wrapped in TargetInvocationException.
				MethodInfo execute = handlerIType.GetMethod("Execute");
				execute.Invoke(handler, new object[] { parameter });
			}
		}

		private Type GetImplementedMessageInterfaceType(IMessage message)
			=> _MessageInterfaceTypeTable[message.GetType()];

		private IReadOnlyDictionary<Type, Type> _MessageInterfaceTypeTable { get; set; }

		private IContainerScopeProvider _ScopeProvider { get; set; }
	}
}

namespace MivoRia.Agent.Services.MicroserviceProcess
{
	public readonly struct CapacitySharedVariableState
	{
		public readonly int TestsToRequest;

		public CapacitySharedVariableState(int testsToRequest)
		{
			TestsToRequest = testsToRequest;
		}
	}
}
