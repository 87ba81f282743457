/*
 * Pairs a timestamp with a counter; IncrementCounter changes both in place, so an instance already
 * stored elsewhere updates without being stored again.
 */
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	/// <summary>
	/// Helper class works as dictionary item
	/// </summary>
	public class ApiTimestampCounter
	{
		private DateTime _timestamp;
		private int _counter;

		public int Counter
		{
			get { return _counter; }
		}

		public DateTime Timestamp
		{
			get { return _timestamp; }
		}

		public ApiTimestampCounter()
		{ }
		
		public ApiTimestampCounter(DateTime timestamp, int counter)
		{
			_timestamp = timestamp;
			_counter = counter;
		}


		/// <summary>
		/// Replaces the timestamp rather than keeping the first one: (t0, 1) becomes (t1, 2).
		/// </summary>
		public void IncrementCounter(DateTime timestamp)
		{
			_timestamp = timestamp;
			_counter += 1;
		}
	}
}
