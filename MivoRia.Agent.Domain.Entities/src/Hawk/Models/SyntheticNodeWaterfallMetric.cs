/*
 * Holds the measurements and attributes of one synthetic-node waterfall entry as a plain set of
 * auto-properties with no logic of its own. The class is internal, so other code reaches it
 * through two interfaces: ISyntheticNodeWaterfallMetricMutable reads and writes every value, and
 * ISyntheticNodeWaterfallMetric only reads. Both views are explicit implementations that forward
 * to the same public auto-properties. A value set through the mutable view is therefore visible at
 * once through the read-only view and through the public property. Nothing is validated or
 * defaulted: until a writer sets them, references and lists stay null, numbers stay zero and
 * enumerations hold their zero value.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    /// <summary>
    /// Implementing both interfaces on one object lets a producer fill the metric through the
    /// mutable view and then pass the same instance on as the read-only view.
    /// </summary>
    internal class SyntheticNodeWaterfallMetric : ISyntheticNodeWaterfallMetric, ISyntheticNodeWaterfallMetricMutable
    {
        #region C'Tor

        /// <summary>
        /// The constructor assigns nothing, so every property starts at its type's default and
        /// callers must set what they need after construction.
        /// </summary>
        public SyntheticNodeWaterfallMetric() { }

        #endregion

        #region Properties

        /// <summary>
        /// Holds a reference to a separate base metric object rather than a copy of its values;
        /// assigning through either setter replaces the reference.
        /// </summary>
        public IBaseWaterfallMetric _Base { get; set; }

        /// <summary>
        /// Null until set; nothing in this class resolves or checks the address.
        /// </summary>
        public System.Net.IPAddress Address { get; set; }

        /// <summary>
        /// The timing properties are plain ints with no range check, so negative values and unset
        /// zeros reach readers unchanged.
        /// </summary>
        public int BlockedTimeMSec { get; set; }

        public string BrowserErrorString { get; set; }

        /// <summary>
        /// Stored as a short, so the value must fall between -32768 and 32767.
        /// </summary>
        public short ConnectionIndex { get; set; }

        public int ConnectTimeMSec { get; set; }

        /// <summary>
        /// ContentBytes and ContentBytesDecompressed are independent ints that nothing ties
        /// together, and each can hold at most 2147483647.
        /// </summary>
        public int ContentBytes { get; set; }

        public int ContentBytesDecompressed { get; set; }

        public string ContentType { get; set; }

        public ISyntheticNodeCookieDictionary CookieDictionary { get; set; }

        /// <summary>
        /// CookieDictionary and CookieDictionaryRequest are separate references of different
        /// interface types, so setting one leaves the other untouched.
        /// </summary>
        public ISyntheticNodeCookieDictionaryFlyweight CookieDictionaryRequest { get; set; }

        public ISyntheticNodeCustomTestDataElementContainer CustomDataElements { get; set; }

        public int DnsTimeMSec { get; set; }

        /// <summary>
        /// An enumeration property that is never set holds the enum's zero value, whatever member
        /// that is.
        /// </summary>
        public Enumerations.WinHttpErrorCode ErrorCode { get; set; }

        public Enumerations.AvailableSyntheticNodeTagWaterfallMetricFlags FlagsForSerialization { get; set; }

        /// <summary>
        /// Because HeaderBytes is a short it holds at most 32767; an unchecked cast of 40000 into
        /// it would store -25536.
        /// </summary>
        public short HeaderBytes { get; set; }

        public string HttpRequestHeaders { get; set; }

        /// <summary>
        /// The lists are null until assigned, and the read-only view casts each one to
        /// IReadOnlyList. An assigned list must therefore also implement that interface, as
        /// List&lt;T&gt; does, or reading through that view throws InvalidCastException.
        /// </summary>
        public IList<short> InternetServicesUsed { get; set; }

        public IList<int> ListAssociatedContentZoneIds { get; set; }

        public Enumerations.WinHttpMethod MethodType { get; set; }

        /// <summary>
        /// Typed as the read-only interface, so a metric linked here is exposed only through its
        /// getters, even on the mutable view.
        /// </summary>
        public ISyntheticNodeWaterfallMetric MetricRedirect { get; set; }

        public int ReceiveTimeMSec { get; set; }

        /// <summary>
        /// A byte, so the value must fall between 0 and 255.
        /// </summary>
        public byte RedirectLevel { get; set; }

        public Enumerations.AvailableSyntheticNodeReturnCode ReturnCodeForSerialization { get; set; }

        public int SendTimeMSec { get; set; }

        public int SslTimeMSec { get; set; }

        public IList<int> StackMapServicesUsedForSerialization { get; set; }

        public byte VersionFull { get; set; }

        public int WaitTimeMSec { get; set; }

        public ushort WaterfallIndex { get; set; }

        /// <summary>
        /// Of the three waterfall indexes (each a ushort, 0 to 65535), only this one is nullable,
        /// so null can be told apart from a real 0; the parent index defaults to 0.
        /// </summary>
        public ushort? WaterfallIndexInitiator { get; set; }

        public ushort WaterfallIndexParent { get; set; }

        #endregion

        #region ISyntheticNodeWaterfallMetric

        /// <summary>
        /// Every member below appears twice, once as a get-only explicit implementation for
        /// ISyntheticNodeWaterfallMetric and once as a get/set one for
        /// ISyntheticNodeWaterfallMetricMutable. Both forward to the same public property, so each
        /// member has a single stored value.
        /// </summary>
        IBaseWaterfallMetric ISyntheticNodeWaterfallMetric._Base => _Base;
        IBaseWaterfallMetric ISyntheticNodeWaterfallMetricMutable._Base
        {
            get => _Base;
            set => _Base = value;
        }

        System.Net.IPAddress ISyntheticNodeWaterfallMetric.Address => Address;
        System.Net.IPAddress ISyntheticNodeWaterfallMetricMutable.Address
        {
            get => Address;
            set => Address = value;
        }

        int ISyntheticNodeWaterfallMetric.BlockedTimeMSec => BlockedTimeMSec;
        int ISyntheticNodeWaterfallMetricMutable.BlockedTimeMSec
        {
            get => BlockedTimeMSec;
            set => BlockedTimeMSec = value;
        }

        string ISyntheticNodeWaterfallMetric.BrowserErrorString => BrowserErrorString;
        string ISyntheticNodeWaterfallMetricMutable.BrowserErrorString
        {
            get => BrowserErrorString;
            set => BrowserErrorString = value;
        }

        short ISyntheticNodeWaterfallMetric.ConnectionIndex => ConnectionIndex;
        short ISyntheticNodeWaterfallMetricMutable.ConnectionIndex
        {
            get => ConnectionIndex;
            set => ConnectionIndex = value;
        }

        int ISyntheticNodeWaterfallMetric.ConnectTimeMSec => ConnectTimeMSec;
        int ISyntheticNodeWaterfallMetricMutable.ConnectTimeMSec
        {
            get => ConnectTimeMSec;
            set => ConnectTimeMSec = value;
        }

        int ISyntheticNodeWaterfallMetric.ContentBytes => ContentBytes;
        int ISyntheticNodeWaterfallMetricMutable.ContentBytes
        {
            get => ContentBytes;
            set => ContentBytes = value;
        }

        int ISyntheticNodeWaterfallMetric.ContentBytesDecompressed => ContentBytesDecompressed;
        int ISyntheticNodeWaterfallMetricMutable.ContentBytesDecompressed
        {
            get => ContentBytesDecompressed;
            set => ContentBytesDecompressed = value;
        }

        string ISyntheticNodeWaterfallMetric.ContentType => ContentType;
        string ISyntheticNodeWaterfallMetricMutable.ContentType
        {
            get => ContentType;
            set => ContentType = value;
        }

        ISyntheticNodeCookieDictionary ISyntheticNodeWaterfallMetric.CookieDictionary => CookieDictionary;
        ISyntheticNodeCookieDictionary ISyntheticNodeWaterfallMetricMutable.CookieDictionary
        {
            get => CookieDictionary;
            set => CookieDictionary = value;
        }

        ISyntheticNodeCookieDictionaryFlyweight ISyntheticNodeWaterfallMetric.CookieDictionaryRequest => CookieDictionaryRequest;
        ISyntheticNodeCookieDictionaryFlyweight ISyntheticNodeWaterfallMetricMutable.CookieDictionaryRequest
        {
            get => CookieDictionaryRequest;
            set => CookieDictionaryRequest = value;
        }

        ISyntheticNodeCustomTestDataElementContainer ISyntheticNodeWaterfallMetric.CustomDataElements => CustomDataElements;
        ISyntheticNodeCustomTestDataElementContainer ISyntheticNodeWaterfallMetricMutable.CustomDataElements
        {
            get => CustomDataElements;
            set => CustomDataElements = value;
        }

        int ISyntheticNodeWaterfallMetric.DnsTimeMSec => DnsTimeMSec;
        int ISyntheticNodeWaterfallMetricMutable.DnsTimeMSec
        {
            get => DnsTimeMSec;
            set => DnsTimeMSec = value;
        }

        Enumerations.WinHttpErrorCode ISyntheticNodeWaterfallMetric.ErrorCode => ErrorCode;
        Enumerations.WinHttpErrorCode ISyntheticNodeWaterfallMetricMutable.ErrorCode
        {
            get => ErrorCode;
            set => ErrorCode = value;
        }

        Enumerations.AvailableSyntheticNodeTagWaterfallMetricFlags ISyntheticNodeWaterfallMetric.FlagsForSerialization => FlagsForSerialization;
        Enumerations.AvailableSyntheticNodeTagWaterfallMetricFlags ISyntheticNodeWaterfallMetricMutable.FlagsForSerialization
        {
            get => FlagsForSerialization;
            set => FlagsForSerialization = value;
        }

        short ISyntheticNodeWaterfallMetric.HeaderBytes => HeaderBytes;
        short ISyntheticNodeWaterfallMetricMutable.HeaderBytes
        {
            get => HeaderBytes;
            set => HeaderBytes = value;
        }

        string ISyntheticNodeWaterfallMetric.HttpRequestHeaders => HttpRequestHeaders;
        string ISyntheticNodeWaterfallMetricMutable.HttpRequestHeaders
        {
            get => HttpRequestHeaders;
            set => HttpRequestHeaders = value;
        }

        /// <summary>
        /// The explicit cast returns the same list object, so later edits made through the mutable
        /// view show up here. A null list casts to null, but a non-null list that does not
        /// implement IReadOnlyList&lt;short&gt; makes this getter throw InvalidCastException.
        /// </summary>
        IReadOnlyList<short> ISyntheticNodeWaterfallMetric.InternetServicesUsed => (IReadOnlyList<short>)InternetServicesUsed;
        /// <summary>
        /// The mutable view returns and accepts the IList itself, so callers may add or remove
        /// items in place.
        /// </summary>
        IList<short> ISyntheticNodeWaterfallMetricMutable.InternetServicesUsed
        {
            get => InternetServicesUsed;
            set => InternetServicesUsed = value;
        }

        IReadOnlyList<int> ISyntheticNodeWaterfallMetric.ListAssociatedContentZoneIds => (IReadOnlyList<int>)ListAssociatedContentZoneIds;
        IList<int> ISyntheticNodeWaterfallMetricMutable.ListAssociatedContentZoneIds
        {
            get => ListAssociatedContentZoneIds;
            set => ListAssociatedContentZoneIds = value;
        }

        Enumerations.WinHttpMethod ISyntheticNodeWaterfallMetric.MethodType => MethodType;
        Enumerations.WinHttpMethod ISyntheticNodeWaterfallMetricMutable.MethodType
        {
            get => MethodType;
            set => MethodType = value;
        }

        /// <summary>
        /// Returns the stored reference unchanged; the linked metric is not copied.
        /// </summary>
        ISyntheticNodeWaterfallMetric ISyntheticNodeWaterfallMetric.MetricRedirect => MetricRedirect;
        ISyntheticNodeWaterfallMetric ISyntheticNodeWaterfallMetricMutable.MetricRedirect
        {
            get => MetricRedirect;
            set => MetricRedirect = value;
        }

        int ISyntheticNodeWaterfallMetric.ReceiveTimeMSec => ReceiveTimeMSec;
        int ISyntheticNodeWaterfallMetricMutable.ReceiveTimeMSec
        {
            get => ReceiveTimeMSec;
            set => ReceiveTimeMSec = value;
        }

        byte ISyntheticNodeWaterfallMetric.RedirectLevel => RedirectLevel;
        byte ISyntheticNodeWaterfallMetricMutable.RedirectLevel
        {
            get => RedirectLevel;
            set => RedirectLevel = value;
        }

        Enumerations.AvailableSyntheticNodeReturnCode ISyntheticNodeWaterfallMetric.ReturnCodeForSerialization => ReturnCodeForSerialization;
        Enumerations.AvailableSyntheticNodeReturnCode ISyntheticNodeWaterfallMetricMutable.ReturnCodeForSerialization
        {
            get => ReturnCodeForSerialization;
            set => ReturnCodeForSerialization = value;
        }

        int ISyntheticNodeWaterfallMetric.SendTimeMSec => SendTimeMSec;
        int ISyntheticNodeWaterfallMetricMutable.SendTimeMSec
        {
            get => SendTimeMSec;
            set => SendTimeMSec = value;
        }

        int ISyntheticNodeWaterfallMetric.SslTimeMSec => SslTimeMSec;
        int ISyntheticNodeWaterfallMetricMutable.SslTimeMSec
        {
            get => SslTimeMSec;
            set => SslTimeMSec = value;
        }

        /// <summary>
        /// The same cast rule as InternetServicesUsed applies: a List&lt;int&gt; works, while an
        /// IList&lt;int&gt; that lacks IReadOnlyList&lt;int&gt; throws here.
        /// </summary>
        IReadOnlyList<int> ISyntheticNodeWaterfallMetric.StackMapServicesUsedForSerialization => (IReadOnlyList<int>)StackMapServicesUsedForSerialization;
        IList<int> ISyntheticNodeWaterfallMetricMutable.StackMapServicesUsedForSerialization
        {
            get => StackMapServicesUsedForSerialization;
            set => StackMapServicesUsedForSerialization = value;
        }

        byte ISyntheticNodeWaterfallMetric.VersionFull => VersionFull;
        byte ISyntheticNodeWaterfallMetricMutable.VersionFull
        {
            get => VersionFull;
            set => VersionFull = value;
        }

        int ISyntheticNodeWaterfallMetric.WaitTimeMSec => WaitTimeMSec;
        int ISyntheticNodeWaterfallMetricMutable.WaitTimeMSec
        {
            get => WaitTimeMSec;
            set => WaitTimeMSec = value;
        }

        ushort ISyntheticNodeWaterfallMetric.WaterfallIndex => WaterfallIndex;
        ushort ISyntheticNodeWaterfallMetricMutable.WaterfallIndex
        {
            get => WaterfallIndex;
            set => WaterfallIndex = value;
        }

        /// <summary>
        /// The nullable value passes through as-is, so readers must handle null.
        /// </summary>
        ushort? ISyntheticNodeWaterfallMetric.WaterfallIndexInitiator => WaterfallIndexInitiator;
        ushort? ISyntheticNodeWaterfallMetricMutable.WaterfallIndexInitiator
        {
            get => WaterfallIndexInitiator;
            set => WaterfallIndexInitiator = value;
        }

        ushort ISyntheticNodeWaterfallMetric.WaterfallIndexParent => WaterfallIndexParent;
        ushort ISyntheticNodeWaterfallMetricMutable.WaterfallIndexParent
        {
            get => WaterfallIndexParent;
            set => WaterfallIndexParent = value;
        }

        #endregion
    }
}
