using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeTestResultsDataTests
{
    [Fact]
    public void A_copy_keeps_all_film_strip_images_past_255()
    {
        var results = new SyntheticNodeTestResultsData();
        for (int i = 0; i < 256; i++)
            Assert.True(results.AddFilmStripImage(new SyntheticNodeSnapshotImageData()));

        var copy = new SyntheticNodeTestResultsData(results);

        Assert.Equal(256, copy.ListFilmStripImages?.Count ?? 0);
    }

    [Fact]
    public void A_step_filter_that_matches_no_hop_of_a_255_hop_trace_route_finds_none()
    {
        var traceRoute = new TraceRouteData();
        for (int i = 0; i < 255; i++)
            traceRoute.ListPingReplyData.Add(new PingData { HostName = "hop" + i });
        var alertGroupItem = new FeederAlertGroupItem { FilterType = AvailableAlertGroupItemFilterType.TransactionStepType, FilterTypeValue = "gateway" };

        byte transactionStepIndex = 0;
        Assert.Null(PrimaryBaseSyntheticNodeTestResultsData.GetPingByStepFilter(alertGroupItem, traceRoute, ref transactionStepIndex));
    }
}
