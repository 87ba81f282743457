using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Utility
{
	/// <summary>
	/// Wraps a MemoryStreamPool and makes its methods static.
	/// </summary>
	public static class MemoryStreamPoolSingleton
	{
		/// <summary>
		/// Limits for the number of MemoryStreams to cache in the pool
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterPoolMaxSizeLimits = new ConfigParameterIntegerLimits(
			500, 1, 10000);

		/// <summary>
		/// The name of the parameter used to specify the maximum number of MemoryStreams in the singleton pool.
		/// </summary>
		private const string ParameterPoolMaxSize = "MemoryStreamPoolSingletonMaxSize";

		/// <summary>
		/// Description of the parameter used to specify the maximum number of MemoryStreams in the singleton pool.
		/// </summary>
		private const string ParameterPoolMaxSizeDescription = "Specifies the maximum number of MemoryStreams contained in the MemoryStreamPoolSingleton.";

		/// <summary>
		/// Limits for MemoryStream initial size for MemoryStreams added to the pool.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMemoryStreamInitialSizeLimits = new ConfigParameterIntegerLimits(
			64 * 1024, 1024, 128 * 1024);

		/// <summary>
		/// The name of the parameter used to specify the initial size of MemoryStreams added to the singleton pool.
		/// </summary>
		private const string ParameterMemoryStreamInitialSize = "MemoryStreamPoolSingletonInitialMemoryStreamSize";

		/// <summary>
		/// Description of the parameter used to specify the initial size of MemoryStreams added to the singleton pool.
		/// </summary>
		private const string ParameterMemoryStreamInitialSizeDescription = "Specifies the initial size of the captures-server's pooled MemoryStreams";

		/// <summary>
		/// Pool of MemoryStreams
		/// </summary>
		private static readonly MemoryStreamPool _pool = new MemoryStreamPool(ParameterPoolMaxSizeLimits.DefaultInt, ParameterMemoryStreamInitialSizeLimits.DefaultInt);

		/// <summary>
		/// The maximum number of MemoryStreams in the singleton pool.
		/// </summary>
		public static int MaxSize
		{
			get => _pool.MaxItems;
			// This changes the shared pool for every caller in the process.
			set => _pool.MaxItems = value;
		}

		/// <summary>
		/// Gets the current number of MemoryStreams in the pool.
		/// </summary>
		public static int Count => _pool.Count;

		/// <summary>
		/// Initial Capacity for MemoryStreams in the singleton pool
		/// </summary>
		public static int MemoryStreamInitialSize
		{
			get => _pool.MemoryStreamInitialSize;
			// This changes the shared pool for every caller, and it applies to streams created
			// after the change.
			set => _pool.MemoryStreamInitialSize = value;
		}

		/// <summary>
		/// Gets the percent of pool capacity utilized
		/// </summary>
		public static double PercentUtilized => _pool.PercentUtilized;

		/// <summary>
		/// Gets the percentage of reuses
		/// </summary>
		public static double PercentReuse => _pool.PercentReuse;

		/// <summary>
		/// Number of times a new MemoryStream has been created.
		/// </summary>
		public static int TotalCreates => _pool.TotalCreates;

		/// <summary>
		/// Number of times an existing MemoryStream has been reused.
		/// </summary>
		public static int TotalReuses => _pool.TotalReuses;

		/// <summary>
		/// Lock used to ensure thread-safe operations on the <see cref="MemoryStreamPoolSingletonMonitor"/>.
		/// </summary>
		private static readonly object _lockMonitor = new object();

		/// <summary>
		/// Monitor registered for the singleton pool.
		/// </summary>
		private static MemoryStreamPoolSingletonMonitor _monitor = null;

		/// <summary>
		/// Buffer pool for use when reading and writing
		/// </summary>
		private static readonly ConcurrentStackObjectPool<byte[]> BufferPool = new ConcurrentStackObjectPool<byte[]>(500, () => new byte[BufferSize]);

		/// <summary>
		/// Initializes the pool and assigns the monitor.
		/// </summary>
		public static void Init()
		{
			// The lock and the null check make sure repeated or concurrent Init calls create and
			// register only one monitor.
			lock (_lockMonitor)
			{
				if (_monitor == null)
				{
					_monitor = new MemoryStreamPoolSingletonMonitor();
					MonitorQuerySingleton.Instance?.Add(_monitor);
				}
			}
		}

		/// <summary>
		/// Unregisters the monitor.
		/// </summary>
		public static void Cleanup()
		{
			// _monitor is not set back to null here, so a later Init will not create a new
			// monitor. Calling Cleanup again is harmless, because Dispose does nothing after the
			// first call.
			lock (_lockMonitor)
				_monitor?.Dispose();
		}

		/// <summary>
		/// Adds parameters to the <see cref="ConfigParameterContainer"/>.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// The setter callback lets a configured value replace the pool size, which starts at
			// the limits' default of 500. The allowed range is 1 to 10000.
			parameters.Add(new IntConfigParameter(
				ParameterPoolMaxSize,
				ParameterPoolMaxSizeDescription,
				ParameterPoolMaxSizeLimits,
				val => MaxSize = val)
			);
			// The allowed range is 1024 to 128 * 1024 bytes, and the default is 64 * 1024.
			parameters.Add(new IntConfigParameter(
				ParameterMemoryStreamInitialSize,
				ParameterMemoryStreamInitialSizeDescription,
				ParameterMemoryStreamInitialSizeLimits,
				val => MemoryStreamInitialSize = val)
			);
		}

		/// <summary>
		/// Borrows a MemoryStream from the pool.
		/// </summary>
		public static MemoryStreamPool.BorrowedMemoryStream Borrow()
		{
			return _pool.Borrow();
		}

		/// <summary>
		/// Monitor used to monitor the <see cref="MemoryStreamPoolSingleton"/> thread-safe pool.
		/// </summary>
		private class MemoryStreamPoolSingletonMonitor : IDisposable, IMonitorQuery
		{
			/// <summary>
			/// Name of the monitor.
			/// </summary>
			public string MonitorName => "memory-stream-pool-singleton";

			/// <summary>
			/// Description of the monitor.
			/// </summary>
			public string MonitorDescription => "Pools MemoryStreams for use by a given application in a singleton class.";

			/// <summary>
			/// Indicates whether the object is disposed.
			/// </summary>
			private bool _isDisposed = false;

			/// <summary>
			/// CancellationTokenSource used to cancel the collection task.
			/// </summary>
			private readonly System.Threading.CancellationTokenSource _cts = new System.Threading.CancellationTokenSource();

			/// <summary>
			/// Collection task that runs in the background to collect metrics.
			/// </summary>
			private readonly Task _collectionTask;

			/// <summary>
			/// Constructor
			/// </summary>
			public MemoryStreamPoolSingletonMonitor()
			{
				_collectionTask = Task.Run(async () =>
				{
					var token = _cts.Token;

					while (!token.IsCancellationRequested)
					{
						try
						{
							// The wait comes before collecting, so the first metrics appear one
							// minute after the monitor is created, not at once.
							await Task.Delay(TimeSpan.FromSeconds(60), token);
						}
						catch (TaskCanceledException)
						{
							break; // Exit the loop if the task is canceled
						}

						// One timestamp is shared by all three metrics so that they line up as a
						// single sample.
						var now = DateTime.UtcNow;

						TimeIntervalMetricJob.Instance?.AddMetric(
							causeName: MonitorName + "-count",
							collectedDateTime: now,
							intervalSeconds: 0 /* cumulative sum */,
							averageOverInterval: true,
							value: MemoryStreamPoolSingleton.Count,
							false,
							path: null,
							pathType: null,
							description: "The number of MemoryStreams in the " + MonitorName + ". Collected once a minute."
						);

						TimeIntervalMetricJob.Instance?.AddMetric(
							causeName: MonitorName + "-percent-reuse",
							collectedDateTime: now,
							intervalSeconds: 0 /* cumulative sum */,
							averageOverInterval: true,
							value: MemoryStreamPoolSingleton.PercentReuse,
							false,
							path: null,
							pathType: null,
							description: "The percentage of MemoryStreams reused in the " + MonitorName + ". Collected once a minute."
						);

						TimeIntervalMetricJob.Instance?.AddMetric(
							causeName: MonitorName + "-percent-utilized",
							collectedDateTime: now,
							intervalSeconds: 0 /* cumulative sum */,
							averageOverInterval: true,
							value: MemoryStreamPoolSingleton.PercentUtilized,
							false,
							path: null,
							pathType: null,
							description: "The capacity of the " + MonitorName + " being utilized. Collected once a minute."
						);
					}
				});
			}

			/// <summary>
			/// Gets the monitor results in the specified format.
			/// </summary>
			/// <param name="parameters">Query parameters.</param>
			/// <param name="responseContext">Monitor response context.</param>
			/// <returns>Monitor results.</returns>
			public string GetMonitorResults(System.Collections.Generic.IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
			{
				// The output is always HTML, whatever the query parameters contain.
				var sb = new HtmlWriter();

				// Add title
				sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.Html, MonitorName));

				// Append KeyValue pairs as table rows
				sb.Table().TableKeyValueHeader()
					.TableKeyValueRecord("Count", MemoryStreamPoolSingleton.Count)
					.TableKeyValueRecord("Percent-Reuse", MemoryStreamPoolSingleton.PercentReuse)
					.TableKeyValueRecord("Percent-Utilized", MemoryStreamPoolSingleton.PercentUtilized)
					.TableKeyValueRecord("Total-Creates", MemoryStreamPoolSingleton.TotalCreates)
					.TableKeyValueRecord("Total-Reuses", MemoryStreamPoolSingleton.TotalReuses)
					.TableEnd()
					.BodyEndHtmlEnd();
				return sb.ToString();
			}


			/// <summary>
			/// Stops the collection task and waits for it to finish.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (!_isDisposed)
				{
					if (disposing)
					{
						// Cancelling wakes the delay at once, and the loop then exits through the
						// TaskCanceledException catch. Blocking on the task means the monitor is
						// not torn down while a metric write is still running.
						_cts.Cancel();
						// Wait for the collection task to ensure it has completed
						_collectionTask.ConfigureAwait(false).GetAwaiter().GetResult();
					}

					_isDisposed = true;
				}
			}

			/// <summary>
			/// Disposes the monitor.
			/// </summary>
			public void Dispose() => Dispose(true);
		}

		/// <summary>
		/// Read stream into a borrowed memory stream
		/// </summary>
		/// <param name="inputStream">Stream with which to read</param>
		/// <param name="maxSize">Max size of the memory stream to read to</param>
		/// <param name="errorOnMessageOnTooLarge">Error message if reading encounters a stream larger than the specified maxSize</param>
		/// <param name="throwOnMessageOnTooLarge">Indicates whether to throw an exception if the stream encounters a stream larger than the specified maxSize</param>
		/// <returns>Utf8 string read from the stream</returns>
		public static async Task<string> ReadStreamAsUtf8StringAsync(Stream inputStream, int? maxSize = null, string errorOnMessageOnTooLarge = "Max size exceeded while reading stream.", bool throwOnMessageOnTooLarge = true)
		{
			// Disposing the borrowed stream is expected to return it to the pool. The string is
			// fully built before that happens, because the await finishes inside the using block.
			using (var memoryStream = Borrow())
			{
				return await ReadStreamAsUtf8StringAsync(inputStream, memoryStream, maxSize, errorOnMessageOnTooLarge, throwOnMessageOnTooLarge);
			}
		}

		/// <summary>
		/// Read stream to fill the given memory stream
		/// </summary>
		/// <param name="inputStream">Stream with which to read</param>
		/// <param name="memoryStream">Memory stream to read to</param>
		/// <param name="maxSize">Max size of the memory stream to read to</param>
		/// <param name="errorOnMessageOnTooLarge">Error message if reading encounters a stream larger than the specified maxSize</param>
		/// <param name="throwOnMessageOnTooLarge">Indicates whether to throw an exception if the stream encounters a stream larger than the specified maxSize</param>
		/// <returns>Utf8 string read from the stream</returns>
		public static async Task<string> ReadStreamAsUtf8StringAsync(Stream inputStream, MemoryStreamPool.BorrowedMemoryStream memoryStream, int? maxSize = null, string errorOnMessageOnTooLarge = "Max size exceeded while reading stream.", bool throwOnMessageOnTooLarge = true)
		{
			// A null input gives a null result, not an empty string, and no pool buffer is
			// borrowed.
			if (inputStream == null)
				return null;
			var bufferStream = BufferPool.Borrow();
			var buffer = bufferStream;
			// A null maxSize means there is no size limit.
			var enforceSize = !(maxSize is null);

			try
			{
				do
				{
					// Reads always ask for BufferSize bytes, so every buffer in BufferPool must be
					// at least BufferSize long.
					var countBytesRead = await inputStream.ReadAsync(buffer, 0, BufferSize);
					if (countBytesRead > 0)
					{
						// The check runs before writing, so a read that would push the total past
						// maxSize is never written. When throwing is off, the loop stops with only
						// the earlier whole reads kept, so the returned text can be shorter than
						// maxSize. For example, with maxSize 10000 and reads of 8192 bytes, the
						// second read is dropped and 8192 bytes are kept.
						if (enforceSize && memoryStream.Position + countBytesRead > maxSize)
						{
							if (!throwOnMessageOnTooLarge)
								break;
							throw new ArgumentException(errorOnMessageOnTooLarge);
						}
						await memoryStream.WriteAsync(buffer, 0, countBytesRead);
					}
					else
						break;
				} while (true);

				// GetBuffer returns the whole backing array, which can be longer than the data
				// written, so only the first Position bytes are decoded. This assumes the borrowed
				// stream starts at position zero with nothing earlier in it.
				var ret = Encoding.UTF8.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Position);
				// Only text whose first character is '%' is URL-decoded. Encoded text that starts
				// with any other character comes back unchanged.
				return HandleUrlEncodedEscaping(ret);
			}
			finally
			{
				// The buffer goes back to the pool even when the read throws. It must not be used
				// after this point, because another caller may already have borrowed it.
				BufferPool.Return(ref bufferStream);
			}
		}

		/// <summary>
		/// Copy the source stream to the destination
		/// </summary>
		/// <param name="src">Stream to copy</param>
		/// <param name="dst">Destination stream</param>
		/// <param name="maxSize">Max number of bytes to copy</param>
		public static async Task CopyStreamAsync(Stream src, Stream dst, int maxSize)
		{
			const int bufferSize = BufferSize;
			var bytesWriteRemaining = maxSize;
			var bufferStream = BufferPool.Borrow();
			var buffer = bufferStream;

			try
			{
				// A maxSize of zero or less writes nothing, and the source is never read.
				while (bytesWriteRemaining > 0)
				{
					var bytesRead = await src.ReadAsync(buffer, 0, bufferSize);
					if (bytesRead > 0)
					{
						// The last write is cut down to the bytes still allowed, so exactly
						// maxSize bytes are written when the source holds more. The rest of that
						// read is dropped and is not pushed back to the source. For example, with
						// maxSize 10000, the first read writes 8192 bytes and the second writes
						// only 1808.
						var bytesToWrite = bytesRead <= bytesWriteRemaining ? bytesRead : bytesWriteRemaining;
						await dst.WriteAsync(buffer, 0, bytesToWrite);
						bytesWriteRemaining -= bytesToWrite;
					}
					else
						break;
				}
			}
			finally
			{
				BufferPool.Return(ref bufferStream);
			}
		}

		private static string HandleUrlEncodedEscaping(string data)
		{
			var ret = data;
			if (!string.IsNullOrEmpty(ret))
				if (ret[0] == UrlEncodedEscapeCharacter)
					ret = System.Web.HttpUtility.UrlDecode(ret);
			return ret;
		}

		private const char UrlEncodedEscapeCharacter = '%';
		private const int BufferSize = 8192;
	}
}
