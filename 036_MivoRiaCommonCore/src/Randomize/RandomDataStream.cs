/*
 * A read-only, non-seekable stream that produces a set number of random bytes, drawing each one
 * with the 0..255 parameter against whatever dictionary Randomize last stored. Read moves a
 * position forward up to the length given to the constructor or to SetLength. A lock guards the
 * position, the length and the accumulated read time.
 */
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Common.Core.Randomize
{
	public class RandomDataStream : Stream, IRandomize
    {
		public static readonly string RandomizeByteStreamValuesKey = "RandomDataStream.RandomizeByteStreamValuesKey";
        public static readonly RandomizeParameter RandomizeByteStreamValues = new RandomizeParameter(RandomizeByteStreamValuesKey, 0, 255);

		/// <summary>
		/// Adds up the time spent inside Read calls, since Read is the only place that increases
		/// it.
		/// </summary>
		public double WriteTimeSec
		{
			get { lock (_lockObj) return _timeSpentWriting; }
		}

		#region System.IO.Stream

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override long Length
		{
			get { lock (_lockObj) return _length; }
		}

		public override long Position
		{
			get { lock (_lockObj) return _position; }

			set { throw new InvalidOperationException("Seeking not permitted."); }
		}

		public override void Flush()
		{
			// no-op
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			var numCount = 0;

			_sw.Start();

			lock (_lockObj)
			{
				// For example, with length 10, position 7 and count 5, three bytes remain, so Read
				// writes three bytes and returns 3; once the end is reached it returns 0.
				long lengthRemaining = Length - _position;
				long actualCount = Math.Min(lengthRemaining, count);

				while (numCount < actualCount && numCount < count && _position++ < Length)
				{
					buffer[offset++] = RandomizeUtility.RandomByte(_parameters, RandomizeByteStreamValues);
					numCount++;
				}

                _timeSpentWriting += _sw.Stop(false);
			}
			return numCount;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new InvalidOperationException("Seeking not permitted.");
		}

		public override void SetLength(long value)
		{
			lock (_lockObj)
			{
				// This changes only the limit and leaves the position alone, so setting a length
				// below the current position makes Read return 0.
				_length = value;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new InvalidOperationException("Writing not permitted.");
		}

		#endregion System.IO.Stream

        #region IRandomize Members

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
			// This only stores the dictionary, and every later Read uses it.
			_parameters = parameters;
        }

        #endregion IRandomize Members

        private long _length;
        private long _position;
		private StopWatch _sw = new StopWatch();
		private double _timeSpentWriting = 0.0;
		private object _lockObj = new object();
		private IDictionary<string, RandomizeParameter> _parameters;

        public RandomDataStream(int length)
        {
            _length = length;
        }
    }
}
