/*
 * Sends one PAC request to the evaluator over a named pipe on the local machine and returns the
 * raw reply bytes. Each call opens a new two-way pipe, waits up to the policy timeout to connect,
 * writes the request and collects every byte until the evaluator closes the pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy.Windows
{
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

            // WriteThrough makes each write go past intermediate caches straight to the pipe
            // server.
            using (var pipeClient = new NamedPipeClientStream(PipeLocalMachine, Policy.ProcessorPipeName, PipeDirection.InOut, PipeOptions.WriteThrough))
            {
                try
                {
                    // Only a negative timeout other than -1 (infinite) is rethrown as
                    // InvalidOperationException; a connect that runs out of time throws
                    // TimeoutException to the caller unchanged.
                    pipeClient.Connect(Policy.ProcessorTimeoutMilliseconds);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    throw new InvalidOperationException("Failed to set timeout for NamedPipeClientStream", ex);
                }

                pipeClient.Write(request, 0, request.Length);
                var bytes = new byte[1024];
                var length = 0;
                // Reads in chunks of at most 1024 bytes until the evaluator closes the pipe.
                using (var reply = new MemoryStream())
                {
                    while ((length = pipeClient.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        reply.Write(bytes, 0, length);
                    }

                    // Returns the bytes received, so a closed pipe yields an empty array.
                    return reply.ToArray();
                }
            }
        }
    }
}
