using MivoRia.Hawk.Common.Synthetic.Transaction;

namespace HawkData.Tests;

public class XPathSegmentTests
{
    [Fact]
    public void ABareDotConditionKeepsItsLogicNode()
    {
        // The result of TryParse is not checked; the test looks only at the root node.
        XPathSegment.TryParse("//a[.='Home']", out var root);

        Assert.True(root.HasLogicNode);
    }
}
