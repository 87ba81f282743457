using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.Mappers
{
	/// <summary>
	/// Maps one browser waterfall request to a SyntheticNode waterfall metric BEDO.
	/// </summary>
	internal sealed class WaterfallRequestMapper : IMapper<WaterfallRequestResultModel, SyntheticNodeWaterfallMetric>
	{
		/// <summary>
		/// Maps a waterfall request model.
		/// </summary>
		public SyntheticNodeWaterfallMetric Map(WaterfallRequestResultModel source)
		{
			// Checked here as well as in MapInto, so a null source fails before a metric is
			// allocated.
			ArgumentNullException.ThrowIfNull(source);
			var destination = new SyntheticNodeWaterfallMetric();
			MapInto(source, destination);
			return destination;
		}

		/// <summary>
		/// Maps into an existing metric. Absent optional values leave the destination's defaults.
		/// </summary>
		public void MapInto(WaterfallRequestResultModel source, SyntheticNodeWaterfallMetric destination)
		{
			ArgumentNullException.ThrowIfNull(source);
			ArgumentNullException.ThrowIfNull(destination);

			// Name first: the compact URL it fills is what the step mapper groups by.
			destination.Name = source.Name?.ToString();
			destination.WaterfallIndex = source.WaterfallIndex;
			// Optional indexes and the start time are written only when present, so on a reused
			// destination a missing value keeps whatever that metric already held.
			if (source.WaterfallIndexInitiator.HasValue)
				destination.WaterfallIndexInitiator = source.WaterfallIndexInitiator.Value;
			if (source.WaterfallIndexParent.HasValue)
				destination.WaterfallIndexParent = source.WaterfallIndexParent.Value;
			if (source.StartedDateTime.HasValue)
				destination.StartedDateTime = source.StartedDateTime.Value;

			// Timing fields are always overwritten. A missing phase is stored as 0, so a 0 here
			// cannot be told apart from a phase that was not reported.
			destination.StartTimeMSec = source.StartTimeMSec ?? 0;
			destination.BlockedTimeMSec = source.BlockedTimeMSec ?? 0;
			destination.DnsTimeMSec = source.DnsTimeMSec ?? 0;
			destination.ConnectTimeMSec = source.ConnectTimeMSec ?? 0;
			destination.SslTimeMSec = source.SslTimeMSec ?? 0;
			destination.SendTimeMSec = source.SendTimeMSec ?? 0;
			destination.WaitTimeMSec = source.WaitTimeMSec ?? 0;
			destination.ReceiveTimeMSec = source.ReceiveTimeMSec ?? 0;

			// Address is the only reference field left alone when null. The error string, headers,
			// post data and content fields below are assigned even when null.
			if (source.Address != null)
				destination.Address = source.Address;
			if (source.ConnectionIndex.HasValue)
				destination.ConnectionIndex = source.ConnectionIndex.Value;
			destination.IsCached = source.IsCached ?? false;
			destination.RedirectLevel = source.RedirectLevel ?? 0;

			// WinHttpMethod names the methods as HttpMethod spells them (Get, Post, ...); an unknown
			// one keeps the default GET.
			if (source.MethodType != null && Enum.TryParse(source.MethodType.Method, true, out WinHttpMethod method))
				destination.MethodType = method;
			// In an unchecked context the cast keeps only the low 16 bits, so 65536 becomes 0 and
			// -1 becomes 65535.
			destination.ReturnCode = (ushort)source.ReturnCode;
			destination.IsHttpVersion1Point1 = source.IsHttpVersion1Point1 ?? false;
			destination.IsHttpVersion2 = source.IsHttpVersion2 ?? false;
			destination.IsHttpVersion3 = source.IsHttpVersion3 ?? false;

			// Uses the same 16-bit cast as ReturnCode. When no error code was reported, the
			// destination's error code is left unchanged.
			if (source.ErrorCode.HasValue)
				destination.ErrorCode = (ushort)source.ErrorCode.Value;
			destination.BrowserErrorString = source.BrowserErrorString;

			destination.HttpRequestHeaders = source.HttpRequestHeaders;
			destination.PostData = source.PostData;
			destination.HttpResponseHeaders = source.HttpResponseHeaders;
			destination.HeaderBytes = source.HeaderBytes ?? 0;
			destination.ContentType = source.ContentType;
			destination.HttpResponseContent = source.HttpResponseContent;
			destination.HttpResponseContentBinary = source.HttpResponseContentBinary;
			destination.ContentBytes = source.ContentBytes ?? 0;
			destination.ContentBytesDecompressed = source.ContentBytesDecompressed ?? 0;
			destination.IsBrotli = source.IsBrotli ?? false;
			destination.IsGzipped = source.IsGzipped ?? false;
			destination.IsDeflated = source.IsDeflated ?? false;
			destination.IsKeepAlive = source.IsKeepAlive ?? false;
		}
	}
}
