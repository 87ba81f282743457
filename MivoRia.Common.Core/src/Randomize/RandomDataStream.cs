/*
 * A read-only, non-seekable stream of a set length whose Read fills the caller's buffer with
 * random bytes and adds up the time spent doing so. Randomize stores the parameters dictionary
 * used for every byte. One lock guards the length, the position and the time total, so Length,
 * Position and WriteTimeSec can be read while another thread reads the stream.
 */
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Common.Core.Randomize
{
    public class RandomDataStream : Stream, IRandomize
    {
        #region Public methods

        public RandomDataStream(int length)
        {
            _length = length;
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Returns up to count bytes and fewer near the end. With Length 10, position 8 and count
        /// 5, it gives 2 bytes; at the end it gives 0.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int result = 0;

            _sw.Start();

            lock (_lockObj)
            {
                long bytesLeft = Length - _position;

                long bytesToBeRead = Math.Min(bytesLeft, (long)count);

                // The increment sits last in the condition, so it runs only after both earlier
                // checks pass, and the position advances once per byte written.
                while (result < bytesToBeRead && result < count && _position++ < Length)
                {
                    buffer[offset++] = RandomizeUtility.RandomByte(_parameters, RandomizeByteStreamValues);

                    ++result;
                }

                // Adds what Stop(false) returns to the running total that WriteTimeSec reports.
                _timeSpentWriting += _sw.Stop(false);
            }

            return result;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new InvalidOperationException("Seeking not permitted.");
        }

        /// <summary>
        /// This does not touch the position. Shrinking the length below the position makes the
        /// bytes left negative, so Read then returns 0.
        /// </summary>
        public override void SetLength(long value)
        {
            lock (_lockObj)
            {
                _length = value;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new InvalidOperationException("Writing not permitted.");
        }

        /// <summary>
        /// Only stores the dictionary, which stays null until this method is called.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _parameters = parameters;
        }

        // Fields

        public static readonly string RandomizeByteStreamValuesKey = $"{nameof(RandomDataStream)}.{nameof(RandomizeByteStreamValues)}Key";

        /// <summary>
        /// The default range covers every byte value from 0 to 255.
        /// </summary>
        public static readonly RandomizeParameter RandomizeByteStreamValues = new RandomizeParameter(RandomizeByteStreamValuesKey, byte.MinValue, byte.MaxValue);

        #endregion Public methods

        #region Public properties

        public double WriteTimeSec
        {
            get
            {
                lock (_lockObj)
                {
                    return _timeSpentWriting;
                }
            }
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override long Length
        {
            get
            {
                lock (_lockObj)
                {
                    return _length;
                }
            }
        }

        public override long Position
        {
            get
            {
                lock (_lockObj)
                {
                    return _position;
                }
            }
            set
            {
                throw new InvalidOperationException("Seeking not permitted.");
            }
        }

        #endregion Public properties

        #region Private fields

        private long _length;

        private long _position;

        private double _timeSpentWriting;

        private StopWatch _sw = new StopWatch();

        private object _lockObj = new object();

        private IDictionary<string, RandomizeParameter> _parameters;

        #endregion Private fields
    }
}
