/*
 * Subclasses BinaryReader and reads the stream in large chunks into its own byte buffer, then
 * decodes little-endian primitives straight from that buffer. In prefetch mode, a second buffer is
 * filled by ReadAsync while the first is consumed, and the two arrays are swapped when the first
 * runs out. FillSmallBuffer is the core of every primitive read. It either points into the current
 * buffer or, when a value crosses a chunk boundary, copies the bytes through Read into a scratch
 * array. Position and the seek methods work out the logical offset from the stream position minus
 * the bytes still buffered. ClearBuffers must follow any direct stream seek so that stale chunks
 * are dropped.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO {
    public class FastBinaryReader : BinaryReader {
        public const int DefaultBufferSize = 65536;
        private const int SmallBufferSize = 1024;
        /// <summary>
        /// Scratch target for values up to 1024 bytes that cross a chunk boundary. It is
        /// overwritten by the next such read, so the bytes it returns are valid only until the
        /// caller's next read.
        /// </summary>
        private byte[] _smallBuffer = new byte[SmallBufferSize];
        private bool _loadIOOnDifferentThread;
        private byte[] _buffer;
        private byte[] _nextBuffer;
        private CancellationTokenSource _cancelSource;
        private double _totalTimeIO;
        private Encoding _encoding;

        public double TotalTimeSecsIO => _totalTimeIO;

        /// <summary>
        /// Number of valid bytes in _buffer; 0 means nothing is loaded yet or the stream has ended.
        /// </summary>
        private int _currentSize;

        private int _nextSize;
        /// <summary>
        /// Read cursor inside _buffer, from 0 to _currentSize.
        /// </summary>
        private int _currentPosition;

        public long Position {
            get {
                // Position in the stream we are 50% done processing and the 1 thread is 50% done loading the next buffer.
                // Make sure we only count what we are actively using.
                int nextActualSize = 0;
                // Result blocks until the pending prefetch finishes, so that its byte count is
                // known and can be subtracted.
                if (_fillNextBufferTask != null)
                    nextActualSize = _fillNextBufferTask.Result;
                // Example: with the stream at 200000, 65536 bytes current, 65536 prefetched and
                // the cursor at 100, the result is 200000 - 65536 - 65536 + 100 = 69028.
                return (_stream.Position - _currentSize - nextActualSize + _currentPosition);
            }
        }

        private long _totalBytesRead;

        public long TotalBytesRead => _totalBytesRead;

        private StopWatch _stopWatch;
        private Stream _stream;
        private Task<int> _fillNextBufferTask;

        /// <summary>
        /// The second buffer and the cancellation source exist only in prefetch mode. The encoding
        /// falls back to UTF-8 for both the base reader and ReadString.
        /// </summary>
        public FastBinaryReader(Stream stream, bool loadIOOnDifferentThread, int bufferSize = 65536, Encoding encoding = null)
            : base(stream, encoding ?? Encoding.UTF8) {
            _buffer = new byte[bufferSize];
            _stream = stream;
            _loadIOOnDifferentThread = loadIOOnDifferentThread;
            if (_loadIOOnDifferentThread) {
                _nextBuffer = new byte[bufferSize];
                _cancelSource = new CancellationTokenSource();
            }
            _encoding = encoding ?? Encoding.UTF8;
        }

        public override bool ReadBoolean() {
            // Only a byte of exactly 1 reads as true; 0, 2 or any other value gives false.
            return (ReadByte() == 1);
        }

        public override byte ReadByte() {
            var (position, buf) = FillSmallBuffer(1);
            return buf[position];
        }

        public override sbyte ReadSByte() {
            var (position, buf) = FillSmallBuffer(1);
            return (sbyte)buf[position];
        }

        public override short ReadInt16() {
            var (position, buf) = FillSmallBuffer(2);
            // Little-endian: bytes 0x34, 0x12 give 0x1234.
            return (short)(buf[position] | (buf[position + 1] << 8));
        }

        public override ushort ReadUInt16() {
            var (position, buf) = FillSmallBuffer(2);
            return (ushort)(buf[position] | (buf[position + 1] << 8));
        }

        public override int ReadInt32() {
            var (position, buf) = FillSmallBuffer(4);
            return (int)(buf[position] | (buf[position + 1] << 8) | (buf[position + 2] << 16) | (buf[position + 3] << 24));
        }

        public override uint ReadUInt32() {
            var (position, buf) = FillSmallBuffer(4);
            return (uint)(buf[position] | (buf[position + 1] << 8) | (buf[position + 2] << 16) | (buf[position + 3] << 24));
        }

        public override long ReadInt64() {
            var (position, buf) = FillSmallBuffer(8);

            var lowBits = (uint)(buf[position] | (buf[position + 1] << 8) | (buf[position + 2] << 16) | (buf[position + 3] << 24));
            var highBits = (uint)(buf[position + 4] | (buf[position + 5] << 8) | (buf[position + 6] << 16) | (buf[position + 7] << 24));
            // Both halves are uint, so the low half is zero-extended rather than sign-extended
            // when it is OR-ed into the long. For example, the bytes FF FF FF FF 00 00 00 00 give
            // 4294967295.
            return (long)highBits << 32 | lowBits;
        }

        public override ulong ReadUInt64() {
            var (position, buf) = FillSmallBuffer(8);

            var lowBits = (uint)(buf[position] | (buf[position + 1] << 8) | (buf[position + 2] << 16) | (buf[position + 3] << 24));
            var highBits = (uint)(buf[position + 4] | (buf[position + 5] << 8) | (buf[position + 6] << 16) | (buf[position + 7] << 24));
            return (ulong)highBits << 32 | lowBits;
        }

        public override unsafe float ReadSingle() {
            var (position, buf) = FillSmallBuffer(4);
            var unchecked_value = (uint)(buf[position] | (buf[position + 1] << 8) | (buf[position + 2] << 16) | (buf[position + 3] << 24));
            // Reinterprets the 32 bits as an IEEE float; no numeric conversion takes place.
            return *(float*)&unchecked_value;
        }

        public override unsafe double ReadDouble() {
            var (position, buf) = FillSmallBuffer(8);
            var lowBits = (uint)(buf[position] | (buf[position + 1] << 8) | (buf[position + 2] << 16) | (buf[position + 3] << 24));
            var highBits = (uint)(buf[position + 4] | (buf[position + 5] << 8) | (buf[position + 6] << 16) | (buf[position + 7] << 24));

            var unchecked_value = (ulong)highBits << 32 | lowBits;
            return *(double*)&unchecked_value;
        }

        /// <summary>
        /// For UTF-16 the chars are copied straight from the buffer at the byte position, so
        /// countBytes is halved into char units; an odd count drops its final byte.
        /// </summary>
        public unsafe string ReadString(int countBytes) {
            // Counts above 1024 that cross a chunk boundary get a freshly allocated array instead
            // of the scratch buffer.
            var (position, buf) = FillSmallBuffer(countBytes);
            if (Encoding.Unicode != _encoding) {
                return _encoding.GetString(buf, position, countBytes);
            }
            fixed (byte* pbuf = buf) {
                return new string((char*)(pbuf + position), 0, countBytes >> 1);
            }
        }

        /// <summary>
        /// Returns how many bytes were copied, which is fewer than count only when the stream ends.
        /// Trace: with size 10, cursor 8 and count 5, it copies 2 bytes, refills, sets lastOffset
        /// to min(5, 2 + newSize) = 5, copies 3 more, leaves the cursor at 3 and returns 5.
        /// </summary>
        public override int Read(byte[] buffer, int index, int count) {
            if (_currentSize == 0) {
                FillBuffer(false);
                if (_currentSize == 0)
                    return 0;
            }
            int rc = count;
            int offset = count + _currentPosition;
            if (offset <= _currentSize) {
                Array.Copy(_buffer, _currentPosition, buffer, index, count);
                _currentPosition += count;
            } else {
                int remainder = _currentSize - _currentPosition;
                if (remainder > 0)
                    Array.Copy(_buffer, _currentPosition, buffer, index, remainder);
                int readCountRemaining = count - remainder;
                while (readCountRemaining > 0) {
                    FillBuffer(false);
                    if (_currentSize == 0) {
                        // End of stream.
                        break;
                    } else {
                        // lastOffset is the total copied so far, capped at count, so the last
                        // chunk supplies only what is still needed.
                        int lastOffset = Math.Min(count, remainder + _currentSize);
                        _currentPosition = lastOffset - remainder;
                        Array.Copy(_buffer, 0, buffer, index + remainder, _currentPosition);
                        remainder = lastOffset;
                        readCountRemaining = count - remainder;
                    }
                }
                rc = remainder;
            }
            return rc;
        }

        /// <summary>
        /// The array always has count elements; bytes past the end of the stream stay zero.
        /// </summary>
        public override byte[] ReadBytes(int count) {
            var b = new byte[count];
            Read(b, 0, count);
            return b;
        }

        /// <summary>
        /// Current and Begin both become a relative move through SeekCurrent. End first waits for
        /// any prefetch, then seeks the stream itself and drops the buffered data.
        /// </summary>
        public long Seek(long position, SeekOrigin seekOrigin) {
            if (seekOrigin == SeekOrigin.Current) {
                return SeekCurrent(position);
            } else if (seekOrigin == SeekOrigin.Begin) {
                var currentPosition = this.Position;
                return SeekCurrent(position - currentPosition);
            } else {
                Finish();
                _stream.Seek(position, SeekOrigin.End);
                ClearBuffers();
                return Position;
            }
        }

        /// <summary>
        /// A move that stays within the loaded chunk, including landing exactly on its end, only
        /// shifts the cursor. For example, a cursor at 100 moved by +500 lands at 600 with no I/O.
        /// Any other move seeks the stream and clears the buffers.
        /// </summary>
        public long SeekCurrent(long position) {
            if (position == 0) {
                return Position;
            }
            var newRelativePosition = position + _currentPosition;
            if (newRelativePosition <= _currentSize && newRelativePosition >= 0) {
                _currentPosition = (int)newRelativePosition;
                return Position;
            }
            // The logical position must be taken before the stream seek, because Position is
            // derived from the stream's position.
            var fileReadPosition = Position;
            _stream.Seek(fileReadPosition + position, SeekOrigin.Begin);
            ClearBuffers();
            return Position;
        }

        /// <summary>
        /// Resetting the sizes makes the next read refill synchronously. A pending prefetch is
        /// cancelled, and the source is replaced because a cancelled token source cannot be reused.
        /// </summary>
        public void ClearBuffers() {
            _currentSize = 0;
            _nextSize = 0;
            _currentPosition = 0;
            if (_fillNextBufferTask != null) {
                _fillNextBufferTask = null;
                _cancelSource.Cancel();
                _cancelSource = new CancellationTokenSource();
            }
        }

        public void Finish() {
            // Waits for an unfinished prefetch; ObjectDisposedException is allowed because the
            // stream may already be closed.
            if (!(_fillNextBufferTask?.IsCompleted ?? true)) {
                try {
                    _fillNextBufferTask.Wait();
                } catch (AggregateException ae) {
                    if (!(ae.GetBaseException() is ObjectDisposedException))
                        throw;
                }
            }
        }

        /// <summary>
        /// Returns the array and offset holding exactly size bytes. The fast path hands back the
        /// main buffer with no copy. Trace: with a 65536-byte chunk and the cursor at 65534,
        /// reading 4 bytes copies 2 from this chunk and 2 from the next into _smallBuffer, then
        /// returns (0, _smallBuffer).
        /// </summary>
        public (int, byte[]) FillSmallBuffer(int size) {
            if (_currentSize == 0)
                FillBuffer(true);
            int newPosition = _currentPosition + size;
            if (newPosition <= _currentSize) {
                var result = (_currentPosition, _buffer);
                _currentPosition = newPosition;
                return result;
            } else {
                var buf = size > SmallBufferSize ? new byte[size] : _smallBuffer;
                var readSize = Read(buf, 0, size);
                if (readSize < size)
                    throw new EndOfStreamException();
                return (0, buf);
            }
        }

        /// <summary>
        /// The synchronous path runs when prefetch is off or nothing is pending, such as the first
        /// read or a read after ClearBuffers. A successful synchronous fill then starts the first
        /// prefetch.
        /// </summary>
        private void FillBuffer(bool throwIfEndOfStream) {
            if (_loadIOOnDifferentThread == false || _fillNextBufferTask == null) {
                FillCurrentBuffer();
                _currentPosition = 0;
                if (_currentSize == 0) {
                    if (throwIfEndOfStream)
                        throw new EndOfStreamException();
                    return;
                }
                if (_loadIOOnDifferentThread)
                    FillNextBuffer();
            } else {
                SwitchBuffers(throwIfEndOfStream);
            }
        }

        /// <summary>
        /// Waits for the prefetch, then swaps the arrays so that the prefetched data becomes
        /// current and the old array becomes the next prefetch target. When no bytes came back and
        /// throwing is off, _currentSize becomes 0, which Read treats as end of stream.
        /// </summary>
        private void SwitchBuffers(bool throwIfEndOfStream) {
            // With no prefetch pending and nothing left over, this throws whatever
            // throwIfEndOfStream says.
            if (_nextSize == 0 && _fillNextBufferTask == null)
                throw new EndOfStreamException();
            if (_fillNextBufferTask != null) {
                _nextSize = _fillNextBufferTask.Result;
                if (_nextSize == 0 && throwIfEndOfStream)
                    throw new EndOfStreamException();
                _fillNextBufferTask = null;
            }

            _currentSize = _nextSize;
            var tempBuffer = _buffer;
            _buffer = _nextBuffer;
            _nextBuffer = tempBuffer;
            _currentPosition = 0;

            if (_currentSize > 0)
                FillNextBuffer();
        }

        /// <summary>
        /// Only these synchronous reads are timed and added to TotalBytesRead and TotalTimeSecsIO;
        /// bytes arriving by prefetch are not counted.
        /// </summary>
        private void FillCurrentBuffer() {
            if (_stopWatch == null)
                _stopWatch = new StopWatch();
            _stopWatch.Start();
            _currentSize = _stream.ReadCompat(_buffer, 0, _buffer.Length);
            _totalTimeIO += _stopWatch.Stop(false);
            _totalBytesRead += _currentSize;
        }

        /// <summary>
        /// A disposed stream is treated as having no more data, leaving no task and a next size of
        /// 0.
        /// </summary>
        private void FillNextBuffer() {
            try {
                _fillNextBufferTask = _stream.ReadAsync(_nextBuffer, 0, _nextBuffer.Length, _cancelSource.Token);
            } catch (ObjectDisposedException) {
                // File was aborted, just return.
                _fillNextBufferTask = null;
                _nextSize = 0;
            }
        }
    }
}
