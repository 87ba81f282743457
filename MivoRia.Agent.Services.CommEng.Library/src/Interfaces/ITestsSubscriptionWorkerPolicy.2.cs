/*
 * Policy for the tests subscription worker: a polling interval in milliseconds plus the query
 * parameter names. Some names come with a fixed value: the action value that requests tests, the
 * CoreDataFormat value for the format parameter and the int test version. The monitor set id has
 * both a standard name and a legacy backbone name.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

public interface ITestsSubscriptionWorkerPolicy
{
    int PollingIntervalMsec { get; }

    string QueryParameterAction { get; }

    string QueryParameterActionValueRequestTests { get; }

    string QueryParameterFormat { get; }

    CoreDataFormat QueryParameterFormatValue { get; }

    string QueryParameterMaxTests { get; }

    string QueryParameterMonitorSetId { get; }

    string QueryParameterMonitorSetIdLegacyBackbone { get; }

    string QueryParameterTestId { get; }

    string QueryParameterTestVersion { get; }

    int QueryParameterTestVersionValue { get; }
}
