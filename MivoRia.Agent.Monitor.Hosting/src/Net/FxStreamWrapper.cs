/*
 * Forwards every IStream call to one wrapped System.IO.Stream and tracks whether that stream is
 * owned. The stream arrives either through the constructor, which leaves it unowned, or through
 * SetStream, which a subclass calls once and can mark as owned. Dispose disposes only an owned
 * stream, then drops the reference; a null Stream doubles as the disposed flag. The CopyTo
 * overloads unwrap the destination through IStreamImpl, so copies run between raw streams.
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
		/// False by default, so a stream passed to the constructor is never disposed by this
		/// wrapper.
		/// </summary>
		private bool _isOwned;

		/// <summary>
		/// Also true right after the parameterless constructor, before SetStream has installed a
		/// stream.
		/// </summary>
		private bool IsDisposed
		{
			get { return Stream == null; }
		}

		protected Stream Stream { get; private set; }

		/// <summary>
		/// The explicit implementation lets other wrappers reach the raw stream without exposing it
		/// on IStream.
		/// </summary>
		Stream IStreamImpl.Stream
		{
			get { return Stream; }
		}

		#region members implemenatation of IStream interface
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

		public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			return Stream.BeginRead(buffer, offset, count, callback, state);
		}

		public IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			return Stream.BeginWrite(buffer, offset, count, callback, state);
		}
		/// <summary>
		/// Closes the wrapped stream directly, whatever _isOwned says, and keeps the reference, so
		/// IsDisposed stays false afterwards.
		/// </summary>
		public void Close() => Stream.Close();
		public void CopyTo(IStream destination)
		{
			// The destination must implement IStreamImpl or the cast throws InvalidCastException.
			// A null destination passes the cast and is rejected by Stream.CopyTo.
			IStreamImpl streamImpl = GetStreamImpl(destination);
			Stream.CopyTo(streamImpl.Stream);
		}
		public void CopyTo(IStream destination, int bufferSize)
		{
			IStreamImpl streamImpl = GetStreamImpl(destination);
			Stream.CopyTo(streamImpl.Stream, bufferSize);
		}

		public Task CopyToAsync(IStream destination)
		{
			IStreamImpl streamImpl = GetStreamImpl(destination);
			return Stream.CopyToAsync(streamImpl.Stream);
		}

		public Task CopyToAsync(IStream destination, int bufferSize)
		{
			IStreamImpl streamImpl = GetStreamImpl(destination);
			return Stream.CopyToAsync(streamImpl.Stream, bufferSize);
		}

		public Task CopyToAsync(IStream destination, int bufferSize, CancellationToken cancellationToken)
		{
			IStreamImpl streamImpl = GetStreamImpl(destination);
			return Stream.CopyToAsync(streamImpl.Stream, bufferSize, cancellationToken);
		}
		public int EndRead(IAsyncResult asyncResult) => Stream.EndRead(asyncResult);

		public void EndWrite(IAsyncResult asyncResult) => Stream.EndWrite(asyncResult);

		public void Flush() => Stream.Flush();

		public Task FlushAsync() => Stream.FlushAsync();

		public Task FlushAsync(CancellationToken cancellationToken) => Stream.FlushAsync(cancellationToken);

		public int Read(byte[] buffer, int offset, int count) => Stream.Read(buffer, offset, count);

		public Task<int> ReadAsync(byte[] buffer, int offset, int count) => Stream.ReadAsync(buffer, offset, count);

		public Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			return Stream.ReadAsync(buffer, offset, count, cancellationToken);
		}

		public int ReadByte() => Stream.ReadByte();

		public long Seek(long offset, SeekOrigin origin) => Stream.Seek(offset, origin);

		public void SetLength(long value) => Stream.SetLength(value);
		public void Write(byte[] buffer, int offset, int count) => Stream.Write(buffer, offset, count);

		public Task WriteAsync(byte[] buffer, int offset, int count) => Stream.WriteAsync(buffer, offset, count);

		public Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			return Stream.WriteAsync(buffer, offset, count, cancellationToken);
		}
		public void WriteByte(byte value) => Stream.WriteByte(value);
		#endregion IStream interface

		#region members implemenatation of IDispose interface

		public void Dispose() => Dispose(true);

		/// <summary>
		/// A second call finds Stream null and does nothing. With disposing false, the reference is
		/// kept.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (_isOwned)
						Stream.Dispose();

					// Clearing the reference marks the wrapper disposed, even when the stream was
					// not owned and stays open for its owner.
					Stream = null;
				}
			}
		}
		#endregion IDispose interface

		/// <summary>
		/// Starts with no stream. A subclass must call SetStream before any forwarding member is
		/// used, or those members dereference null.
		/// </summary>
		public FxStreamWrapper() : this(null)
		{
		}

		public FxStreamWrapper(Stream stream)
		{
			Stream = stream;
		}

		/// <summary>
		/// Throws if a stream is already set, so a wrapper built with a stream, or already given
		/// one, cannot be re-pointed.
		/// </summary>
		protected void SetStream(Stream stream, bool takeOwnership)
		{
			if (Stream != null)
			{
				throw new InvalidOperationException(
					"The wrapped Stream object is already set and cannot be changed.");
			}
			Stream = stream;
			_isOwned = takeOwnership;
		}

		private static IStreamImpl GetStreamImpl(IStream destination)
		{
			return (IStreamImpl)destination;
		}

	}
}
