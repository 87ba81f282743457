/*
 * Sends one PAC request to the evaluator over a Unix domain socket and returns the whole reply.
 * Each call opens a new stream socket to the configured path, applies the policy's write and read
 * timeouts to a NetworkStream wrapping it, writes the request in one go and reads until the peer
 * closes, so the evaluator must close its side after answering.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy.Linux
{
    public class PacProcessorSocketTransport : IPacProcessorTransport
    {
        protected IPacProcessorSocketTransportPolicy Policy { get; }

        public PacProcessorSocketTransport(IPacProcessorSocketTransportPolicy policy)
        {
            Policy = policy;
        }

        public byte[] CallProcessor(byte[] request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("Specified null request!");
            }

            using (Socket clientSocket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP))
            {
                try
                {
                    // Security and socket errors while connecting, such as a missing socket file
                    // or no listener, are rethrown as InvalidOperationException with the original
                    // kept as inner exception.
                    clientSocket.Connect(new UnixDomainSocketEndPoint(Policy.ProcessorSocketPath));
                }
                catch (Exception e) when (e is SecurityException || e is SocketException)
                {
                    throw new InvalidOperationException("CallProcessor encountered communication exception", e);
                }

                // for now, just stream it in and out because these messages are small
                using (var networkStream = new NetworkStream(clientSocket))
                {
                    try
                    {
                        // Milliseconds is converted through long to int; NetworkStream rejects
                        // zero and negative timeouts other than -1 (infinite) with
                        // ArgumentOutOfRangeException, which is rethrown here as
                        // InvalidOperationException.
                        networkStream.WriteTimeout = (int)(long)Policy.ProcessorWriteTimeout;
                        networkStream.ReadTimeout = (int)(long)Policy.ProcessorReadTimeout;
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        throw new InvalidOperationException("Failed to set timeout for NetworkStream", ex);
                    }

                    networkStream.Write(request, 0, request.Length);
                    var bytes = new byte[1024];
                    var build = new StringBuilder();
                    var length = 0;
                    // Reads until the evaluator closes its end of the connection; each read
                    // waits up to the read timeout, so a reply sent in several parts is kept whole.
                    do
                    {
                        length = networkStream.Read(bytes, 0, bytes.Length);
                        // Each chunk is decoded as ASCII on its own, so any byte above 127 becomes
                        // '?', and the final conversion back to bytes keeps that substitution.
                        build.AppendFormat("{0}", Encoding.ASCII.GetString(bytes, 0, length));
                    } while (length > 0);

                    return Encoding.ASCII.GetBytes(build.ToString());
                }
            }
        }
    }
}
