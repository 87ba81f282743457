using Xunit;
using MivoRia.Common.Data;

namespace CommonServer.Tests;

public class LogicNodeTests
{
    [Fact]
    public void A_quoted_string_may_hold_a_single_ampersand()
    {
        Assert.True(LogicNode.Parse("\"Tom & Jerry\" == \"Tom & Jerry\"").IsTrue());
    }
}
