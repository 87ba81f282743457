/*
 * Instant test codes. Each one shared by name with AvailableDisplayLevelTestTypes is that flag's
 * bit index; for example, Api is 9 and its flag is 512, which is 1 << 9.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableDisplayInstantTestType
{
Web = 0,
Transaction = 1,
HtmlCode = 2,
Ftp = 3,
Tcp = 4,
Dns = 5,
Ping = 6, 
Smtp = 7,
Api = 9, 
Streaming = 10,
Ssh = 11,
TraceRoute = 12, 
WebSocket = 13, 
Ntp = 14, 
Imap = 15, 
Mqtt = 16,
Ssl = 18,
Bandwidth = 22,
        // members the BackEndDataObjects code (022/084) uses
        HttpPost = 23
    }
}
