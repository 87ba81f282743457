using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects
{
    // Ids and constants that the feeder, alert and result code of this library compares with
    // stored database ids. Where a general Hawk enum holds the same id, the value is taken from it.

    /// <summary>Trigger operators of an alert group item (AvailableOperatorType numbering; 0 is the default id).</summary>
    public enum AvailableOperator : byte
    {
        None = 0,
        BetweenIncludingEndpoints = (byte)AvailableOperatorType.Between,
        BetweenExcludingEndpoints = 24
    }

    /// <summary>Equality operators of an alert group item, as AvailableOperatorType numbers them.</summary>
    public enum AvailableTriggerOperatorType : byte
    {
        NotEqualTo = (byte)AvailableOperatorType.NotEquals,
        EqualTo = (byte)AvailableOperatorType.Equals
    }

    /// <summary>Threshold severity of an alert group item; Warning is the default (1).</summary>
    public enum AvailableFeederAlertGroupItemSeverity : byte
    {
        Warning = 1
    }

    /// <summary>Data type of an alert group item: 0 is a monitor (test) metric.</summary>
    public enum AvailableDataType : byte
    {
        Monitor = 0
    }

    /// <summary>Dimension type of an alert group item.</summary>
    public enum AvailableDimensionType : ushort
    {
        Tracepoint = 1
    }

    /// <summary>Trigger type of an alert group item; Fixed (0) is the default.</summary>
    public enum AvailableAlertGroupTriggerType : byte
    {
        Fixed = 0
    }

    /// <summary>Partition bits of a machine, laid out as FeederMachine.IsEnabledForPartitionType reads them.</summary>
    [Flags]
    public enum PartitionType : short
    {
        Synthetic = 1 << (int)AvailablePartitionType.Synthetic,
        Real = 1 << (int)AvailablePartitionType.RealUser
    }

    public enum AvailableTestVersion : byte
    {
        Version1 = 1
    }

    /// <summary>1-based test flag numbers (FeederTestFlyweight.HasFlag) after those of AvailableTestFlag.</summary>
    public enum AvailableTestBitFlags : byte
    {
        ContentZoneCountHourly = 61,
        HostCollectionCountHourly = 62
    }

    /// <summary>Marker ids in a content-zone id list: the host is (or is not) part of the site.</summary>
    public enum AvailableContentZoneExceptionHandling
    {
        IncludeTag = -1,
        ExcludeTag = -2
    }

    public enum AvailableMaxLengthValues
    {
        WwwHost = 255
    }

    /// <summary>CERTIFICATE_DATA types: the agent's client certificate and the proxy's root certificate.</summary>
    public enum CertificateDataTypes : byte
    {
        SSLAgentAuthCertificate = 1,
        SSLProxyRootCertificate = 2
    }

    /// <summary>RESTRICTED_IP_ACCESS rows that whitelist collectors of the system itself.</summary>
    public enum RestrictedCollectionAccessType
    {
        Collector = 1
    }

    public enum RestrictedCollectionAccessObject : long
    {
        Mivoria = 1
    }

    public enum RestrictedCollectionStatus
    {
        Accepted = 1
    }

    public static class SynthMinDenominator
    {
        public const int Ten = 10;
    }

    public static class HawkConstant
    {
        public const string RequestHeaderConnectionClose = "Connection: Close";
    }
}
