using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeTraceRouteRawDataTests
{
    [Fact]
    public void An_update_without_a_destination_ping_drops_the_earlier_one()
    {
        var raw = new SyntheticNodeTraceRouteRawData();
        raw.Update(new SyntheticNodeTraceRouteTestResultsData { TraceRoute = new TraceRouteData { DestinationPing = new PingData() } }, false);
        Assert.NotNull(raw.DestinationPing);

        raw.Update(new SyntheticNodeTraceRouteTestResultsData { TraceRoute = new TraceRouteData() }, false);

        Assert.Null(raw.DestinationPing);
    }

    [Fact]
    public void Records_with_a_different_path_mtu_are_not_equal()
    {
        var first = new SyntheticNodeTraceRouteRawData { PathMtu = 1500 };
        var second = new SyntheticNodeTraceRouteRawData { PathMtu = 1400 };

        Assert.False(first.Equals((object)second));
    }

    [Fact]
    public void A_cloned_last_hop_record_keeps_its_step_and_last_hop_flags()
    {
        var hop = new SyntheticNodeTraceRouteRawHopReportData(new SyntheticNodeTraceRouteRawData(), new SyntheticNodeTraceRouteRawHopData(), 3, isLastHop: true, isDestinationHopReachable: true);

        var copy = (SyntheticNodeTraceRouteRawHopReportData)hop.Clone();

        Assert.True(copy.IsLastHop);
        Assert.True(copy.IsDestinationHopReachable);
        Assert.Equal(3, copy.TransactionStepIndex);
    }
}
