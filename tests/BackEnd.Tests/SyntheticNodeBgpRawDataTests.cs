using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeBgpRawDataTests
{
    [Fact]
    public void A_step_past_the_last_peer_has_no_step_data()
    {
        var raw = new SyntheticNodeBgpRawData();
        raw.Bgp.ListItems = new List<BgpDataItem> { new BgpDataItem() };

        Assert.NotNull(raw.GetTransactionStepRawData(1));
        Assert.Null(raw.GetTransactionStepRawData(2));
    }
}
