/*
 * Holds one queued outbound web call (target, method, headers, body, grouping key and order) plus
 * its retry bookkeeping, and is serialized through both data-contract and protobuf attributes. The
 * static helpers hold the retry and expiry rules so callers can test them without an instance; the
 * instance versions feed in this item's own attempt count and timestamps. A caller records each
 * send with IncrementAttempts, then uses IsReadyForAttempt to space out retries and
 * IsReadyForRemoval to drop items that are too old or have used up their attempts.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MivoRia.Common.Core.Net {
  [DataContract]
  [CPDataContract(AllowProtoBufSerialization = true, AllowByteKeySerialization = false, ProtoContractContext = CPDataContractProtoContractContext.Internal)]
  [ProtoContract]
  public class WebEndpointData : BaseVersionedDataAutoMember, IComparable<WebEndpointData>, ICloneable, IEquatable<WebEndpointData> {
    private const string ClassName = "WebEndpointData";
    #region Members
    /// <summary>
    /// Version number passed to the randomize helpers under RandomizeVersionKey.
    /// </summary>
    public const byte CurrentVersionValue = 1;
    public const string RandomizeVersionKey = "WebEndpointData.Version";
    #endregion //Members
    #region Properties
    [AutoMember]
    [DataMember]
    [ProtoMember(1)]
    public byte CountAttempts { get; set; } = 0;
    [AutoMember]
    [DataMember]
    [ProtoMember(2)]
    public DateTime CreateTimestampUtc { get; set; } = DateTime.MinValue;
    [AutoMember(MonitorDisplayOverride = "GetMonitorContentHeaders")]
    [DataMember]
    [ProtoMember(3)]
    public string Headers {
      get { return _headers; }
      set { ConfigParameter.SetMember(ref _headers, value, 65535, "WebEndpointData.Headers"); }
    }

    [AutoMember]
    [DataMember]
    [ProtoMember(4)]
    public WinHttpMethod HttpMethod { get; set; } = WinHttpMethod.Post;

    [AutoMember]
    [DataMember]
    [ProtoMember(5)]
    public DateTime LastAttemptTimestampUtc { get; set; } = DateTime.MinValue;
    [AutoMember]
    [DataMember]
    [ProtoMember(6)]
    public string MessageKey {
      get { return _messageKey; }
      set { ConfigParameter.SetMember(ref _messageKey, value, 65535, "WebEndpointData.MessageKey"); }
    }
    [AutoMember]
    [DataMember]
    [ProtoMember(7)]
    public long MessageOrder { get; set; } = 0L;
    [AutoMember(MonitorDisplayOverride = "GetMonitorContentPostData")]
    [DataMember]
    [ProtoMember(8)]
    public byte[] PostData { get { return _postData; } set { _postData = value; } }
    [AutoMember]
    [DataMember]
    [ProtoMember(9)]
    public string Url {
      get { return _url; }
      set { ConfigParameter.SetMember(ref _url, value, 65535, "WebEndpointData.Url"); }
    }

    public override bool SerializeUsingProtobuf { get { return true; } }
    public override byte CurrentVersion { get { return CurrentVersionValue; } }
    #endregion //Properties

    #region Internal Properties
    /// <summary>
    /// Not marked as a data or proto member, so it is not carried through serialization.
    /// </summary>
    internal DateTime DequeuedTimestampUtc { get; set; } = DateTime.MinValue;
    #endregion //Internal Properties

    #region Fields
    private string _headers = null;
    private string _messageKey = null;
    private byte[] _postData = null;
    private string _url = null;
    #endregion //Fields

    #region Constructors
    /// <summary>
    /// Stamps the creation time with the current UTC time; the age limit in IsReadyForRemoval
    /// counts from this value.
    /// </summary>
    public WebEndpointData() : this(DateTime.UtcNow) { }

    public WebEndpointData(DateTime createDateUtc) { this.CreateTimestampUtc = createDateUtc; }

    /// <summary>
    /// Copies every stored member; PostData gets a fresh array, so changing the copy's bytes leaves
    /// the source untouched, while an empty source array comes out as null.
    /// </summary>
    public WebEndpointData(WebEndpointData other) {
      this.CountAttempts = other.CountAttempts;
      this.CreateTimestampUtc = other.CreateTimestampUtc;
      this._headers = other._headers;
      this.HttpMethod = other.HttpMethod;
      this.LastAttemptTimestampUtc = other.LastAttemptTimestampUtc;
      this._messageKey = other._messageKey;
      this.MessageOrder = other.MessageOrder;
      {
        int length = other._postData?.Length ?? 0;
        if (0 < length) {
          this._postData = new byte[length];
          Array.Copy(other._postData, this._postData, length);
        }
      }
      this._url = other._url;
    }
    #endregion //Constructors

    #region Static Methods
    /// <summary>
    /// Scales the base wait by the attempt count: 0 or 1 keeps it, 2 doubles it, 3 multiplies it by
    /// four, and any other count, negative ones included, multiplies it by eight. For example, a
    /// base of 30 with 3 attempts gives 120 seconds.
    /// </summary>
    public static int GetMaxWaitForRetrySec(int maxWaitForRetrySecBase, int countPushAttempts) {
      int maxWaitForRetrySec = maxWaitForRetrySecBase;
      switch (countPushAttempts) {
        case 0:
        case 1: { break; }
        case 2: { maxWaitForRetrySec *= 2; break; }
        case 3: { maxWaitForRetrySec *= 4; break; }
        default: { maxWaitForRetrySec *= 8; break; }
      }
      return maxWaitForRetrySec;
    }

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    /// <summary>
    /// DateTime.MinValue means no attempt yet, so the item is ready at once. Otherwise, with a last
    /// attempt at 10:00:00, a base of 30 and 2 attempts, the wait is 60 seconds and the item
    /// becomes ready at 10:01:00.
    /// </summary>
    public static bool IsReadyForAttempt(DateTime utcNow, int maxWaitForRetrySec, DateTime lastAttemptTimestampUtc, int countAttempts) {
      return lastAttemptTimestampUtc.Equals(DateTime.MinValue) || utcNow >= lastAttemptTimestampUtc.AddSeconds(GetMaxWaitForRetrySec(maxWaitForRetrySec, countAttempts));
    }
    #endregion //Static Methods
    #region Overrides
    public override object Clone() { return new WebEndpointData(this); }
    #endregion //Overrides

    #region Methods
    /// <summary>
    /// Orders by MessageKey first, then MessageOrder, then creation time; string.Compare puts a
    /// null key before any non-null key.
    /// </summary>
    public int CompareTo(WebEndpointData other) {
      int rc = string.Compare(this._messageKey, other._messageKey);
      if (0 == rc) {
        rc = this.MessageOrder.CompareTo(other.MessageOrder);
        if (0 == rc) rc = this.CreateTimestampUtc.CompareTo(other.CreateTimestampUtc);
      }
      return rc;
    }
    public bool Equals(WebEndpointData other) { return this.AutoMemberEquals(other); }
    public string GetMonitorContentHeaders() { return _headers?.Replace("\n", "<br/>"); }
    /// <summary>
    /// Formats the byte count with group separators, such as "len=1,234", so the monitor shows the
    /// body size rather than its contents.
    /// </summary>
    public string GetMonitorContentPostData() { return _postData == null ? null : $"len={_postData?.Length ?? 0:n0}"; }
    public bool IsReadyForAttempt(DateTime utcNow, int maxWaitForRetrySec) { return IsReadyForAttempt(utcNow, maxWaitForRetrySec, this.LastAttemptTimestampUtc, this.CountAttempts); }
    /// <summary>
    /// Either limit is enough: an item created more than maxAgeSec ago is removed even with
    /// attempts left, and one with maxPushAttempts or more attempts is removed however new it is.
    /// </summary>
    public bool IsReadyForRemoval(DateTime utcNow, int maxAgeSec, int maxPushAttempts) {
      bool rc = utcNow >= this.CreateTimestampUtc.AddSeconds(maxAgeSec) || maxPushAttempts <= this.CountAttempts;
      return rc;
    }
    /// <summary>
    /// Both values feed IsReadyForAttempt, so recording the timestamp here starts the next wait
    /// window.
    /// </summary>
    public void IncrementAttempts(DateTime utcPushAttemptTimestamp) {
      this.LastAttemptTimestampUtc = utcPushAttemptTimestamp;
      this.CountAttempts++;
    }
    #endregion //Methods
  }
}
