/*
 * Runs a Unix domain socket listener that treats each accepted connection as one message and
 * passes its bytes to a caller's callback. Start checks its arguments, deletes any leftover socket
 * file and launches StartSocketAsync in the background; that loop binds to the path built from the
 * policy prefix and suffix, listens, and hands every accepted connection to ReceiveMessage, which
 * reads the whole stream on its own task. One cancellation token stops the loop and all reads, and
 * the socket file is deleted again when the loop ends.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Channels;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Linux.Sockets
{
  internal class SocketServer : ITransportServer
  {
    #region Publicly-Accessible Interface

    public SocketServer( ITransportServerFactory factory, ISocketTransportPolicy policy )
    {
      Factory = factory;
      Policy = policy;
    }

    public virtual void Start( string endpointName, Action<byte[]> dataReceiverFn, CancellationToken cancellationToken )
    {
      if( endpointName == null ) throw new ArgumentNullException( nameof( endpointName ) );
      if( string.IsNullOrWhiteSpace( endpointName ) ) throw new ArgumentException( "Cannot be empty or all-whitespace string", nameof( endpointName ) );
      if( dataReceiverFn == null ) throw new ArgumentNullException( nameof( dataReceiverFn ) );
      // The accept loop ends only on cancellation or an error, so a token that can never be
      // cancelled would keep the listener running.
      if( !cancellationToken.CanBeCanceled ) throw new ArgumentException( "Must be cancellable, else server will never successfully terminate", nameof( cancellationToken ) );
      // Binding a Unix socket to a path that already exists fails, so a file left from an earlier
      // run is removed first.
      DeleteEndpointFile( GetEndpointFilePath( endpointName ), endpointName );
      // Start returns at once; exceptions that StartSocketAsync rethrows stay on this discarded
      // task and never reach Start's caller.
      _ = Task.Run( async () =>
      {
        await StartSocketAsync( endpointName, dataReceiverFn, cancellationToken ).ConfigureAwait( false );
      }, cancellationToken );
    }

    #endregion

    #region Protected Interface

    protected ITransportServerFactory Factory { get; }
    protected ISocketTransportPolicy Policy { get; }

    protected void ReceiveMessage( Socket acceptedConnection, string endpointName, Action<byte[]> dataReceiverFn,
                                   CancellationToken cancellationToken )
    {
      // Each connection is read on its own task so the accept loop can take the next one
      // immediately; socket and stream are disposed once reading ends.
      _ = Task.Run( async () =>
      {
        try
        {
          using( acceptedConnection )
          using( var stream = new NetworkStream( acceptedConnection ) )
          {
            var messageData = await ReadDataAsync( stream, cancellationToken ).ConfigureAwait( false );
            // A cancellation requested during the read drops the message even if it arrived
            // complete.
            cancellationToken.ThrowIfCancellationRequested();
            SafeCallDataReceiverHandler( messageData, dataReceiverFn, endpointName );
          }
        }
        catch( OperationCanceledException canceledEx )
        {
          HandleCanceledException( endpointName, "Socket server's read or dispatch operation was cancelled",
                                   canceledEx );
        }
        catch( Exception unknownEx )
        {
          HandleUnknownException( endpointName, "Socket server's read or dispatch operation encountered unknown exception", unknownEx );
        }
      }, cancellationToken );
    }

    // Reads all bytes until the stream ends or the read is cancelled; messages larger than the policy's maximum read size are rejected
    protected async Task<byte[]> ReadDataAsync( NetworkStream stream, CancellationToken cancellationToken )
    {
      byte[] messageData;
      var maxMessageSize = ( int )Policy.MaxReadMemoryStreamSize;
      using( var messageDataStream = new MemoryStream() )
      {
        // Capacity is preset to the limit, 1,048,576 bytes by default, so the buffer never has to
        // grow.
        messageDataStream.Capacity = maxMessageSize;
        var buffer = new byte[81920];
        int bytesRead;
        // ReadAsync returns 0 when the peer stops sending, so a client must close or shut down its
        // side after writing for the message to be delivered.
        while( ( bytesRead = await stream.ReadAsync( buffer, 0, buffer.Length, cancellationToken ).ConfigureAwait( false ) ) > 0 )
        {
          // The running total is checked before each write, so oversized input fails without
          // reading to the end: with the 1,048,576-byte default, twelve full 81,920-byte chunks
          // total 983,040 bytes, and a thirteenth would reach 1,064,960 and throw; a total exactly
          // at the limit is accepted.
          if( messageDataStream.Length + bytesRead > maxMessageSize )
          {
            throw new InvalidDataException( "Socket server received a message larger than the maximum read size" );
          }

          messageDataStream.Write( buffer, 0, bytesRead );
        }

        // ToArray copies just the bytes written, not the preset capacity; a connection that sends
        // nothing yields an empty array, which is still passed to the receiver.
        messageData = messageDataStream.ToArray();
      }

      return messageData;
    }

    protected void SafeCallDataReceiverHandler( byte[] messageData, Action<byte[]> dataReceiverFn, string endpointName )
    {
      try
      {
        dataReceiverFn( messageData );
      }
      catch( Exception dataReceiverException )
      {
        HandleUnknownException( endpointName, "Socket server's data receiver threw unexpected exception", dataReceiverException );
      }
    }

    protected async Task StartSocketAsync( string endpointName, Action<byte[]> dataReceiverFn, CancellationToken cancellationToken )
    {
      string fullEndpointPath = GetEndpointFilePath( endpointName );
      try
      {
        using( var socket = new Socket( AddressFamily.Unix, SocketType.Stream, ProtocolType.IP ) )
        {
          var endpoint = new UnixDomainSocketEndPoint( fullEndpointPath );
          socket.Bind( endpoint );
          socket.Listen( Policy.MaxPendingConnectionsQueueLength );
          while( !cancellationToken.IsCancellationRequested )
          {
            // Cancelling while waiting here throws OperationCanceledException, which is caught
            // below and reported, after which the finally block deletes the socket file.
            var acceptedConnection = await socket.AcceptAsync( cancellationToken ).ConfigureAwait( false );
            // Not awaited: the message is read on ReceiveMessage's task while the loop accepts
            // again.
            ReceiveMessage( acceptedConnection, endpointName, dataReceiverFn, cancellationToken );
          }
        }
      }
      catch( OperationCanceledException canceledEx )
      {
        HandleCanceledException( endpointName, "Socket server's read operation was cancelled", canceledEx );
      }
      catch( SocketException socketEx )
      {
        // The wrapped exception leaves only after the finally block has removed the socket file.
        throw new InvalidOperationException( "INTERNAL INTEGRITY FAILURE: Socket server encountered a connection error", socketEx );
      }
      catch( System.Security.SecurityException securityEx )
      {
        throw new InvalidOperationException( "INTERNAL INTEGRITY FAILURE: Socket server requires sufficient permissions to access socket endpoint", securityEx );
      }
      catch( Exception unknownEx )
      {
        throw new InvalidOperationException( "INTERNAL INTEGRITY FAILURE: Socket server encountered unknown error when creating or reading from an endpoint", unknownEx );
      }
      finally
      {
        DeleteEndpointFile( fullEndpointPath, endpointName );
      }
    }

    /// <summary>
    /// Both handlers are empty here, so reported exceptions are dropped unless a subclass overrides
    /// them.
    /// </summary>
    protected virtual void HandleCanceledException( string endpointName, string message, OperationCanceledException canceledEx )
    {
    }

    protected virtual void HandleUnknownException( string endpointName, string message, Exception unknownEx )
    {
    }

    #endregion

    #region Internal Implementation

    private string GetEndpointFilePath( string endpointName )
    {
      // For example, with the default settings the name "ops" becomes
      // "/var/tmp/MivoRia/ops.sock".
      return string.Concat( Policy.EndpointPathPrefix, endpointName, Policy.EndpointPathSuffix );
    }

    /// <summary>
    /// A missing file is not an error for File.Delete; other failures go to HandleUnknownException
    /// so startup and the loop's cleanup continue.
    /// </summary>
    private void DeleteEndpointFile( string fullEndpointPath, string endpointName )
    {
      try
      {
        File.Delete( fullEndpointPath );
      }
      catch( Exception unknownEx )
      {
        HandleUnknownException( endpointName, "Socket server failed to delete its socket endpoint file", unknownEx );
      }
    }

    #endregion
  }
}
