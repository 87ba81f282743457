/*
 * Sends a message, built from command-line input, to the service named by the context. At
 * construction it scans the assembly that defines IMessage once and keeps the matching message
 * types. Each Execute pass builds the target address and finds the message type by service
 * namespace and name. It then creates a header through the message factory, has the JSON builder
 * turn the body into messages, and dispatches the first one. The pass repeats until Count passes
 * have run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces;
using MivoRia.Agent.Services.Tools.EngTool.Library.Internal.Entities;
using MivoRia.Agent.Services.Tools.EngTool.Library.Policies;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    class Send : BaseCommand
    {
        private IMessageDispatcher MessageDispatcher { get; }
        
        private IMessageFactory MessageFactory { get; }

        private IJsonBuilder JsonBuilder { get; }

        private IContextPolicy ContextPolicy { get; }

        private ISendPolicy Policy { get; }

        /// <summary>
        /// Filled once by GetAllEntities in the constructor and searched on every GetMessageType
        /// call.
        /// </summary>
        private IReadOnlyList<Type> MessageTypes { get; }

        public Send(IMessageFactory messageFactory, IMessageDispatcher messageDispatcher, IJsonBuilder jsonBuilder, IContextPolicy contextPolicy, ISendPolicy policy)
        {
            this.MessageFactory = messageFactory;
            this.MessageDispatcher = messageDispatcher;
            this.JsonBuilder = jsonBuilder;
            this.ContextPolicy = contextPolicy;
            this.Policy = policy;
            MessageTypes = GetAllEntities();
        }

        public override void Execute()
        {
            int currentMessageIndex = 0;

            // A do-while runs the body before it checks Count, so one message is sent even when
            // Count is 0 or negative; Count 3 sends three.
            do
            {
                currentMessageIndex++;

                string service = ContextPolicy.ContextName;
                var serviceAddress = new MicroserviceAddress(service);

                // The check sits inside the loop, so a non-empty InFile throws on the first pass
                // before anything is sent.
                if (!string.IsNullOrEmpty(Policy.InFile))
                {
                    throw new NotImplementedException("Reading data from a file is not yet supported.");
                }

                var messageName = Policy.MessageName;
                // The suffix and lowercasing match GetMessageType's lowercase name comparison:
                // "Stop" becomes "stopmessage".
                var messageTypeName = $"{messageName}Message".ToLower();
                var jsonMessageBody = Policy.MessageBody;

                var messageType = GetMessageType(serviceAddress.Value, messageTypeName);
                var messageHeader = (IMessage)MessageFactory.Create(messageType, serviceAddress);
                var messages = JsonBuilder.BuildMessages(jsonMessageBody, messageHeader);
                
                // Only the first built message is delivered. A null list passes null on, and an
                // empty list makes First throw InvalidOperationException.
                MessageDispatcher.DeliverMessage(messages?.First());
            } while (currentMessageIndex < Policy.Count);
        }

        protected virtual IReadOnlyList<Type> GetAllEntities()
        {
            var baseMessageType = typeof(IMessage);
            var baseMessageTypeCallingAssembly = baseMessageType.Assembly;
            // Keeps classes that implement IMessage and are non-public, non-abstract and not
            // interfaces, with names ending in "Message" under ordinal comparison, and excludes
            // the Message type in scope here.
            var result = baseMessageTypeCallingAssembly
                .GetTypes()
                .Where(x =>
                    typeof(IMessage).IsAssignableFrom(x)
                    && (x != typeof(Message))
                    && !x.IsInterface
                    && !x.IsAbstract
                    && !x.IsPublic
                    && x.Name.EndsWith("Message", StringComparison.Ordinal)
                )
                .ToList();
            return result;
        }

        protected virtual Type GetMessageType(string microserviceAddress, string messageName)
        {
            // Both arguments must be non-empty; otherwise an ArgumentException names the offending
            // parameter.
            if (string.IsNullOrEmpty(microserviceAddress))
                throw new ArgumentException("Microservice address can not be null or empty", nameof(microserviceAddress));
            if (string.IsNullOrEmpty(messageName))
                throw new ArgumentException("Message name can not be null or empty", nameof(messageName));
            Type result;
            try
            {
                // The namespace test ignores case and matches substrings, so address "Foo" matches
                // namespace "X.Foo.Messages"; Single then requires exactly one type whose
                // lowercase name matches.
                result = MessageTypes
                    .Where(t => t.Namespace.Contains(microserviceAddress, StringComparison.OrdinalIgnoreCase))
                    .Single(x => x.Name.ToLower() == messageName);
            }
            catch (InvalidOperationException ioe)
            {
                // Single throws InvalidOperationException when there are zero or several matches;
                // it is rethrown as InvalidDataException with the original as the inner exception.
                throw new InvalidDataException($"{messageName} is an unknown message type in microserviceAddress. See the inner exception for details.", ioe);
            }
            return result;
        }
    }
}
