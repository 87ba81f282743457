using System;
using System.IO.Pipes;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy.Windows
{
    /// <summary>
    /// Sends one request to the PAC evaluator over a named pipe on the local machine, with a new
    /// pipe per call.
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
            {
                throw new ArgumentNullException("Specified null request!");
            }

            using (var pipeClient = new NamedPipeClientStream(PipeLocalMachine, Policy.ProcessorPipeName, PipeDirection.InOut, PipeOptions.WriteThrough))
            {
                try
                {
                    // Blocks up to the policy timeout; a negative value other than -1 raises
                    // ArgumentOutOfRangeException, rewrapped below.
                    pipeClient.Connect(Policy.ProcessorTimeoutMilliseconds);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    throw new InvalidOperationException("Failed to set timeout for NamedPipeClientStream", ex);
                }

                pipeClient.Write(request, 0, request.Length);
                var bytes = new byte[1024];
                var length = 0;
                // A single read of at most 1024 bytes; any longer reply is truncated.
                length = pipeClient.Read(bytes, 0, bytes.Length);
                // Trims the buffer to the bytes received, so a closed pipe yields an empty array.
                Array.Resize(ref bytes, length);

                return bytes;
            }
        }
    }
}
