using Xunit;
using MivoRia.Common.Data;

namespace CommonServer.Tests;

public class LogicNodeTests
{
    [Fact]
    public void A_quoted_string_may_hold_a_single_ampersand()
    {
        // The lone & inside the quotes must stay part of the string and not be parsed as an
        // operator.
        Assert.True(LogicNode.Parse("\"Tom & Jerry\" == \"Tom & Jerry\"").IsTrue());
    }

    [Fact]
    public void An_or_whose_first_side_is_missing_takes_its_second_side()
    {
        var node = LogicNode.Parse("a == 1 || b == 2");
        // Only b is supplied; a resolves to null.
        node.ApplyDelegateData(name => name == "b" ? (object)2 : null);

        Assert.Equal(true, node.GetValue());
    }
}
