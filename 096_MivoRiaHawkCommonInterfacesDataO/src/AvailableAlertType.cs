/*
 * Alert families, numbered implicitly from None (0) through Wifi (22) in declaration order.
 * Inserting a member mid-list renumbers every later member.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableAlertType
    {
        None = 0,

        Exits,

        ByteLength,

        ContentMatch,

        HostFailure,

        HttpHeaderMatch,

        TagFailure,

        ResponseTime,

        Traffic,

        PageFailure,

        CustomTestData,

        ScriptFailure,

        Ping,

        Requests,

        ContentZone,

        Availability,

        Address,

        Dns,

        GlimpseCounter,

        GlimpseRate,

        Path,

        Score,

        Wifi,
    }
}
