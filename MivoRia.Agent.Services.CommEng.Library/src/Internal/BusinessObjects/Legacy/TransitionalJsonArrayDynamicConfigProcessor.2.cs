/*
 * Turns raw dynamic config bytes into a legacy JSON array string and stores it on the shared
 * config state. ProcessRawData checks the input, deserializes it through the injected serializer,
 * builds a positional array with SerializeToLegacyJson and its Build helpers, then writes the
 * string through the mutable view of the state. Cancellation is checked between these steps.
 * HandleCancellation receives any cancellation and does nothing here, so a cancelled run leaves
 * the earlier JSON in place. Deserialization, serialization and cancellation handling are virtual
 * so a subclass can replace them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects.Legacy;

internal class TransitionalJsonArrayDynamicConfigProcessor : IDynamicConfigProcessor
{
    /// <summary>
    /// Written as element 0 of every array SerializeToLegacyJson builds.
    /// </summary>
    private const long FormatVersion = 15;

    protected ICancellationToken CancellationToken { get; }

    protected IDynamicConfigState DynamicConfigState { get; }

    protected ISyntheticNodeConfigurationDataSerializer RawDataSerializer { get; }

    public TransitionalJsonArrayDynamicConfigProcessor(
        ICancellationToken cancellationToken, IDynamicConfigState dynamicConfigState, ISyntheticNodeConfigurationDataSerializer rawDataSerializer)
    {
        CancellationToken = cancellationToken;
        DynamicConfigState = dynamicConfigState;
        RawDataSerializer = rawDataSerializer;
    }

    public void ProcessRawData(byte[] dynamicConfigRawData)
    {
        ArgumentNullException.ThrowIfNull(dynamicConfigRawData, nameof(dynamicConfigRawData));

        if (dynamicConfigRawData.Length == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(dynamicConfigRawData), "Cannot be an empty array");
        }

        // A one-byte payload returns early, before any cancellation check or deserialization, and
        // leaves LegacyJsonResponseData unchanged.
        if (dynamicConfigRawData.Length == 1)
        {
            return;
        }

        // Only OperationCanceledException is caught; serializer or JSON failures reach the caller.
        // The state is written only after every step succeeds, so a failure leaves the old value
        // in place.
        try
        {
            CancellationToken.Token.ThrowIfCancellationRequested();

            var config = DeserializeRawData(dynamicConfigRawData);

            CancellationToken.Token.ThrowIfCancellationRequested();

            var legacyJsonResponseData = SerializeToLegacyJson(config);

            CancellationToken.Token.ThrowIfCancellationRequested();

            // Requires the injected state to also implement IDynamicConfigStateMutable; otherwise
            // the cast throws InvalidCastException, which is not caught here.
            var dynamicConfigStateMutable = (IDynamicConfigStateMutable)DynamicConfigState;

            dynamicConfigStateMutable.LegacyJsonResponseData = legacyJsonResponseData;
        }
        catch (OperationCanceledException ex)
        {
            HandleCancellation(
                "dynamic config processing aborted due to master cancellation token",
                ex);
        }
    }

    /// <summary>
    /// Response headers are ignored by this processor.
    /// </summary>
    public void ProcessHeaders(IReadOnlyList<KeyValuePair<string, string>> responseHeaders)
    {
    }

    /// <summary>
    /// An InvalidDataException from the serializer is rethrown as InvalidOperationException,
    /// keeping the original as the inner exception. Any other exception passes through unchanged.
    /// </summary>
    protected virtual ISyntheticNodeConfigurationData DeserializeRawData(byte[] dynamicConfigRawData)
    {
        ISyntheticNodeConfigurationData? config = null;

        try
        {
            config = RawDataSerializer.Deserialize(dynamicConfigRawData);
        }
        catch (InvalidDataException e)
        {
            throw new InvalidOperationException("Direct deserialization of the raw dynamic config data failed.", e);
        }

        return config;
    }

    /// <summary>
    /// Empty by default, so a cancellation ends processing silently. An override receives the
    /// reason text and the exception.
    /// </summary>
    protected virtual void HandleCancellation(string reason, OperationCanceledException canceledEx)
    {
    }

    /// <summary>
    /// Builds a 22-element positional array, indices 0 to 21, where position alone identifies each
    /// field. Enums are cast to numbers, timestamps use DateTime.ToBinary, and latitude and
    /// longitude become nullable floats. A null or empty list or table becomes JSON null. Element
    /// 18 is always an empty string, and Formatting.None writes no whitespace.
    /// </summary>
    protected virtual string SerializeToLegacyJson(ISyntheticNodeConfigurationData syntheticNodeConfigurationData)
    {
        JArray jArray =
            new JArray
            (
                // 00
                new JValue(FormatVersion),
                // 01
                new JValue(syntheticNodeConfigurationData.ScheduleServerUrl),
                // 02
                new JValue(syntheticNodeConfigurationData.LogServerUrl),
                // 03
                new JValue(syntheticNodeConfigurationData.SyntheticLocationId),
                // 04
                new JValue(syntheticNodeConfigurationData.SyntheticLocationName),
                // 05
                new JValue(syntheticNodeConfigurationData.MonitorTypeBitFlags),
                // 06
                new JValue((int)syntheticNodeConfigurationData.SyntheticLocationBitFlags),
                // 07
                new JValue(syntheticNodeConfigurationData.ServerTimestampUtc.ToBinary()),
                // 08
                new JValue(syntheticNodeConfigurationData.CaptureServerUrl),
                // 09
                new JValue((float?)syntheticNodeConfigurationData.Latitude),
                // 10
                new JValue((float?)syntheticNodeConfigurationData.Longitude),
                // 11
                new JValue(syntheticNodeConfigurationData.CoresPerMachine),
                // 12
                BuildMonitorSets(syntheticNodeConfigurationData.MonitorSets),
                // 13
                new JValue((syntheticNodeConfigurationData.AsnValue is null) ? null : (long?)syntheticNodeConfigurationData.AsnValue.Value),
                // 14
                new JValue((byte)syntheticNodeConfigurationData.SyntheticNetworkType),
                // 15
                BuildAppVersions(syntheticNodeConfigurationData.ListApplicationVersions),
                // 16
                new JValue(syntheticNodeConfigurationData.IspName),
                // 17
                BuildAppTypeVersionsData(syntheticNodeConfigurationData.DictionaryApplicationTypeVersionsConfig),
                // 18
                new JValue(string.Empty),
                // 19
                new JValue(syntheticNodeConfigurationData.CityName),
                // 20
                new JValue(syntheticNodeConfigurationData.CountryName),
                // 21
                new JValue(syntheticNodeConfigurationData.ContinentId)
            );

        return jArray.ToString(Formatting.None);
    }

    /// <summary>
    /// Encodes a DateTime as its ToBinary long, the same encoding used for timestamps in the array.
    /// </summary>
    internal static JValue CreateDateTimeValue(DateTime dateTime) => new JValue(dateTime.ToBinary());

    internal static JValue CreateInt64Value(long value) => new JValue(value);

    /// <summary>
    /// Casting to object? selects JValue's object constructor, so a null argument becomes a JSON
    /// null value.
    /// </summary>
    internal static JValue CreateSingleValue(float? value) => new JValue((object?)value);

    internal static JValue CreateNullableInt64Value(long? value) => new JValue((object?)value);

    internal static JValue CreateStringValue(string? value) => new JValue(value);

    /// <summary>
    /// Two elements: the constant 1, then an object with one property per version-type entry. Each
    /// property name is the key's byte value as decimal text; a key whose value is 3 gives property
    /// "3".
    /// </summary>
    internal static JArray BuildAppTypeVersionsData(ISyntheticNodeConfigurationApplicationTypeVersionsData appTypeVersionsData)
    {
        return new JArray
        (
            new JValue(1),
            new JObject
            (
                appTypeVersionsData.DictionaryVersionTypeConfig.Select(kvp_ => new JProperty($"{(byte)kvp_.Key}", kvp_.Value))
            )
        );
    }

    /// <summary>
    /// Names the property with the application type's byte value as decimal text; type 4 gives "4".
    /// The property holds the two-element array built for that entry.
    /// </summary>
    internal static JProperty BuildAppTypeVersionsDataKvp(
        KeyValuePair<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> appTypeVersionsDataEntry)
    {
        return new JProperty($"{(byte)appTypeVersionsDataEntry.Key}",
            BuildAppTypeVersionsData(appTypeVersionsDataEntry.Value));
    }

    /// <summary>
    /// A null or empty table returns null rather than an empty object, so element 17 is JSON null
    /// in both cases.
    /// </summary>
    internal static JObject? BuildAppTypeVersionsData(
        IReadOnlyDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData>? appTypeVersionsConfigTable)
    {
        return ((appTypeVersionsConfigTable is not null) && appTypeVersionsConfigTable.Any())
            ? new JObject(appTypeVersionsConfigTable.Select(BuildAppTypeVersionsDataKvp))
            : null;
    }

    /// <summary>
    /// Nine elements: the constant 2, the build, configuration and application type ids as numbers,
    /// the version, the ToBinary change date, the id, the object id and the object type id as a
    /// nullable long.
    /// </summary>
    internal static JArray BuildAppVersion(IFeederAssociatedApplicationVersion appVersion)
    {
        return new JArray
        (
            new JValue(2),
            new JValue((int)appVersion.ApplicationBuildTypeId),
            new JValue((int)appVersion.ApplicationConfigurationTypeId),
            new JValue((uint)appVersion.ApplicationTypeId),
            new JValue(appVersion.ApplicationVersion),
            new JValue(appVersion.ChangeDate.ToBinary()),
            new JValue(appVersion.Id),
            new JValue(appVersion.ObjectId),
            new JValue((long?)appVersion.ObjectTypeId)
        );
    }

    /// <summary>
    /// A null or empty list returns null rather than [], so element 15 becomes JSON null.
    /// </summary>
    internal static JArray? BuildAppVersions(IReadOnlyList<IFeederAssociatedApplicationVersion>? appVersions)
    {
        return ((appVersions is not null) && appVersions.Any()) ? new JArray(appVersions.Select(BuildAppVersion)) : null;
    }

    /// <summary>
    /// Five elements: the constant 2, group number, monitor type flags, jobs per core and the flags
    /// as an int.
    /// </summary>
    internal static JArray BuildMonitorSet(IFeederSyntheticMonitorSet monitorSet)
    {
        return new JArray
        (
            new JValue(2),
            new JValue(monitorSet.GroupNumber),
            new JValue(monitorSet.MonitorTypeBitFlags),
            new JValue(monitorSet.JobsPerCore),
            new JValue((int)monitorSet.Flags)
        );
    }

    /// <summary>
    /// A null or empty list returns null rather than [], so element 12 becomes JSON null.
    /// </summary>
    internal static JArray? BuildMonitorSets(IReadOnlyList<IFeederSyntheticMonitorSet>? monitorSets)
    {
        return ((monitorSets is not null) && monitorSets.Any()) ? new JArray(monitorSets.Select(BuildMonitorSet)) : null;
    }
}
