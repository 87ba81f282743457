/*
 * Sends a request over a Unix domain stream socket at the policy's path and returns every byte
 * read until the peer closes the connection. Each call opens a fresh socket, applies the policy's
 * write and read timeouts, writes the whole request, then reads in 1024-byte chunks. No connection
 * state is kept between calls. Connect failures and out-of-range timeouts are rethrown as
 * InvalidOperationException.
 */
using System;
using System.Net.Sockets;
using System.Security;
using System.Text;
using MivoRia.Agent.Foundation.Proxy.Interfaces;

namespace MivoRia.Agent.Foundation.Proxy.Internal.Linux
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
            // The null check happens before any socket is opened.
            if (request == null)
                throw new ArgumentNullException("Specified null request!");

            using (Socket socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP))
            {
                try
                {
                    socket.Connect(new UnixDomainSocketEndPoint(Policy.ProcessorSocketPath));
                }
                catch (Exception e) when (e is SecurityException || e is SocketException)
                {
                    throw new InvalidOperationException("CallProcessor encountered communication exception", e);
                }

                using (NetworkStream networkStream = new NetworkStream(socket))
                {
                    try
                    {
                        // NetworkStream rejects a timeout of 0, or any negative value other than
                        // -1, with ArgumentOutOfRangeException, which is caught below.
                        networkStream.WriteTimeout = (int)Policy.ProcessorWriteTimeout;
                        networkStream.ReadTimeout = (int)Policy.ProcessorReadTimeout;
                    }
                    catch (ArgumentOutOfRangeException exception)
                    {
                        throw new InvalidOperationException("Failed to set timeout for NetworkStream", exception);
                    }

                    networkStream.Write(request, 0 ,request.Length);

                    byte[] buffer = new byte[1024];
                    StringBuilder sb = new StringBuilder();
                    int readBytes = 0;
                    // Reads go on until the processor closes the stream, so a reply that arrives in
                    // parts after a gap is read whole.
                    do
                    {
                        readBytes = networkStream.Read(buffer, 0, buffer.Length);
                        // Chunks are decoded as ASCII, so any byte above 127 comes back as '?' in
                        // the array built at the end. The final zero-byte read appends nothing.
                        sb.AppendFormat("{0}", Encoding.ASCII.GetString(buffer, 0, readBytes));
                    } while (readBytes > 0);
                    return Encoding.ASCII.GetBytes(sb.ToString());
                }
            }
        }
    }
}
