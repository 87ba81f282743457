/*
 * Lists the monitor kinds a test can run as, each with a fixed integer value. Declaration order
 * does not follow value order.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	/// <summary>
	/// Values 4, 17, 27, 38 and 40 have no member, so casting those integers gives an unnamed
	/// value.
	/// </summary>
	public enum AvailableDisplayMonitorType
	{
		Object = 2,
		Emulated = 3,
		IEBrowser = 0,
		RealUser = 1,
		Tcp = 15,
		TcpUdp = 22,
		Ftp = 16,
		PingIcmp = 8,
		PingTcp = 11,
		PingUdp = 23,
		DnsDirect = 13,
		DnsExperience = 12,
		DnsTrace = 10,
		ChromeBrowser = 18,
		Mobile = 26,
		Playback = 19,
		MobilePlayback = 20,
		Smtp = 21,
		Api = 25,
		Streaming = 24,
		Ssh = 28,
		TraceRouteIcmp = 9,
		TraceRouteUdp = 14,
		TraceRouteTcp = 29,
		WebSocket = 30,
		Ntp = 7,
		Imap = 6,
		Mqtt = 5,
		Ssl = 31,
		Wifi = 32,
		ShellScript = 33,
		Bgp = 34,
		TraceRouteSack = 35,
		Bandwidth = 36,
		WebPageTest = 37,
		Playwright = 39,
		BgpBasic = 41,
		TracerouteQUIC = 42
	}
}
