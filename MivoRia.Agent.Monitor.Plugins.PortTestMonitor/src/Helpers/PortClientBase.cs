/*
 * Implements the public connect, send and receive calls of a port client on top of abstract
 * transport members, and turns their failures into client exceptions that carry a result object.
 * Connect builds the endpoint and then applies the policy's timeouts. SendData forwards one
 * buffer, and ReceiveData keeps reading while the subclass reports more data. Each public call
 * checks the cancellation token before it touches the transport.
 */
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Helpers
{
    internal abstract class PortClientBase : IPortClient
    {
        protected abstract void SetTimeouts(PortMonitorTestSessionPolicy sessionPolicy);
        
        protected abstract ClientConnectResult Connect(string hostName, IPEndPoint endpoint, PortMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken);
        protected abstract ClientSendResult Send(byte[] data, CancellationToken cancellationToken);
        /// <summary>
        /// Implementations return the number of bytes read and the array that holds them; a count
        /// of zero ends ReceiveData's loop.
        /// </summary>
        protected abstract Tuple<int,byte[]> Receive(byte[] buffer, CancellationToken cancellationToken);
        protected abstract bool DataAvailable();
        public abstract void Dispose();

        public ClientConnectResult Connect(string hostName, IPAddress address, InternetPort port, PortMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
        {
            IPEndPoint endpoint = new IPEndPoint(address, (int)port);
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                return Connect(hostName, endpoint, sessionPolicy, cancellationToken);
            }
            catch (Exception ex)
            {
                // Every failure, cancellation included, is wrapped with a newly created result
                // rather than anything from the attempt.
                throw new ClientConnectException(ex, ClientConnectResult.Create());
            }
            finally
            {
                // Runs whether the connect succeeded, failed or was cancelled, so timeouts are
                // always applied.
                SetTimeouts(sessionPolicy);
            }
        }

        public  ClientSendResult SendData(byte[] data, PortMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                return Send(data, cancellationToken);
            }
            catch (NotSupportedException)
            {
                // NotSupportedException passes through unchanged, while every other exception is
                // wrapped.
                throw;
            }
            catch (Exception ex)
            {
                throw new ClientSendException(ex, ClientSendResult.Create());
            }
        }

        public  ClientReceiveResult ReceiveData(byte[] buffer, CancellationToken cancellationToken)
        {
            int totalAmountOfBytesRead = 0;
            List<byte> responseByteData = new List<byte>();
            ClientReceiveResult receiveResult = ClientReceiveResult.Create();
            try
            {
                do
                {
                    // The loop always reads once before asking DataAvailable. For example, reads
                    // of 512 and then 100 bytes, after which no data is available, give a total of
                    // 612 and a 612-byte array.
                    cancellationToken.ThrowIfCancellationRequested();
                    Tuple<int, byte[]> results = Receive(buffer, cancellationToken);
                    if (results.Item1 == 0)
                        break;

                    totalAmountOfBytesRead += results.Item1;
                    responseByteData.AddRange(new ArraySegment<byte>(results.Item2, 0, results.Item1));
                } while (DataAvailable());
                receiveResult.With(null, totalAmountOfBytesRead, responseByteData.ToArray());
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The result is filled only by the With call at the end of the try block, so an
                // exception during reading carries it without the bytes collected so far.
                throw new ClientReceiveException(ex, receiveResult);
            }
            return receiveResult;
        }
    }
}
