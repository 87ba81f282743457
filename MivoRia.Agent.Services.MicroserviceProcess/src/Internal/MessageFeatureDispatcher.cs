using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.Messages.Interfaces;
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac.Features.AttributeFilters;
using MivoRia.Agent.Services.Messages;


namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
    /// <summary>
    /// Hands each message to the IMessageHandler&lt;T&gt; registered for its mapped interface type,
    /// resolved from the global scope.
    /// </summary>
    internal class MessageFeatureDispatcher
        : IMessageReceiver
    {
        private static readonly Type MessageHandlerGenericType = typeof (IMessageHandler<>);

        private IReadOnlyDictionary <Type, Type> _MessageInterfaceTypeTable { get; set; }

        private IContainerScopeProvider _ScopeProvider { get; set; }

        void IMessageReceiver.ReceiveMessage (IMessage message)
        {
            var scope = _ScopeProvider.GlobalScope;

            // The message type must be a key in the table, or KeyNotFoundException is thrown. A
            // null message throws on GetType.
            var messageInterfaceType     = GetImplementedMessageInterfaceType (message);
            var messageHandlerType       = MessageHandlerGenericType.MakeGenericType (messageInterfaceType);

            // With no registered handler, the message is dropped silently.
            if (scope.TryResolve (messageHandlerType, out var messageHandler))
            {
                // Here we need to use the interface type because, as of Autofac 7.0, Autofac now
                // wants to just do as we asked and resolve the closed generic type without attempting
                // to perform any type erasure, meaning we can no longer resolve the handler as we
                // did before (which was to discard the closed generic tag and resolve a base interface type.
                // We have to explicitly call 'Execute' here because all of our closed generics implement
                // this interface...

                object messageObject = message;

                // Execute is found by name on the closed handler interface type, and Invoke wraps
                // handler exceptions in TargetInvocationException.
                MethodInfo executeMethod = messageHandlerType.GetMethod ("Execute");

                executeMethod.Invoke (messageHandler, new object [] { messageObject });
            }
        }

        /// <summary>
        /// The table is the container entry keyed "MessageTypeToInterfaceTypeTable".
        /// </summary>
        public MessageFeatureDispatcher (IContainerScopeProvider scopeProvider, [KeyFilter ("MessageTypeToInterfaceTypeTable")] IReadOnlyDictionary <Type, Type> messageInterfaceTypeTable)
        {
            _ScopeProvider           = scopeProvider;
            _MessageInterfaceTypeTable = messageInterfaceTypeTable;
        }

        private Type GetImplementedMessageInterfaceType (IMessage message)
        {
            var messageType          = message.GetType ();
            var messageInterfaceType = _MessageInterfaceTypeTable[messageType];

            return messageInterfaceType;
        }
    }
}
