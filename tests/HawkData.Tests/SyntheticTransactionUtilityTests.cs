using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;

namespace HawkData.Tests;

public class SyntheticTransactionUtilityTests
{
    [Fact]
    public void HtmlScriptKeepsEveryLineOfAMultiLineValueCell()
    {
        // Lines end in CRLF and the last cell of the type row spans two lines. A line-by-line read
        // that stopped at the first break would keep only "first line".
        const string script = "<html>\r\n" +
                              "<link rel=\"selenium.base\" href=\"http://localhost/\" />\r\n" +
                              "<tr>\r\n<td>open</td>\r\n<td>/</td>\r\n<td></td>\r\n</tr>\r\n" +
                              "<tr>\r\n<td>type</td>\r\n<td>//textarea[@name='msg']</td>\r\n<td>first line\r\nsecond line</td>\r\n</tr>\r\n" +
                              "</html>\r\n";

        var transaction = SyntheticTransactionUtility.Parse(script, AvailableMonitorType.WebTransactionBrowser);

        var type = transaction.FirstStep.ListItems.Single(x => x.VerbSelenium == SeleniumVerb.Type);
        // The break inside the cell stays CRLF in the value.
        Assert.Equal("first line\r\nsecond line", type.SecondParameter);
    }
}
