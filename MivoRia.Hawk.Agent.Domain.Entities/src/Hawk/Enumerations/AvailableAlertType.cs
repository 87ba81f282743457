/*
 * Kinds of alert, numbered 0 through 22 with None as the default; each value is set explicitly, so
 * adding members does not renumber existing ones.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableAlertType
    {
        None = 0,
        Exits = 1,
        ByteLength = 2,
        ContentMatch = 3,
        HostFailure = 4,
        HttpHeaderMatch = 5,
        TagFailure = 6,
        ResponseTime = 7,
        Traffic = 8,
        PageFailure = 9,
        CustomTestData = 10,
        ScriptFailure = 11,
        Ping = 12,
        Requests = 13,
        ContentZone = 14,
        Availability = 15,
        Address = 16,
        Dns = 17,
        GlimpseCounter = 18,
        GlimpseRate = 19,
        Path = 20,
        Score = 21,
        Wifi = 22,
    }
}
