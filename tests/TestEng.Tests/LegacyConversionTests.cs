using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter;
using Xunit;

namespace TestEng.Tests;

/// <summary>
/// The legacy (086) conversions that turn a run's results and test settings into the Hawk data
/// objects sent to the core servers.
/// </summary>
public class LegacyConversionTests
{
    [Fact]
    public void WebhookAlertItem_KeepsASubtypeAbove255()
    {
        var item = new TestInfoWebhookAlertGroupItem { AlertSubtypeId = 300 };

        var feederItem = new TestInfoWebhookAlertGroupItemConverter().Convert(item, null, null);

        Assert.Equal(300, feederItem.AlertSubtypeId);
    }

}
