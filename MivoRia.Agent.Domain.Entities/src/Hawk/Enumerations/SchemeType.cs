/*
 * URL schemes numbered 0 to 16, with None at 255; Http is 0, so a default or uninitialized
 * SchemeType reads as Http, and an unset value must be assigned None explicitly.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum SchemeType
    {
        Http    = 0x00000000,
        Https   = 0x00000001,
        Ftp     = 0x00000002,
        Ftps    = 0x00000003,
        NetTcp  = 0x00000004,
        MailTo  = 0x00000005,
        File    = 0x00000006,
        Ssh     = 0x00000007,
        Sftp    = 0x00000008,
        Other   = 0x00000009,
        Ws      = 0x0000000A,
        Wss     = 0x0000000B,
        Mqtt    = 0x0000000C,
        Mqtts   = 0x0000000D,
        Tcp     = 0x0000000E,
        Tls     = 0x0000000F,
        Ssl     = 0x00000010,

        None    = 0x000000FF, 
    }
}
