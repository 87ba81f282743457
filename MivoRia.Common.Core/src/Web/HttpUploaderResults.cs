/*
 * Plain field holder for an HTTP request outcome: decompressed response bytes, a WinHttpErrorCode,
 * the URL and several timing values.
 */
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Web
{
	public class HttpUploaderResults
	{
		public byte[] ResponseDataDecompressed;
		public WinHttpErrorCode ErrorCode;

		public string Url;
		public double TotalTime;
		public double NameLookupTime;
		public double ConnectTime;
		public double PreTransferTime;
		public double AppConnectTime;
		public double StartTransferTime;
	}
}
