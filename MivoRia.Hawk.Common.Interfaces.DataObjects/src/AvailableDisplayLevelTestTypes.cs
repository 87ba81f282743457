namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Stores the flags that can be attributed to a test types of a Monitor Level.
/// </summary>
[System.Flags]
public enum AvailableDisplayLevelTestTypes
{
/// <summary>
/// Bits 256, 524288 and 4194304 are unused; each test type keeps its own bit so that a level can
/// allow several types at once.
/// </summary>
None = 0,
Web = 1,
Transaction = 2,
HtmlCode = 4,
Ftp = 8,
Tcp = 16,
Dns = 32,
Ping = 64,
Smtp = 128,
Api = 512, 
Streaming = 1024,
Ssh = 2048,
TraceRoute = 4096,
WebSocket = 8192,
Ntp = 16384, 
Imap = 32768,
Mqtt = 65536,
Bulk = 131072,
Ssl = 262144,
Bgp = 1048576,
NodeToNode = 2097152,
WebPageTestWeb= 8388608,
WebPageTestTransaction= 16777216,
Playwright = 33554432,
Puppeteer = 67108864,
TransactionRecorder = 134217728
}
}
