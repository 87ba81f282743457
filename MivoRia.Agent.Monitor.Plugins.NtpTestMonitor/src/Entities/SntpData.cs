/*
 * Immutable copy of four figures from an SNTP reply: local clock offset, round-trip delay, root
 * delay and root dispersion. One Create takes the values directly. The other converts the
 * library's SNTPData and returns null for a null input.
 */
namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;

internal class SntpData
{
    private SntpData(double localClockOffset, double roundTripDelay, double rootDelay, double rootDispersion)
    {
        LocalClockOffset = localClockOffset;
        RoundTripDelay = roundTripDelay;
        RootDelay = rootDelay;
        RootDispersion = rootDispersion;
    }

    public double LocalClockOffset { get; }
    public double RoundTripDelay { get; }
    public double RootDelay { get; }
    public double RootDispersion { get; }

    public static SntpData Create(double localClockOffset, double roundTripDelay, double rootDelay,
        double rootDispersion)
    {
        return new SntpData(localClockOffset, roundTripDelay, rootDelay, rootDispersion);
    }

    public static SntpData Create(DaveyM69.Components.SNTP.SNTPData data)
    {
        return data == null
            ? null
            : new SntpData(data.LocalClockOffset, data.RoundTripDelay, data.RootDelay, data.RootDispersion);
    }
}
