using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO
{
	/// <summary>
	/// Fast binary reader.
	/// IO reads are executed either on the same thread or on a different thread depending on what the caller specified.
	/// If a different thread has been specified the object will attempt to fetch the next buffer as soon as the caller requests a buffer. This in many cases (but not all) will asynchronously fetch the subsequent buffer thus making it available by the time the caller needs it. If that is not the case the caller falls back to synchronous operation.
	/// The caller can force synchronization by calling Finish() method - this will block until the outstanding asynchronous call, if any, is complete.
	/// </summary>
	public class FastBinaryReader : BinaryReader
	{
		public const int DefaultBufferSize = 65536;
		private const int SmallBufferSize = 1024;
		private bool _loadIOOnDifferentThread;
		private byte[] _buffer;
		private byte[] _nextBuffer;
		private CancellationTokenSource _cancelSource;
		private double _totalTimeIO;
		private Encoding _encoding;
		private int _currentSize;
		private int _nextSize;
		private int _currentPosition;
		private long _totalBytesRead;
		private StopWatch _stopWatch;
		private Stream _stream;
		private byte[] _smallBuffer = new byte[SmallBufferSize];
		private Task<int> _fillNextBufferTask;

		/// <summary>
		/// Returns the IO time needed to satisfy the read operations.
		/// </summary>
		public double TotalTimeSecsIO => _totalTimeIO;

		public long Position
		{
			get
			{
				int asyncResult = 0;
				if (_fillNextBufferTask != null)
				{
					// wait till done - this can bite but it is already too late
					asyncResult = _fillNextBufferTask.Result;
				}

				// The underlying stream sits past both the current buffer and any pending next
				// buffer, so both sizes are subtracted. Example: stream at 131072, current size
				// 65536, pending read 65536, offset 100 gives 100.
				return _stream.Position - _currentSize - asyncResult + _currentPosition;
			}
		}

		public long TotalBytesRead => _totalBytesRead;

		/// <summary>
		/// The base reader gets the same encoding default as _encoding, UTF8 when null.
		/// </summary>
		public FastBinaryReader(Stream stream, bool loadIOOnDifferentThread, int bufferSize = DefaultBufferSize, Encoding encoding = null) : base(stream, encoding ?? Encoding.UTF8)
		{
			_buffer = new byte[bufferSize];
			_stream = stream;
			_loadIOOnDifferentThread = loadIOOnDifferentThread;
			if (_loadIOOnDifferentThread)
			{
				// The second buffer and cancellation source exist only in background mode; the
				// sync path never touches them.
				_nextBuffer = new byte[bufferSize];
				_cancelSource = new CancellationTokenSource();
			}

			_encoding = encoding ?? Encoding.UTF8;
		}

		#region Overridden methods

		/// <summary>
		/// Reads a Boolean value - overridden because base implementation calls Read().
		/// </summary>
		/// <returns>Bool value.</returns>
		public override bool ReadBoolean()
		{
			return ReadByte() == 1;
		}

		public override byte ReadByte()
		{
			var (position, buffer) = FillSmallBuffer(1);
			return buffer[position];
		}

		public override sbyte ReadSByte()
		{
			var (position, buffer) = FillSmallBuffer(1);
			return (sbyte)buffer[position];
		}

		public override short ReadInt16()
		{
			var (position, buffer) = FillSmallBuffer(2);
			// Little-endian decoding of two bytes; the cast to short restores the sign from bit
			// 15.
			return (short)(buffer[position] | (buffer[position + 1] << 8));
		}

		public override ushort ReadUInt16()
		{
			var (position, buffer) = FillSmallBuffer(2);
			return (ushort)(buffer[position] | (buffer[position + 1] << 8));
		}

		public override int ReadInt32()
		{
			var (position, buffer) = FillSmallBuffer(4);
			return (int)(buffer[position] | (buffer[position + 1] << 8) | (buffer[position + 2] << 16) | (buffer[position + 3] << 24));
		}

		public override uint ReadUInt32()
		{
			var (position, buffer) = FillSmallBuffer(4);
			return (uint)(buffer[position] | ((uint)buffer[position + 1] << 8) | ((uint)buffer[position + 2] << 16) | ((uint)buffer[position + 3] << 24));
		}

		public override long ReadInt64()
		{
			var (position, buffer) = FillSmallBuffer(8);
			uint v1 = buffer[position] | ((uint)buffer[position + 1] << 8) | ((uint)buffer[position + 2] << 16) | ((uint)buffer[position + 3] << 24);
			uint v2 = buffer[position + 4] | ((uint)buffer[position + 5] << 8) | ((uint)buffer[position + 6] << 16) | ((uint)buffer[position + 7] << 24);
			// Assembled from two 32-bit halves so the low half is not sign-extended into the high
			// half.
			return (long)v2 << 32 | v1;
		}

		public override ulong ReadUInt64()
		{
			var (position, buffer) = FillSmallBuffer(8);
			uint v1 = buffer[position] | ((uint)buffer[position + 1] << 8) | ((uint)buffer[position + 2] << 16) | ((uint)buffer[position + 3] << 24);
			uint v2 = buffer[position + 4] | ((uint)buffer[position + 5] << 8) | ((uint)buffer[position + 6] << 16) | ((uint)buffer[position + 7] << 24);
			return (ulong)v2 << 32 | v1;
		}

		public override unsafe float ReadSingle()
		{
			var (position, buffer) = FillSmallBuffer(4);
			uint tmpBuffer = buffer[position] | ((uint)buffer[position + 1] << 8) | ((uint)buffer[position + 2] << 16) | ((uint)buffer[position + 3] << 24);
			// Reinterprets the 32 bits as an IEEE float without conversion.
			return *((float*)&tmpBuffer);
		}

		public override unsafe double ReadDouble()
		{
			var (position, buffer) = FillSmallBuffer(8);
			uint lo = buffer[position] | ((uint)buffer[position + 1] << 8) | ((uint)buffer[position + 2] << 16) | ((uint)buffer[position + 3] << 24);
			uint hi = buffer[position + 4] | ((uint)buffer[position + 5] << 8) | ((uint)buffer[position + 6] << 16) | ((uint)buffer[position + 7] << 24);
			ulong tmpBuffer = ((ulong)hi) << 32 | lo;
			return *((double*)&tmpBuffer);
		}

		public unsafe string ReadString(int countBytes)
		{
			var (position, buffer) = FillSmallBuffer(countBytes);
			// For UTF-16 the bytes are copied straight into chars; countBytes is halved, so an odd
			// count drops its last byte.
			if (_encoding != Encoding.Unicode)
			{
				return _encoding.GetString(buffer, position, countBytes);
			}
			fixed (byte* ptr = buffer)
				return new string((char*)(ptr + position), 0, countBytes >> 1);
		}

		public override int Read(byte[] buffer, int index, int count)
		{
			if (_currentSize == 0)
			{
				FillBuffer(false);
				if (_currentSize == 0)
					return 0;
			}

			int result = count;

			// n is the end offset within the current buffer if the whole request fits.
			int n = count + _currentPosition;
			if (n <= _currentSize)
			{
				Array.Copy(_buffer, _currentPosition, buffer, index, count);
				_currentPosition = _currentPosition + count;
			}
			else
			{
				int bytesRead = _currentSize - _currentPosition;
				if (bytesRead > 0)
				{
					Array.Copy(_buffer, _currentPosition, buffer, index, bytesRead);
				}

				int n2 = count - bytesRead;
				while (n2 > 0)
				{
					FillBuffer(false);
					if (_currentSize == 0)
						break;
					// Copies at most count bytes in total, taking up to one full buffer per
					// refill.
					int n3 = Math.Min(count, bytesRead + _currentSize);
					// Leaves the read position just past the bytes taken from the freshly loaded
					// buffer.
					_currentPosition = n3 - bytesRead;
					Array.Copy(_buffer, 0, buffer, index + bytesRead, _currentPosition);
					bytesRead = n3;
					n2 = count - bytesRead;
				}

				// Fewer than count bytes are returned only when the stream ended.
				result = bytesRead;
			}

			return result;
		}

		public override byte[] ReadBytes(int count)
		{
			// The array has the requested length even when fewer bytes remain; the tail stays
			// zero.
			byte[] buffer = new byte[count];
			Read(buffer, 0, count);
			return buffer;
		}

		#endregion Overridden methods

		/// <summary>
		/// Sets position in the stream.
		/// </summary>
		/// <param name="position">Position according to the value of <see cref="seekOrigin"/>.</param>
		/// <param name="seekOrigin">Current position of the stream</param>
		/// <returns>Position in the stream.</returns>
		public long Seek(long position, SeekOrigin seekOrigin)
		{
			if (seekOrigin == SeekOrigin.Current)
				return SeekCurrent(position);
			else if (seekOrigin == SeekOrigin.Begin)
			{
				// Converted to a relative move so a target inside the buffer avoids stream IO.
				long currentPosition = Position;
				return SeekCurrent(position - currentPosition);
			}
			else
			{
				Finish();
				_stream.Seek(position, SeekOrigin.End);
				ClearBuffers();
				// Buffers are emptied, so Position equals the stream position here.
				return Position;
			}
		}

		/// <summary>
		/// Sets stream onto the new position - it preferentially uses the next buffer.
		/// </summary>
		/// <param name="position">Position to seek. Must be greater or equal to 0. It is a logical position in the unpacked,decoded stream.</param>
		/// <returns>Position in the stream.</returns>
		public long SeekCurrent(long position)
		{
			if (position == 0)
			{
				return Position;
			}
			// let's see if we are still within the current buffer.
			long newPosition = position + _currentPosition;
			// Equality with _currentSize is allowed; the next read then refills.
			if (newPosition <= _currentSize && newPosition >= 0)
			{
				// move the position in the current buffer
				_currentPosition = (int)newPosition;
				return Position;
			}

			// we are seeking beyond the current buffer, so move to a new position and re-load the buffers
			long currentPosition = Position;
			_stream.Seek(currentPosition + position, System.IO.SeekOrigin.Begin);
			ClearBuffers();
			return Position;
		}

		/// <summary>
		/// Resets current and next buffers so they can later be refilled.
		/// </summary>
		public void ClearBuffers()
		{
			_currentSize = 0;
			_nextSize = 0;
			_currentPosition = 0;
			// A pending background read is abandoned and its token cancelled; a fresh source is
			// needed because a cancelled one cannot be reused.
			if (_fillNextBufferTask != null)
			{
				_fillNextBufferTask = null;
				_cancelSource.Cancel();
				_cancelSource = new CancellationTokenSource();
			}
		}

		/// <summary>
		/// Blocks until the asynchronous call has completed.
		/// </summary>
		public void Finish()
		{
			// wait till the pending request has completed
			if (_fillNextBufferTask != null && !_fillNextBufferTask.IsCompleted)
			{
				try
				{
					_fillNextBufferTask.Wait();
				}
				catch (AggregateException ae)
				{
					// this is a normal situation if stream was disposed
					if (!(ae.GetBaseException() is ObjectDisposedException))
						throw;
				}
			}
		}

		/// <summary>
		/// Returns the array and offset holding size contiguous bytes; the array may be the shared
		/// small buffer, so it is valid only until the next read.
		/// </summary>
		public (int, byte[]) FillSmallBuffer(int size)
		{
			if (_currentSize == 0)
			{
				FillBuffer(true);
			}

			int n = _currentPosition + size;
			// Fast path: the value lies entirely in the current buffer and is read in place.
			if (n <= _currentSize)
			{
				(int, byte[]) result = (_currentPosition, _buffer);
				_currentPosition = n;
				return result;
			}

			byte[] smallBuffer;
			// Requests larger than SmallBufferSize allocate a new array each call.
			if (size > SmallBufferSize)
			{
				smallBuffer = new byte[size];
			}
			else
			{
				smallBuffer = _smallBuffer;
			}

			int bytesRead = Read(smallBuffer, 0, size);
			// Values spanning a buffer end must be complete, so a short read is end of stream.
			if (bytesRead < size)
				throw new EndOfStreamException();
			return (0, smallBuffer);
		}

		/// <summary>
		/// Fills current buffer.
		/// If IO operations are on a different thread switches buffers with the next one.
		/// </summary>
		/// <param name="throwIfEndOfStream">If true the method throws EndOfStreamException if it reaches the end of the stream. Otherwise - size of the filled buffer is zero.</param>
		private void FillBuffer(bool throwIfEndOfStream)
		{
			// With no read pending the current buffer is filled synchronously and the background
			// read is started afterwards.
			if (!_loadIOOnDifferentThread || _fillNextBufferTask == null)
			{
				FillCurrentBuffer();
				_currentPosition = 0;
				if (_currentSize == 0)
				{
					// end of stream
					if (throwIfEndOfStream)
						throw new EndOfStreamException();
				}
				else
				{
					// initiate filling the other buffer
					if (_loadIOOnDifferentThread)
						FillNextBuffer();
				}
			}
			else
			{
				// switch the buffers
				SwitchBuffers(throwIfEndOfStream);
			}
		}

		/// <summary>
		/// If next buffer is the last one - i.e. end of stream - throws EndOfStreamException
		/// If IO operations are on the different thread - copies next buffer to current one and initiates fetching the next buffer
		/// </summary>
		private void SwitchBuffers(bool throwIfEndOfStream)
		{
			// No pending read and an empty next buffer means the previous read already hit the
			// end.
			if (_nextSize == 0 && _fillNextBufferTask == null)
			{
				throw new EndOfStreamException();
			}

			// wait till the pending request has completed
			if (_fillNextBufferTask != null)
			{
				_nextSize = _fillNextBufferTask.Result;
				// Non-short-circuit & but both operands are plain booleans, so the result matches
				// &&.
				if (_nextSize == 0 & throwIfEndOfStream)
					throw new EndOfStreamException();
				// Cleared only after the end check, so an exception leaves the finished task in
				// place.
				_fillNextBufferTask = null;
			}
			_currentSize = _nextSize;
			// swap buffers
			var tmp = _buffer; _buffer = _nextBuffer; _nextBuffer = tmp;
			_currentPosition = 0;
			// An empty buffer means end of stream, so no further read is started.
			if (_currentSize > 0)
				FillNextBuffer();
		}

		/// <summary>
		/// Synchronous version of buffer fetcher.
		/// </summary>
		private void FillCurrentBuffer()
		{
			if (_stopWatch == null)
				_stopWatch = new StopWatch();

			_stopWatch.Start();
			_currentSize = _stream.ReadCompat(_buffer, 0, _buffer.Length);
			// IO time accumulates only for synchronous reads; background reads are not timed.
			_totalTimeIO = _totalTimeIO + _stopWatch.Stop(false);
			// Bytes from background reads are not added to this total.
			_totalBytesRead += _currentSize;
		}

		/// <summary>
		/// Asynchronous version of buffer fetcher.
		/// </summary>
		private void FillNextBuffer()
		{
			try
			{
				_fillNextBufferTask = _stream.ReadAsync(_nextBuffer, 0, _nextBuffer.Length, _cancelSource.Token);
			}
			catch (ObjectDisposedException)
			{
				// A disposed stream is treated as end of data instead of failing the switch.
				_fillNextBufferTask = null;
				_nextSize = 0;
			}
		}
	}
}
