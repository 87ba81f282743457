/*
 * Sends a request to the PAC helper over a named pipe on the local machine and returns the reply
 * bytes. Each call opens a new client stream to the pipe named by policy, waits up to the policy
 * timeout to connect, writes the request, and reads until the server closes the pipe.
 */
using MivoRia.Agent.Foundation.Proxy.Interfaces;
using System;
using System.IO;
using System.IO.Pipes;

namespace MivoRia.Agent.Foundation.Proxy.Internal
{
    public class PacProcessorNamedPipeTransport : IPacProcessorTransport
    {
        /// <summary>
        /// "." as the server name addresses the local machine.
        /// </summary>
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
                // A server that does not appear in time raises TimeoutException, which is not
                // caught here. Only an invalid timeout value is wrapped.
                pipe.Connect(Policy.ProcessorTimeoutMilliseconds);
            }
            catch (ArgumentOutOfRangeException exception)
            {
                throw new InvalidOperationException("Failed to set timeout for NamedPipeClientStream", exception);
            }

            // The request is written in full before any read starts, so the helper must see the
            // whole request before replying.
            pipe.Write(request, 0 ,request.Length);

            // Reads of up to 1024 bytes are repeated until the helper closes the pipe.
            byte[] buffer = new byte[1024];
            using MemoryStream reply = new MemoryStream();
            int readBytes = 0;
            while ((readBytes = pipe.Read(buffer, 0, buffer.Length)) > 0)
                reply.Write(buffer, 0, readBytes);
            // Only the bytes read are returned, so a pipe closed without data
            // gives an empty array.
            return reply.ToArray();
        }
    }
}
