/*
 * Test module type filter values. -3 to -6 are choices other than a single type, 0 to 25 name test
 * types (8, 19 and 22 to 24 are unused), and 50 and 51 name folders and products.
 */
namespace MivoRia.Hawk.Common.Interfaces.FrontEnd.DataTransferObjects.Search
{
    public enum TestModuleTypeSearchValue
    {
        All = -3,
        OnlyTest = -4,
        ExactIdMatch = -5,
        TraceRouteAvailable = -6,
        Product = 51,
        TestFolder = 50,
        Webpage = 0,
        HtmlCode = 2,
        Transaction = 1,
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
        Bulk = 17,
        Ssl = 18,
        Bgp = 20,
        NodeToNode = 21,
        Playwright = 25
    }
}
