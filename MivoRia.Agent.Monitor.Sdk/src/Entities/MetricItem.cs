using System;
using System.Collections.Generic;
using System.Net;

using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
	/// <summary>
	/// The object representing a single metric item result. 
	/// </summary>
	/// <seealso cref="MivoRia.Agent.Monitor.Domain.Entities.IMetricItem" />
	/// <idtype />
	public class MetricItem: IMetricItem
	{
		/// <summary>
		/// The metric data store.
		/// </summary>
		protected IDictionary<string, object> MetricsStore { get; private set; }

		/// <summary>
		/// The URL.
		/// </summary>
		public Uri Url { get; set; }

		/// <summary>
		/// The address.
		/// </summary>
		public IPAddress Address { get; set; }
		
		/// <summary>
		/// Timings for the connection
		/// </summary>
		public TimeFrame ConnectTiming { get; set; }
		
		/// <summary>
		/// Timings for DNS lookup
		/// </summary>
		public TimeFrame DnsTiming { get; set; }
		
		/// <summary>
		/// The hostname
		/// </summary>
		public string HostName { get; set; }
		
		/// <summary>
		/// Port assigned to access the resource
		/// </summary>
		public InternetPort Port { get; set; }
	
		/// <summary>
		/// Time taken to receive all the data from the server
		/// </summary>
		public TimeFrame ReceiveTiming { get; set; }
		
		/// <summary>
		/// Time to send all the data to the server
		/// </summary>
		public TimeFrame SendTiming { get; set; }
		
		/// <summary>
		/// Timings for the SSL handshake
		/// </summary>
		public TimeFrame SslTiming { get; set; }
		
		/// <summary>
		/// Timestamp for when the trace_job was initiated 
		/// </summary>
		public Timestamp StartTimestamp { get; set; }
		
		/// <summary>
		/// When an error happens, this contains the error code.
		///
		/// ErrorCode and ErrorDetails help us to categorize and even display to the user the generic details of an error happened during the execution of a given step.
		/// Some examples of an error.code are:
		/// 600:";DNS Error";
		/// 602:";Failed to Connect";
		/// 603:";Failed to Connect (SwitchboardError)";
		///
		/// Please refer to the above list as examples but there are a lot more.
		/// The list of these errors (and their descriptions) is in constant update.
		/// That would account for the different languages and descriptions for the different error codes.
		/// </summary>
		public string ErrorCode { get; set; }

		/// <summary>
		/// Gets the metric data store (read-only dictionary suitable for serialization).
		/// </summary>
		/// <value>The metric data store.</value>
		public virtual IReadOnlyDictionary<string, object> MetricData
		{
			get
			{
				// The store is built only on the first read, so properties changed after that are
				// not reflected in the returned dictionary.
				if (MetricsStore == null)
				{
					MetricsStore = new Dictionary<string, object>();

					// Each value is added only when set, so an unset field leaves its key out
					// entirely rather than storing a null or invalid entry.
					if (Address != null)
					{
						MetricsStore["common.results.host.address"] = Address;
					}

					// A timing is added only when IsInvalid is false, so an unset TimeFrame never
					// reaches the serialized output.
					if (!ConnectTiming.IsInvalid)
					{
						MetricsStore["common.results.metrics.timeframe.connect"] = ConnectTiming;
					}

					if (!DnsTiming.IsInvalid)
					{
						MetricsStore["common.results.metrics.timeframe.dns"] = DnsTiming;
					}

					if (!string.IsNullOrEmpty(HostName))
					{
						MetricsStore["common.results.host.name"] = HostName;
					}

					// Ports equal to InternetPort.Invalid are treated as unset and left out.
					if (Port != InternetPort.Invalid)
					{
						MetricsStore["common.results.host.address.port"] = Port;
					}

					if (!ReceiveTiming.IsInvalid)
					{
						MetricsStore["common.results.metrics.timeframe.receive"] = ReceiveTiming;
					}

					if (!SendTiming.IsInvalid)
					{
						MetricsStore["common.results.metrics.timeframe.send"] = SendTiming;
					}

					if (StartTimestamp != Timestamp.Invalid)
					{
						MetricsStore["common.results.waterfall.start.timestamp"] = StartTimestamp;
					}

					if (!SslTiming.IsInvalid)
					{
						MetricsStore["common.results.metrics.timeframe.ssl"] = SslTiming;
					}

					if (Url != null)
					{
						MetricsStore["common.results.waterfall.url"] = Url;
					}

					// WaterfallMetricItem writes its own ErrorCode under this same key after this
					// runs, so for that subclass its value replaces this one.
					if (!string.IsNullOrEmpty(ErrorCode))
					{
						MetricsStore["common.results.waterfall.error-code"] = ErrorCode;
					}
				}

				// Dictionary implements IReadOnlyDictionary, so this cast returns the same store
				// instance, and later writes to the store show through it.
				return MetricsStore as IReadOnlyDictionary<string, object>;
			}
		}
	}
}
