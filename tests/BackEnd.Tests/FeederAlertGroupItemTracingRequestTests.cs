/*
 * Checks that an active tracing alert item whose only filter is a status-code filter ends up with
 * no tracing request and an error message that says why.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class FeederAlertGroupItemTracingRequestTests
{
    [Fact]
    public void A_status_code_filter_is_not_sent_as_the_service_filter()
    {
        var item = new FeederAlertGroupItem
        {
            IsActive = true,
            AlertTypeId = (byte)AvailableAlertType.Tracing,
            AlertSubtypeId = (ushort)AvailableAlertSubtype.NewRelicTracingErrors,
            TriggerOperatorTypeId = (byte)AvailableOperatorType.GreaterThan,
        };
        // The assertions read the item straight after AddFilter, so the request and message
        // reflect the filter list as it stands after this call.
        item.AddFilter(new FeederAlertGroupItemFilter { FilterType = AvailableLightCustomReportNonDateKey.NewRelicTracingStatusCode, FilterValuesDenormalized = "500" });

        Assert.Null(item.JsonTracingAlertRequest);
        // The exact message text is compared, so changing its wording breaks this test.
        Assert.Equal("No valid filters", item.MostRecentTracingAlertRequestErrorMsg);
    }
}
