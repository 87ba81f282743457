using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter;
using Xunit;

namespace TestEng.Tests;

/// <summary>
/// The legacy (MivoRia.Agent.Services.TestEng.Legacy) conversions that turn a run's results and test settings into the
/// Hawk data objects sent to the core servers.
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

    [Fact]
    public void HeaderBlock_EndsTheGivenStatusLineBeforeTheHeaders()
    {
        var headers = new List<KeyValuePair<string, string>> { new("", "HTTP/1.1 200 OK"), new("Content-Type", "text/html") };

        var block = new HeaderValueResolver().Resolve(headers, new Dictionary<string, object>());

        Assert.Equal("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\n\r\n", block);
    }

    [Fact]
    public void WifiStepWithErrorCodeButNoMetrics_KeepsTheError()
    {
        var results = new MonitorTestResults().AppendStep(new StepResults { ErrorCode = "cp-wifi.results.error.wifi-not-connected" });

        var wifi = HarmonyTestResultsDataHelper.ResolveWifi(results);

        Assert.Equal((int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.NoNetwork, wifi.ErrorCode);
    }

    [Fact]
    public void LagoonStep_IsConvertedLikeTheOtherBrowserSteps()
    {
        var results = new MonitorTestResults().AppendStep(new StepResults());
        var testInfo = new TestInfo(1, 0, 0, default, default, default, default, false,
            (long)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableMonitorTypeFlags.SyntheticNodeLagoon,
            0, 0, null, null, null, new TestInfoAlert(), null, null, default, 0, null, null, null, 0, 0, null, null, null);
        var step = new MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTestResultsData();

        var converted = MivoRia.Hawk.Synthetic.Library.StepResultsToSyntheticNodeTestResultsDataHelper.GetLegacyResultsDataForTestEng(results, testInfo, null,
            null, null, _ => new(step, null, null), skipConversionProviderCreation: true);

        Assert.Same(step, converted.Item1);
    }
}
