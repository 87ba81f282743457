/*
 * Kinds of test, numbered without gaps from 0 to 43, so each integer in that range maps to exactly
 * one member.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableDisplayTestType
	{
		Web = 0,
		Transaction = 1,
		HtmlCode = 2,
		Ftp = 3,
		Tcp = 4,
		Dns = 5,
		Ping = 6,
		Smtp = 7,
		Udp = 8,
		Api = 9,
		Streaming = 10,
		Ssh = 11,
		TraceRoute = 12,
		WebSocket = 13,
		Ntp = 14,
		Imap = 15,
		Mqtt = 16,
		Bulk = 17,
		Ssl = 18,
		Wifi = 19,
		Bgp = 20,
		NodeToNode = 21,
		Bandwidth = 22,
		WebPageTestWeb = 23,
		WebPageTestTransaction = 24,
		Playwright = 25,
		Puppeteer = 26,
		TransactionRecorder = 27,
		Latency = 28,
		WptDetailedWebPage = 29,
		WptDetailedCustomScript = 30,
        // members the BackEndDataObjects code (022/084) uses
        BackBomb = 31,
        Browser = 32,
        BrowserScript = 33,
        BrowserTransactional = 34,
        MobileTransactional = 35,
        Pinned = 36,
        SingleObject = 37,
        SyntheticPublicKeyPrimary = 38,
        TransactionalEmailRoundTrip = 39,
        TransactionalEmailSend = 40,
        /// <summary>
        /// Unknown is 41 rather than 0, so a default or unset value reads as Web, not Unknown.
        /// </summary>
        Unknown = 41,
        VoiceTransactional = 42,
        WebPageTestTransactionAccelerated = 43
    }
}
