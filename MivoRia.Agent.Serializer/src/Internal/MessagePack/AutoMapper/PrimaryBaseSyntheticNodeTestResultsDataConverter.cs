/*
 * Rebuilds an IPrimaryBaseSyntheticNodeTestResultsData from a MessagePack map keyed by integers 0
 * through 23. As in the other converters here, a passed destination is reused, otherwise the
 * factory makes one. Each present key is converted by the context mapper and written through the
 * mutable interface. Nested values go back to the mapper: key 14 as a list of triggered alert
 * group items, key 4 as a list of global variable contracts and key 15 as IWifiData. Missing keys
 * leave their properties unchanged, so feeding in an existing entity merges new fields into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
/// Converts serialized synthetic node test results from MessagePack into domain entity.
/// </summary>
public class PrimaryBaseSyntheticNodeTestResultsDataConverter : ITypeConverter<object, IPrimaryBaseSyntheticNodeTestResultsData>
{
    #region Properties

    /// <summary>
    /// Builds the destination when Convert gets null; it is set once, by the constructor.
    /// </summary>
    protected IDtoEntityFactory Factory { get; }

    #endregion Properties

    #region Constructors

    public PrimaryBaseSyntheticNodeTestResultsDataConverter(IDtoEntityFactory factory)
    {
        Factory = factory;
    }

    #endregion Constructors

    #region ITypeConverter<object,IPrimaryBaseSyntheticNodeTestResultsData> Members

    public IPrimaryBaseSyntheticNodeTestResultsData Convert(object src, IPrimaryBaseSyntheticNodeTestResultsData dst, ResolutionContext context)
    {
        // A src of another type throws InvalidCastException; a null src passes the cast and fails
        // at the first lookup.
        var serialized = (IDictionary<int, object>)src;

        // Create new if we weren't supplied one
        dst ??= Factory.Create<IPrimaryBaseSyntheticNodeTestResultsData>();

        // The cast throws if the supplied or created entity lacks
        // IPrimaryBaseSyntheticNodeTestResultsDataMutable.
        var typedDst = (IPrimaryBaseSyntheticNodeTestResultsDataMutable)dst;

        if (serialized.TryGetValue(1, out var actualRuntime))
        {
            // Timestamps under keys 1, 3, 8, 9, 16 and 20 all go through the mapper's DateTime
            // conversion, so how a serialized time becomes a DateTime depends on that mapping.
            typedDst.ActualRuntime = context.Mapper.Map<DateTime>(actualRuntime);
        }

        if (serialized.TryGetValue(17, out var captureDataFlags))
        {
            typedDst.CaptureDataFlags = context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailableSyntheticNodeCaptureDataFlags>(captureDataFlags);
        }

        // Key 14 is mapped to a List<ISyntheticNodeTriggeredAlertGroupItemData>, which the mapper
        // builds from the serialized collection.
        if (serialized.TryGetValue(14, out var dictionaryTriggeredAlertGroupItemsSerialized))
        {
            typedDst.DictionaryTriggeredAlertGroupItems =
                context.Mapper.Map<List<ISyntheticNodeTriggeredAlertGroupItemData>>(dictionaryTriggeredAlertGroupItemsSerialized);
        }

        if (serialized.TryGetValue(2, out var errorMessage))
        {
            typedDst.ErrorMessage = context.Mapper.Map<string>(errorMessage);
        }

        if (serialized.TryGetValue(3, out var expectedRuntime))
        {
            typedDst.ExpectedRuntime = context.Mapper.Map<DateTime>(expectedRuntime);
        }

        if (serialized.TryGetValue(5, out var groupNumber))
        {
            typedDst.GroupNumber = context.Mapper.Map<byte>(groupNumber);
        }

        // Keys 21 and 23 hold ID lists that become a List<short> and a List<int> respectively.
        if (serialized.TryGetValue(21, out var internetServicesUsed))
        {
            typedDst.InternetServicesUsed = context.Mapper.Map<List<short>>(internetServicesUsed);
        }

        if (serialized.TryGetValue(6, out var jsonDataString))
        {
            typedDst.JsonDataString = context.Mapper.Map<string>(jsonDataString);
        }

        if (serialized.TryGetValue(4, out var listGlobalVariablesLightweightSerialized))
        {
            typedDst.ListGlobalVariablesLightweight =
                context.Mapper.Map<List<IGlobalVariableDataContract>>(listGlobalVariablesLightweightSerialized);
        }

        if (serialized.TryGetValue(7, out var monitorVersion))
        {
            typedDst.MonitorVersion = context.Mapper.Map<string>(monitorVersion);
        }

        if (serialized.TryGetValue(19, out var nodeProcessingTimeMSec))
        {
            typedDst.NodeProcessingTimeMSec = context.Mapper.Map<int>(nodeProcessingTimeMSec);
        }

        if (serialized.TryGetValue(8, out var noSqlProcessingTime))
        {
            typedDst.NoSqlProcessingTime = context.Mapper.Map<DateTime>(noSqlProcessingTime);
        }

        if (serialized.TryGetValue(20, out var realTimeProcessingTime))
        {
            typedDst.RealTimeProcessingTime = context.Mapper.Map<DateTime>(realTimeProcessingTime);
        }

        if (serialized.TryGetValue(9, out var reportWindowTime))
        {
            typedDst.ReportWindowTime = context.Mapper.Map<DateTime>(reportWindowTime);
        }

        if (serialized.TryGetValue(18, out var sslCertificateIssuer))
        {
            typedDst.SslCertificateIssuer = context.Mapper.Map<string>(sslCertificateIssuer);
        }

        if (serialized.TryGetValue(16, out var sslCertificateValidTo))
        {
            typedDst.SslCertificateValidTo = context.Mapper.Map<DateTime>(sslCertificateValidTo);
        }

        if (serialized.TryGetValue(23, out var stackMapServicesUsed))
        {
            typedDst.StackMapServicesUsed = context.Mapper.Map<List<int>>(stackMapServicesUsed);
        }

        if (serialized.TryGetValue(10, out var syntheticLocationDestinationId))
        {
            typedDst.SyntheticLocationDestinationId = context.Mapper.Map<int>(syntheticLocationDestinationId);
        }

        if (serialized.TryGetValue(11, out var syntheticLocationId))
        {
            typedDst.SyntheticLocationId = context.Mapper.Map<int>(syntheticLocationId);
        }

        if (serialized.TryGetValue(12, out var syntheticMachineName))
        {
            typedDst.SyntheticMachineName = context.Mapper.Map<string>(syntheticMachineName);
        }

        if (serialized.TryGetValue(13, out var totalTimeMSec))
        {
            typedDst.TotalTimeMSec = context.Mapper.Map<int>(totalTimeMSec);
        }

        if (serialized.TryGetValue(22, out var tracingId))
        {
            typedDst.TracingId = context.Mapper.Map<string>(tracingId);
        }

        // Version, at key 0, is read near the end; {0: 5, 13: 840} yields Version 5 and
        // TotalTimeMSec 840 with nothing else changed.
        if (serialized.TryGetValue(0, out var version))
        {
            typedDst.Version = context.Mapper.Map<byte>(version);
        }

        // Key 15 is a nested map handed back to the mapper as IWifiData.
        if (serialized.TryGetValue(15, out var wifi))
        {
            typedDst.Wifi = context.Mapper.Map<IWifiData>(wifi);
        }

        return dst;
    }

    #endregion ITypeConverter<object,IPrimaryBaseSyntheticNodeTestResultsData> Members
}
