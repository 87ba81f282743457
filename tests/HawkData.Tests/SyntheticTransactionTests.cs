using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;

namespace HawkData.Tests;

public class SyntheticTransactionTests
{
    [Fact]
    public void ScriptStepItemsParseWithTheirXPathSegments()
    {
        const string script = "open(\"http://localhost/\")\r\n" +
                              "clickAndWait(\"//div[@id='main']/a[2]\")\r\n" +
                              "verifyTextPresent(\"Welcome\")\r\n";

        // the parser knows the transaction monitor kinds by their retired names (browser, emulated, socket, ...)
        var transaction = SyntheticTransactionUtility.Parse(script, AvailableMonitorType.WebTransactionBrowser);

        // open and clickAndWait each start a step; the verify stays in the second one
        Assert.Equal(2, transaction.CountSteps);
        var click = transaction.ListSteps[1].FirstItem;
        Assert.Equal(SeleniumVerb.Click, click.VerbSelenium);
        Assert.True(click.HasXPathLocator);

        click.PrepareTagAttributeData();
        var div = click.XPathSegmentFirst;
        Assert.Equal("div", div.TagName);
        Assert.Equal("id", div.AttributeName);
        Assert.Equal("main", div.AttributeValue);
        Assert.Equal("a", div.Next.TagName);
        Assert.Equal(2, div.Next.ArrayIndex);
    }

    [Fact]
    public void ASpaceAfterTheIndexColonKeepsTheKeyOfTheSection()
    {
        const string script = "navigate http://localhost/\r\n" +
                              "click \"a[1]: href=/login\"\r\n";

        var transaction = SyntheticTransactionUtility.Parse(script, AvailableMonitorType.WebTransactionBrowser);

        // the section's key and value survive the blank after "a[1]:", as they do without it
        var click = transaction.FirstStep.ListItems.Single(x => x.VerbSelenium == SeleniumVerb.Click);
        Assert.Equal("(//a[@href='/login'])[2]", click.FirstParameter);
    }

    [Fact]
    public void AnEmptyScriptIsRejected()
    {
        var exception = Assert.Throws<SyntheticTransactionException>(() => SyntheticTransactionUtility.Parse("", AvailableMonitorType.SyntheticNodeBrowserChrome));
        Assert.Contains("null or empty", exception.Message);
    }
}
