namespace Mivoria.Hawk.Agent.Common.Interfaces
{
    /// <summary>
    /// Proxy settings of the network settings file; member names are the file's field names.
    /// </summary>
    public interface IProxyConfig
    {
        bool use_proxy { get; set; }
        bool use_fixed { get; set; }
        string ip_address { get; set; }
        string port { get; set; }
        bool bypass_local { get; set; }
        string bypass_list { get; set; }
        bool use_pac { get; set; }
        string pac_url { get; set; }
        bool use_wpad { get; set; }
    }
}
