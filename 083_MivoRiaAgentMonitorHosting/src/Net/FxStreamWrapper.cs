/*
 * Adapts a System.IO.Stream to the IStream interface by forwarding every property and method to
 * the wrapped stream. The wrapped object is reachable through the internal IStreamImpl view, and
 * the CopyTo overloads use that view to unwrap the destination so copying runs from stream to
 * stream. A wrapper counts as disposed once its Stream reference is null. Dispose clears that
 * reference, and it disposes the stream only when SetStream gave the wrapper ownership. Derived
 * classes can start from the parameterless constructor and attach their stream later with
 * SetStream, which works only while no stream is set.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
   internal class FxStreamWrapper : IStream, IStreamImpl

   {
      /// <summary>
      /// Only SetStream sets this flag. The public constructor leaves it false, so this wrapper
      /// never disposes a stream passed to that constructor.
      /// </summary>
      private bool _isOwned;

      protected Stream Stream { get; private set; }

      Stream IStreamImpl.Stream
         {
         get { return Stream; }
         }

      /// <summary>
      /// The reference is null both before SetStream on a wrapper built with the parameterless
      /// constructor and after Dispose, so both states read as disposed.
      /// </summary>
      private bool IsDisposed { get { return Stream == null; } }

      #region IStream properties

      public bool CanRead
         {
         get { return Stream.CanRead; }
         }

      public bool CanSeek
         {
         get { return Stream.CanSeek; }
         }

      public bool CanTimeout
         {
         get { return Stream.CanTimeout; }
         }

      public bool CanWrite
         {
         get { return Stream.CanWrite; }
         }

      public long Length
         {
         get { return Stream.Length; }
         }

      public long Position
         {
         get { return Stream.Position; }
         set { Stream.Position = value; }
         }

      public int ReadTimeout
         {
         get { return Stream.ReadTimeout; }
         set { Stream.ReadTimeout = value; }
         }

      public int WriteTimeout
         {
         get { return Stream.WriteTimeout; }
         set { Stream.WriteTimeout = value; }
         }
      #endregion

      #region IStream methods

      public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
         {
         return Stream.BeginRead(buffer, offset, count, callback, state);
         }

      public IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
         {
         return Stream.BeginWrite(buffer, offset, count, callback, state);
         }

      /// <summary>
      /// Closes the wrapped stream whatever the ownership flag says. The reference is kept, so
      /// IsDisposed stays false afterwards.
      /// </summary>
      public void Close()
         {
         Stream.Close();
         }

      /// <summary>
      /// The destination must also implement IStreamImpl, as another FxStreamWrapper does. Copying
      /// starts at this stream's current position and writes into the destination's wrapped stream.
      /// </summary>
      public void CopyTo(IStream destination)
         {
         IStreamImpl destinationImpl = GetStreamImpl(destination);

         Stream.CopyTo(destinationImpl.Stream);
         }

      public void CopyTo(IStream destination, int bufferSize)
         {
         IStreamImpl destinationImpl = GetStreamImpl(destination);

         Stream.CopyTo(destinationImpl.Stream, bufferSize);
         }

      public Task CopyToAsync(IStream destination)
         {
         IStreamImpl destinationImpl = GetStreamImpl(destination);

         return Stream.CopyToAsync(destinationImpl.Stream);
         }

      public Task CopyToAsync(IStream destination, int bufferSize)
         {
         IStreamImpl destinationImpl = GetStreamImpl(destination);

         return Stream.CopyToAsync(destinationImpl.Stream, bufferSize);
         }

      public Task CopyToAsync(IStream destination, int bufferSize, CancellationToken cancellationToken)
         {
         IStreamImpl destinationImpl = GetStreamImpl(destination);

         return Stream.CopyToAsync(destinationImpl.Stream, bufferSize, cancellationToken);
         }

      public int EndRead(IAsyncResult asyncResult)
         {
         return Stream.EndRead(asyncResult);
         }

      public void EndWrite(IAsyncResult asyncResult)
         {
         Stream.EndWrite(asyncResult);
         }

      public void Flush()
         {
         Stream.Flush();
         }

      public Task FlushAsync()
         {
         return Stream.FlushAsync();
         }

      public Task FlushAsync(CancellationToken cancellationToken)
         {
         return Stream.FlushAsync(cancellationToken);
         }

      public int Read(byte[] buffer, int offset, int count)
         {
         return Stream.Read(buffer, offset, count);
         }

      public Task<int> ReadAsync(byte[] buffer, int offset, int count)
         {
         return Stream.ReadAsync(buffer, offset, count);
         }

      public Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
         {
         return Stream.ReadAsync(buffer, offset, count, cancellationToken);
         }

      public int ReadByte()
         {
         return Stream.ReadByte();
         }

      public long Seek(long offset, SeekOrigin origin)
         {
         return Stream.Seek(offset, origin);
         }

      public void SetLength(long value)
         {
         Stream.SetLength(value);
         }

      public void Write(byte[] buffer, int offset, int count)
         {
         Stream.Write(buffer, offset, count);
         }

      public Task WriteAsync(byte[] buffer, int offset, int count)
         {
         return Stream.WriteAsync(buffer, offset, count);
         }

      public Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
         {
         return Stream.WriteAsync(buffer, offset, count, cancellationToken);
         }

      public void WriteByte(byte value)
         {
         Stream.WriteByte(value);
         }
      #endregion

      #region IDisposable methods

      public void Dispose()
         {
         Dispose(true);
         }

      /// <summary>
      /// Only the first call with disposing true does any work: it disposes an owned stream and
      /// then nulls the reference, so repeat calls find IsDisposed true and return. A false
      /// argument changes nothing.
      /// </summary>
      protected virtual void Dispose(bool disposing)
         {
         if (!IsDisposed)
            {
            if (disposing)
               {
               if (_isOwned)
                  Stream.Dispose();

               Stream = null;
               }
            }
         return;
         }
      #endregion

      #region Constructors

      public FxStreamWrapper()
         {
         return;
         }
      public FxStreamWrapper(Stream stream)
         {
         Stream = stream;
         return;
         }

      /// <summary>
      /// Throws whenever a stream is already set, whether by the other constructor or an earlier
      /// call, so an attached stream cannot be swapped. Once Dispose has cleared it, the check
      /// passes again. Passing true for takeOwnership makes Dispose dispose the stream.
      /// </summary>
      protected void SetStream(Stream stream, bool takeOwnership)
         {
         if (Stream != null)
            throw new InvalidOperationException("The wrapped Stream object is already set and cannot be changed.");

         Stream = stream;
         _isOwned = takeOwnership;
         return;
         }
      #endregion

      #region Static utility methods

      /// <summary>
      /// This is a plain cast, so any IStream that does not implement IStreamImpl makes it throw
      /// InvalidCastException.
      /// </summary>
      private static IStreamImpl GetStreamImpl(IStream destination)
         {
         return (IStreamImpl)destination;
         }
      #endregion
   }
}
