using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;
using MivoRia.Agent.Services.MicroserviceProcess;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects.Legacy;


/// <summary>
/// Turns the raw dynamic config bytes from the core into a positional JSON array and stores it on
/// the dynamic config state. Response headers play no part.
/// </summary>
internal class TransitionalJsonArrayDynamicConfigProcessor : IDynamicConfigProcessor
{
    #region Properties

    protected ICancellationToken CancellationToken { get; }

    protected IDynamicConfigState DynamicConfigState { get; }

    protected ISyntheticNodeConfigurationDataSerializer RawDataSerializer { get; }

    #endregion

    #region Constructors
    public TransitionalJsonArrayDynamicConfigProcessor(ICancellationToken cancellationToken, IDynamicConfigState dynamicConfigState, ISyntheticNodeConfigurationDataSerializer rawDataSerializer)
    {
        this.CancellationToken = cancellationToken;
        DynamicConfigState = dynamicConfigState;
        this.RawDataSerializer = rawDataSerializer;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Given the raw data received from the remote dyn config service, deserializes and converts it to its legacy representation, which is delived to the request for consumption by downstream code.
    /// </summary>
    /// <param name="dynamicConfigRawData">The raw data received from the core.</param>
    public void ProcessRawData(byte[] dynamicConfigRawData)
    {
        System.ArgumentNullException.ThrowIfNull(dynamicConfigRawData, nameof(dynamicConfigRawData));
        if (dynamicConfigRawData.Length == 0)
            throw new ArgumentOutOfRangeException(nameof(dynamicConfigRawData), "Cannot be an empty array");

        // Exactly one byte returns before any state is written, so LegacyJsonResponseData keeps
        // its earlier value. Null and empty input throw on the lines above.
        if (dynamicConfigRawData.Length == 1)
        {
            // Mivoria considers this a "no changes" response but it does not return any actual data at all. This means we cannot attempt to deserialize anything at all.
            return;
        }


        try
        {
            // Cancellation is checked before each step and again before the write, so a cancelled
            // run never replaces the stored JSON.
            CancellationToken.Token.ThrowIfCancellationRequested();

            // Use the supplied serializer to deserialize the raw data into a legacy snc data object
            ISyntheticNodeConfigurationData syntheticNodeConfigurationData = DeserializeRawData(dynamicConfigRawData);
            CancellationToken.Token.ThrowIfCancellationRequested();

            // Doesn't matter which remote server this is from
            // Convert the deserialized data object representation into a legacy representation (normalized to JSON)...
            string legacyJson = SerializeToLegacyJson(syntheticNodeConfigurationData);

            CancellationToken.Token.ThrowIfCancellationRequested();


            // The state object passed to the constructor must also implement
            // IDynamicConfigStateMutable. Otherwise this cast throws InvalidCastException, which
            // is not caught here.
            var mutableDynamicConfigState = (IDynamicConfigStateMutable)DynamicConfigState;

            // ... and save it in the response entity for processing by downstream handlers
            mutableDynamicConfigState.LegacyJsonResponseData = legacyJson;
        }
        catch (OperationCanceledException ex)
        {
            // The cancellation exception stops here. With the base no-op handler, ProcessRawData
            // returns normally and the state stays as it was.
            HandleCancellation("dynamic config processing aborted due to master cancellation token", ex);
        }
    }

    public void ProcessHeaders(IReadOnlyList<KeyValuePair<string, string>> responseHeaders)
    {
        // Nothing to do with the Response headers
    }

    /// <summary>
    /// Deserializes the raw data into a <see cref="ISyntheticNodeConfigurationData"/> instance using the specified <see cref="RawDataSerializer"/>.
    /// </summary>
    protected virtual ISyntheticNodeConfigurationData DeserializeRawData(byte[] dynamicConfigRawData)
    {
        ISyntheticNodeConfigurationData dynamicConfigDeserializedData = null;
        // Only InvalidDataException is wrapped, as InvalidOperationException with the original as
        // inner exception. Any other exception from the serializer passes through unchanged.
        try
        {
            dynamicConfigDeserializedData = RawDataSerializer.Deserialize(dynamicConfigRawData);
        }
        catch (InvalidDataException ex)
        {
            throw new InvalidOperationException("Direct deserialization of the raw dynamic config data failed.", ex);
        }


        return dynamicConfigDeserializedData;
    }

    /// <summary>
    /// Default no-op - any child classes can override this to do something with the <see cref="OperationCanceledException"/> if they like, besides just allowing the exception to bubble up.
    /// </summary>
    protected virtual void HandleCancellation(string reason, OperationCanceledException canceledEx)
    {

    }

    /// <summary>
    /// Position is the contract with downstream readers. The array holds 22 entries, index 0 to 21,
    /// with index 0 the format version 15. Inserting or reordering an entry shifts every later
    /// index. Empty lists and dictionaries are written as JSON null, not [] or {}.
    /// </summary>
    protected virtual string SerializeToLegacyJson(ISyntheticNodeConfigurationData syntheticNodeConfigurationData)
    {
        JArray legacyJsonArray = new JArray
        {
            // Version
            ToJValue(15L),

            // ScheduleServerUrl
            ToJValue(syntheticNodeConfigurationData.ScheduleServerUrl),

            // LogServerUrl
            ToJValue(syntheticNodeConfigurationData.LogServerUrl),

            // SyntheticLocationId
            ToJValue(syntheticNodeConfigurationData.SyntheticLocationId),

            // SyntheticLocationName
            ToJValue(syntheticNodeConfigurationData.SyntheticLocationName),

            // MonitorTypeBitFlags
            ToJValue((long)syntheticNodeConfigurationData.MonitorTypeBitFlags),

            // SyntheticLocationBitFlags
            ToJValue((int)syntheticNodeConfigurationData.SyntheticLocationBitFlags),

            // ServerTimestampUtc
            ToJValue(syntheticNodeConfigurationData.ServerTimestampUtc),

            // CaptureServerUrl
            ToJValue(syntheticNodeConfigurationData.CaptureServerUrl),

            // Latitude
           ToJValue(syntheticNodeConfigurationData.Latitude),

            // Longitude
            ToJValue(syntheticNodeConfigurationData.Longitude),

            // CoresPerMachine
            ToJValue(syntheticNodeConfigurationData.CoresPerMachine),

            // MonitorSets
            ToJValue(syntheticNodeConfigurationData.MonitorSets),

            // ASN
            ToJValue((syntheticNodeConfigurationData.AsnValue.HasValue ? syntheticNodeConfigurationData.AsnValue.Value : (long?)null)),
            // Synthetic Network Type
            ToJValue((byte)syntheticNodeConfigurationData.SyntheticNetworkType),

            // Application Versions
            ToJValue(syntheticNodeConfigurationData.ListApplicationVersions),

            // ISP Name
            ToJValue(syntheticNodeConfigurationData.IspName),

            // Dictionary Application Type Versions
            ToJValue(syntheticNodeConfigurationData.DictionaryApplicationTypeVersionsConfig),

            // ELK Custom Tags - Unused field, always empty string
            ToJValue(string.Empty),

            // City Name
            ToJValue(syntheticNodeConfigurationData.CityName),

            // Country Name
            ToJValue(syntheticNodeConfigurationData.CountryName),

            // Continent ID
            ToJValue(syntheticNodeConfigurationData.ContinentId)
        };


        // Formatting.None writes a single line with no indentation.
        return legacyJsonArray.ToString(Formatting.None);
    }

    #region Legacy JSON helpers
    /// <summary>
    /// ToBinary keeps the DateTime Kind in the top bits, so the number is not plain ticks or Unix
    /// time. For a Utc value it is Ticks with bit 62 set. Readers must decode it with
    /// DateTime.FromBinary.
    /// </summary>
    private static JValue ToJValue(DateTime dateTime)
    {
        // JSON responses will only contain the Int64 representation of the UTC DateTime (versus the DateTime as a human-readable string)
        return new JValue(dateTime.ToBinary());
    }

    private static JValue ToJValue(long value)
    {
        return new JValue(value);
    }

    private static JValue ToJValue(float? value)
    {
        return new JValue(value);
    }

    private static JValue ToJValue(long? value)
    {
        return new JValue(value);
    }

    private static JValue ToJValue(string value)
    {
        return new JValue(value);
    }

    /// <summary>
    /// Writes [1, {"&lt;key&gt;": value}], where each key is the enum's byte value as a decimal
    /// string. For example, a key whose value is 3 becomes "3".
    /// </summary>
    private static JArray ToJValue(ISyntheticNodeConfigurationApplicationTypeVersionsData appTypeVersionsData)
    {
        JArray dictKeyValues = new JArray
        {
            // SNC Data version constant
            ToJValue(1L),

            // Dictionary-mapped data
            new JObject(appTypeVersionsData.DictionaryVersionTypeConfig
                .Select(kvp_ =>
                    new JProperty(((byte)kvp_.Key).ToString(), kvp_.Value)
                )
            )
        };

        return dictKeyValues;
    }

    /// <summary>
    /// The property name is the enum's numeric byte value, not its member name.
    /// </summary>
    private static JProperty ToJValue(KeyValuePair<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> appTypeVersionsDataEntry)
    {
        string propName = ((byte)appTypeVersionsDataEntry.Key).ToString();

        return new JProperty(propName, ToJValue(appTypeVersionsDataEntry.Value));
    }

    private static JObject ToJValue(IReadOnlyDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> appTypeVersionsConfigTable)
    {
        // Returning null makes the outer array store JSON null, so the field keeps its slot and
        // later indices stay in place.
        if (appTypeVersionsConfigTable is null || !appTypeVersionsConfigTable.Any())
        {
            return null;
        }

        return new JObject(appTypeVersionsConfigTable
            .Select(kvp_ => ToJValue(kvp_)));
    }

    /// <summary>
    /// Each entry is a 9-element array with its own version constant, 2. The ObjectTypeId cast goes
    /// through int?, so a null value stays null.
    /// </summary>
    private static JArray ToJValue(IFeederAssociatedApplicationVersion appVersion)
    {
        return new JArray
            {
                // FAAV data version constant
                ToJValue(2L),

                // ApplicationBuildTypeId
                ToJValue((int)appVersion.ApplicationBuildTypeId),

                // ApplicationConfigurationTypeId
                ToJValue((int)appVersion.ApplicationConfigurationTypeId),

                // ApplicationTypeId
                ToJValue((int)appVersion.ApplicationTypeId),

                // Application Version
                ToJValue(appVersion.ApplicationVersion),

                // ChangeDate
                ToJValue(appVersion.ChangeDate),

                // Id
                ToJValue(appVersion.Id),

                // ObjectId
                ToJValue((long?)appVersion.ObjectId),

                // ObjectTypeId
                ToJValue((long?)(int?)appVersion.ObjectTypeId)
            };
    }

    private static JArray ToJValue(IReadOnlyList<IFeederAssociatedApplicationVersion> appVersions)
    {
        // A null or empty list becomes JSON null at this position.
        if (appVersions is null || !appVersions.Any())
        {
            return null;
        }

        return new JArray(appVersions
            .Select(appVersion => ToJValue(appVersion))
        );
    }

    /// <summary>
    /// Each monitor set is a 5-element array that starts with its own version constant, 2.
    /// </summary>
    private static JArray ToJValue(IFeederSyntheticMonitorSet monitorSet)
    {
        return new JArray
            {
                // SMS data version constant
                ToJValue(2L),

                // GroupNumber
                ToJValue(monitorSet.GroupNumber),

                // MonitorTypeBitFlags
                ToJValue(monitorSet.MonitorTypeBitFlags),

                // JobsPerCore
                ToJValue(monitorSet.JobsPerCore),

                // Flags
                ToJValue((int)monitorSet.Flags)
            };
    }

    private static JArray ToJValue(IReadOnlyList<IFeederSyntheticMonitorSet> monitorSets)
    {
        // A null or empty list becomes JSON null, keeping the MonitorSets slot.
        if (monitorSets is null || !monitorSets.Any())
        {
            return null;
        }

        return new JArray(monitorSets
            .Select(monitorSet => ToJValue(monitorSet)));
    }
    #endregion
    #endregion
}
