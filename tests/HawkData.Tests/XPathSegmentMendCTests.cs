using MivoRia.Hawk.Common.Synthetic.Transaction;

namespace HawkData.Tests;

public class XPathSegmentMendCTests
{
    [Fact]
    public void ABareDotConditionKeepsItsLogicNode()
    {
        XPathSegment.TryParse("//a[.='Home']", out var root);

        Assert.True(root.HasLogicNode);
    }
}
