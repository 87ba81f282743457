/*
 * Monitor groups numbered 1 to 5. No member has the value 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum MonitorGroup
    {
        Browser = 1,
        Emulated = 2,
        Http = 3,
        Network = 4,
        FtpSsh = 5
    }
}
