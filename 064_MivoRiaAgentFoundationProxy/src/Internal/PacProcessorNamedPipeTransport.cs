using MivoRia.Agent.Foundation.Proxy.Interfaces;
using System;
using System.IO.Pipes;

namespace MivoRia.Agent.Foundation.Proxy.Internal
{
    /// <summary>
    /// Windows transport: one named pipe connection per call on the local machine.
    /// </summary>
    public class PacProcessorNamedPipeTransport : IPacProcessorTransport
    {
        private const string PipeLocalMachine = ".";

        protected IPacProcessorNamedPipeTransportPolicy Policy { get; }

        public PacProcessorNamedPipeTransport(IPacProcessorNamedPipeTransportPolicy policy)
        {
            Policy = policy;
        }

        public byte[] CallProcessor(byte[] request)
        {
            if (request == null)
                throw new ArgumentNullException("Specified null request!");

            using NamedPipeClientStream pipe = new NamedPipeClientStream(PipeLocalMachine, Policy.ProcessorPipeName,
                                                PipeDirection.InOut, PipeOptions.WriteThrough);
            try
            {
                // Connect throws ArgumentOutOfRangeException for a timeout below -1; that is
                // rethrown as InvalidOperationException.
                pipe.Connect(Policy.ProcessorTimeoutMilliseconds);
            }
            catch (ArgumentOutOfRangeException exception)
            {
                throw new InvalidOperationException("Failed to set timeout for NamedPipeClientStream", exception);
            }

            pipe.Write(request, 0 ,request.Length);

            // Only one read of up to 1024 bytes is made; a longer reply is cut off at that size.
            byte[] buffer = new byte[1024];
            int readBytes = 0;
            readBytes = pipe.Read(buffer, 0, buffer.Length);
            // The buffer is trimmed to the number of bytes read, so a pipe closed without data
            // gives an empty array.
            Array.Resize(ref buffer, readBytes);

            return buffer;
        }
    }
}
