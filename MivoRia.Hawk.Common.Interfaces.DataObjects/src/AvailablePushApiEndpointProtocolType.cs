/*
 * Protocol of a push endpoint: Http = 0, Ftp = 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePushApiEndpointProtocolType
    {
        Http,
        Ftp,
    }
}
