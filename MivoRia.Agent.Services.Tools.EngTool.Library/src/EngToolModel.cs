/*
 * Runs one command and waits for a microservice's reply. ExecuteAsync looks up the command named
 * by the command policy, subscribes to the receiver's MessageReceived event, executes the command,
 * and then blocks for up to the policy timeout. The event handler stores the message and cancels
 * that wait. A reply goes to the message formatter, while a timeout or an unknown command is
 * reported through the writer and becomes a non-zero exit code.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Tools.EngTool.Library.Formatter;
using MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces;
using MivoRia.Agent.Services.Tools.EngTool.Library.Internal;
using MivoRia.Agent.Services.Tools.EngTool.Library.Policies;
using MivoRia.Agent.Services.Tools.EngTool.Library.Writer;

namespace MivoRia.Agent.Services.Tools.EngTool.Library
{
    internal class EngToolModel : IEngToolModel
    {
        private IWriter Writer { get; }
        private ICancellationToken CancellationToken { get; }
        private ICommandFactory CommandFactory { get; }
        private IEngToolPolicy Policy { get; }
        private IEngtoolOptionsPolicy EngtoolOptionsPolicy { get; }
        private ICommandPolicy CommandPolicy { get; }
        private IContextPolicy ContextPolicy { get; }
        private IMessageReceiver MessageReceiver { get; }
        private INotifyMessageReceipt NotifyMessageReceipt { get; }
        private IMessageFormatter MessageFormatter { get; }
        /// <summary>
        /// A fresh source is created for each execution and linked to the injected token; the
        /// handler cancels it to end the wait early.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        /// <summary>
        /// Written by the event handler and read by ExecuteAsync after the wait.
        /// </summary>
        private Messages.Interfaces.IMessage _receivedMessage;

        public EngToolModel(IWriter writer, ICancellationToken cancellationToken, ICommandFactory commandFactory,
            IEngToolPolicy policy, IEngtoolOptionsPolicy engtoolOptionsPolicy, ICommandPolicy commandPolicy,
            IContextPolicy contextPolicy, IMessageReceiver messageReceiver, IMessageFormatter messageFormatter)
        {
            Writer = writer;
            CancellationToken = cancellationToken;
            CommandFactory = commandFactory;
            Policy = policy;
            EngtoolOptionsPolicy = engtoolOptionsPolicy;
            CommandPolicy = commandPolicy;
            ContextPolicy = contextPolicy;
            MessageReceiver = messageReceiver;
            // The cast throws at construction unless the registered IMessageReceiver also
            // implements INotifyMessageReceipt.
            NotifyMessageReceipt = (INotifyMessageReceipt)MessageReceiver;
            MessageFormatter = messageFormatter;
        }

        public async Task<int> ExecuteAsync()
        {
            // The result is 0 when a reply arrived or the outer token cancelled the wait, -1 for
            // an unknown command, and -2 for a timeout.
            int exitCode = 0;
            var cmd = CommandFactory.CreateCommand(CommandPolicy.CommandName);
            if (cmd != null)
            {
                // Because of the link, either an outside cancellation or a received message ends
                // the wait below.
                _cancellationToken = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken.Token);
                // Subscribing before Execute means a reply raised during or right after the send
                // is not missed.
                NotifyMessageReceipt.MessageReceived += NotifyMessageReceipt_MessageReceived; //Subscribe listen for the events coming form the microservice
                cmd.Execute(); //send the message to microservice
                try
                {
                    // This blocks the thread rather than awaiting. If the delay runs out first,
                    // control falls through to the timeout message, which reports 360 seconds with
                    // the default 360000 ms. Cancellation throws OperationCanceledException, which
                    // is caught below.
                    Task.Delay((int)Policy.ResponseMessageWaitTimeout).Wait(_cancellationToken.Token);
                    Writer.WriteLine($"Waited {TimeSpan.FromMilliseconds((int)Policy.ResponseMessageWaitTimeout).TotalSeconds} " +
                        $"seconds without any response from the {ContextPolicy.ContextName}.");
                    exitCode = -2;
                }
                catch (OperationCanceledException)
                {

                }
                // A reply stored after the timeout message but before this check is still
                // formatted, while the exit code stays -2.
                if (_receivedMessage != null)
                {
                    MessageFormatter.Format(_receivedMessage);
                }
                // Unsubscribing stops later messages from reaching this model's handler.
                NotifyMessageReceipt.MessageReceived -= NotifyMessageReceipt_MessageReceived;
            }
            else
            {
                Writer.WriteLine(CommandPolicy.CommandName + " is not a valid command.");
                exitCode = -1;
            }
            return exitCode;
        }

        /// <summary>
        /// Runs on whichever thread raises the event; each call overwrites the stored message and
        /// cancels the wait.
        /// </summary>
        protected void NotifyMessageReceipt_MessageReceived(object sender, Messages.Interfaces.IMessage message)
        {
            _receivedMessage = message;
            _cancellationToken.Cancel();
        }
    }
}
