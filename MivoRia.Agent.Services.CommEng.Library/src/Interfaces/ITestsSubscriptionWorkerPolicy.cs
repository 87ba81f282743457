using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

/// <summary>
/// Explicit values keep the numbers stable if members are reordered. Unknown sits at 255, the top
/// of the byte range.
/// </summary>
public enum SyntheticEdition
{
    Standard = 1,
    Light = 2,
    Unknown = 255
}

/// <summary>
/// Members after Json are numbered implicitly as 1, 2 and 3. Inserting one in the middle renumbers
/// everything after it.
/// </summary>
public enum CoreDataFormat
{
    Json = 0,
    Binary,
    JsonDictionary,
    BsonDictionary,
}
/// <summary>
/// Most members come in pairs: a query parameter name and the value sent with it. The monitor set
/// and test id parameters are left out of the query string when they do not apply.
/// </summary>
public interface ITestsSubscriptionWorkerPolicy
{
    /// <summary>
    /// Gets the value of the query paramter that controls whether the returned data is encoded in JSON, binary, or another format.
    /// </summary>
    string QueryParameterFormat { get; }

    /// <summary>
    /// Gets the value of the supported encoding format, which is either JSON, binary, or an unknown/undefined value.
    /// </summary>
    CoreDataFormat QueryParameterFormatValue { get; }

    /// <summary>
    /// Gets the value of the query parameter that represents the requested path and logic the core must perform to fullfil the dynamic config request. Today, there are two supported paths: 'gettests' and 'unsubscribe'.
    /// </summary>
    string QueryParameterAction { get; }

    /// <summary>
    /// Gets the value of the only supported action to request new dynamic config tests: 'gettests'.
    /// </summary>
    string QueryParameterActionValueRequestTests { get; }

    /// <summary>
    /// Gets the value of the query parameter that instructs the core what version of the dynamic config response data we understand and support (for deserialization).
    /// </summary>
    string QueryParameterTestVersion { get; }

    /// <summary>
    /// Gets the value of the version of the dynamic config response that this agent understands and supports.
    /// </summary>
    int QueryParameterTestVersionValue { get; }

    /// <summary>
    /// Gets the value of the query parameter that controls the max number of tests the core will return per dynamic config request.
    /// </summary>
    string QueryParameterMaxTests { get; }

    ///<summary>
    /// The value of the query parameter that restricts the dynamic config response to only returning tests associated with the specified monitor set.
    /// This is optional and should be omitted from the query string if not present / applicable.
    ///</summary>
    string QueryParameterMonitorSetId { get; }

    ///<summary>
    /// The value of the legacy query parameter that restricts the dynamic config response to only returning tests associated with the specified monitor set.
    /// This is optional and should be omitted from the query string if not present / applicable.
    ///</summary>
    string QueryParameterMonitorSetIdLegacyBackbone { get; }

    ///<summary>
    /// The value of the query parameter that restricts the dynamic config response to only returning the test represented by the specified test ID.
    /// This is optional and should be omitted from the query string if not present / applicable.
    ///</summary>
    string QueryParameterTestId { get; }

    /// <summary>
    /// Gets the subscription worker polling interval in milliseconds.
    /// </summary>
    int PollingIntervalMsec { get; }
}
