using System.Xml;
using MivoRia.Hawk.Common.Synthetic.Transaction;

namespace HawkData.Tests;

public class SeleniumUtilityTests
{
    private static XmlDocument LoadPage()
    {
        var page = new XmlDocument();
        // The markup must be well-formed XML for LoadXml. Three rows give a distinct first, middle
        // and last row for the child selectors.
        page.LoadXml("<html><body>" +
                     "<form id='f1'><input name='a'/></form>" +
                     "<form id='f2'><input name='b'/><input name='c'/></form>" +
                     "<table><tr><td>r1</td></tr><tr><td>r2</td></tr><tr><td>r3</td></tr></table>" +
                     "</body></html>");
        return page;
    }

    [Theory]
    [InlineData("css=tr:first-child", "r1")]
    [InlineData("css=tr:nth-last-child(1)", "r3")]
    [InlineData("css=tr:nth-last-child(2)", "r2")]
    public void CssChildPseudoClassesFindTheRow(string locator, string text)
    {
        var node = LoadPage().SelectSingleNode(SeleniumUtility.AdaptLocationQuery(locator));

        Assert.Equal(text, node?.InnerText);
    }

    [Theory]
    [InlineData("document.forms[0]", "f1")]
    [InlineData("document.forms[1]", "f2")]
    public void DomFormIndexIsZeroBased(string locator, string id)
    {
        var node = LoadPage().SelectSingleNode(SeleniumUtility.AdaptLocationQuery(locator)) as XmlElement;

        Assert.Equal(id, node?.GetAttribute("id"));
    }

    [Fact]
    public void DomFormElementsArrayFindsTheField()
    {
        // elements[1] is the second field of the second form: c, not b.
        var node = LoadPage().SelectSingleNode(SeleniumUtility.AdaptLocationQuery("document.forms[1].elements[1]")) as XmlElement;

        Assert.Equal("c", node?.GetAttribute("name"));
    }
}
