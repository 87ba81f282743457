/*
 * Checks two things about BGP raw data: steps map to peer items counting from 1, with no data past
 * the last item, and step views of items with different peers are not equal.
 */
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

        // With one item, step 1 has data and step 2 returns null, so steps count from 1 over the
        // item list.
        Assert.NotNull(raw.GetTransactionStepRawData(1));
        Assert.Null(raw.GetTransactionStepRawData(2));
    }

    [Fact]
    public void Step_views_of_different_peers_are_not_equal()
    {
        var first = new SyntheticNodeBgpRawItemData { ItemData = new BgpDataItem { PeerId = 1 } };
        var second = new SyntheticNodeBgpRawItemData { ItemData = new BgpDataItem { PeerId = 2 } };

        // Only PeerId differs between the two items, so equality must take the peer into account.
        Assert.False(first.Equals(second));
    }
}
