/*
 * Defines a disposable test context that starts from a test envelope and source address, receives
 * interpreter messages and raises TestEnded.
 */
using System;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;


namespace MivoRia.Agent.Services.TxEng.Library.Interfaces
{
    internal interface ITxTestContext : IDisposable

    {
        event EventHandler<EventArgs> TestEnded;

        void StartExecution(ITestEnvelope testEnvelope, MicroserviceAddress sourceAddress);

        void HandleInterpreterMessage(IMessage message);
    }
}
