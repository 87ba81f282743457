/*
 * Holds one web product's share of a measured page load. It keeps the product, product-type and
 * provider ids, a request count, and five optional millisecond timings: dns, connect, ssl, wait
 * and load. Records are built from a JSON dictionary, from a zone record under a single special
 * id, by copy, or with random values. They are written to a binary stream in a fixed field order
 * and to JSON under short keys. Aggregate sums counts and timings across records, and the report
 * methods turn those sums into raw totals or per-request averages. Dimension lookups answer for
 * the three ids and pass every other dimension to Parent.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.Common;
using MivoRia.Hawk.Common.Interfaces.CompiledEntityFramework;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjectsEF.Q_User;
using MivoRia.Hawk.Common.Interfaces.DataObjectsEF.Report.Properties;
using MivoRia.Hawk.Common.Interfaces.Feeder;
using ProtoBuf;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser {
  #region GlimpseWebProductRecord Class

  /// <summary>
  /// Defines this <see langword="class" />.
  /// </summary>
  [DebuggerDisplay("Count={RequestCounter}")]
  public class GlimpseWebProductRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebProductRecord>, IEquatable<GlimpseWebProductRecord>, IInvalidInput, IJsonReaderWriter, IKey, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered {
    #region Class Members

    /// <summary>
    /// Defines <see langword="const" /> <see cref="byte" /><c>CurrentVersionValue</c>.
    /// </summary>
    public const byte CurrentVersionValue = 1;

    /// <summary>
    /// Defines <see langword="const" /> of <see cref="string" /> <c>ClassName</c>.
    /// </summary>
    public const string ClassName = "GlimpseWebProductRecord";

    #region Randomize Parameters

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public static readonly RandomizeParameter RandomizeProductId = new RandomizeParameter(RandomizeProductIdKey, 1, 300);

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public static readonly RandomizeParameter RandomizeProductType = new RandomizeParameter(RandomizeProductTypeKey, 1, 10);

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public static readonly RandomizeParameter RandomizeProviderId = new RandomizeParameter(RandomizeProviderIdKey, 1, 200);

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 2000);

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 2000);

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    private static readonly RandomizeParameter RandomizeHasSslTimeMSec = new RandomizeParameter(RandomizeHasSslTimeMSecKey, 0, 0, 0, 1);

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    private static readonly RandomizeParameter RandomizeLoadTimeMSec = new RandomizeParameter(RandomizeLoadTimeMSecKey, 1, 2000);

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    private static readonly RandomizeParameter RandomizeRequestCounter = new RandomizeParameter(RandomizeRequestCounterKey, 1, 10);

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 1, 2000);

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 1, 2000);

    #endregion

    #region Randomize Keys

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeVersionKey = ClassName + ".Version";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeHasSslTimeMSecKey = ClassName + ".HasSslTimeMSec";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeLoadTimeMSecKey = ClassName + ".LoadTimeMec";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeProductIdKey = ClassName + ".ProductId";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeProductTypeKey = ClassName + ".ProductType";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeProviderIdKey = ClassName + ".ProviderId";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeRequestCounterKey = ClassName + ".RequestCounter";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeSslTimeMSecKey = ClassName + ".SslTimeMSec";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";

    #endregion

    #region Json Key

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string JsonKeyDnsTime = "dn";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string JsonKeyConnectTime = "fc";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string JsonKeyRequestCounter = "n";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string JsonKeyLoadTime = "ld";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string JsonKeySslTime = "ssl";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string JsonKeyWaitTime = "wt";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string JsonKeyProductId = "pdi";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string JsonKeyProductType = "pt";

    /// <summary>
    /// Defines this <see langword="field" />.
    /// </summary>
    public const string JsonKeyProviderId = "pvi";

    #endregion

    #region Reserved Values

    /// <summary>
    /// Defines <see langword="const" /> <see cref="int" /><c>ReservedOtherId</c>.
    /// </summary>
    public const int ReservedOtherId = 0;

    /// <summary>
    /// Defines <see langword="const" /> of <see cref="string" /> <c>ReservedOtherName</c>.
    /// </summary>
    public const string ReservedOtherName = "Other";

    /// <summary>
    /// Defines <see langword="const" /> of <see cref="string" /> <c>ReservedOtherTypeName</c>.
    /// </summary>
    public const string ReservedOtherTypeName = "Unlisted";

    /// <summary>
    /// Defines <see langword="const" /> <see cref="int" /><c>ReservedSelfId</c>.
    /// </summary>
    public const int ReservedSelfId = -2;

    /// <summary>
    /// Defines <see langword="const" /> of <see cref="string" /> <c>ReservedSelfName</c>.
    /// </summary>
    public const string ReservedSelfName = "Self";

    /// <summary>
    /// Defines <see langword="const" /> of <see cref="string" /> <c>ReservedSelfTypeName</c>.
    /// </summary>
    public const string ReservedSelfTypeName = "Unlisted";

    /// <summary>
    /// Defines <see langword="const" /> <see cref="int" /><c>ReservedThirdPartyId</c>.
    /// </summary>
    public const int ReservedThirdPartyId = -3;

    /// <summary>
    /// Defines <see langword="const" /> of <see cref="string" /> <c>ReservedThirdPartyName</c>.
    /// </summary>
    public const string ReservedThirdPartyName = "ThirdParty";

    /// <summary>
    /// Defines <see langword="const" /> of <see cref="string" /> <c>ReservedThirdPartyTypeName</c>.
    /// </summary>
    public const string ReservedThirdPartyTypeName = "Unlisted";

    #endregion

    /// <summary>
    /// Holds value for <see cref="ConnectTimeMSec" />.
    /// </summary>
    private int? _connectTimeMSec;

    /// <summary>
    /// Holds value for <see cref="DnsTimeMSec" />.
    /// </summary>
    private int? _dnsTimeMSec;

    /// <summary>
    /// Holds value for <see cref="LoadTimeMSec" />.
    /// </summary>
    private int? _loadTimeMSec;

    /// <summary>
    /// Holds value for <see cref="ProductId" />.
    /// </summary>
    private int _productId;

    /// <summary>
    /// Holds value for <see cref="ProductType" />.
    /// </summary>
    private int _productType;

    /// <summary>
    /// Holds value for <see cref="ProviderId" />.
    /// </summary>
    private int _providerId;

    /// <summary>
    /// Holds value for <see cref="RequestCounter" />.
    /// </summary>
    private ushort _requestCounter;

    /// <summary>
    /// Holds value for <see cref="SslTimeMSec" />.
    /// </summary>
    private int? _sslTimeMSec;

    /// <summary>
    /// Holds value for <see cref="WaitTimeMSec" />.
    /// </summary>
    private int? _waitTimeMSec;

    /// <summary>
    /// Holds value for <see cref="Parent" />.
    /// </summary>
    private GlimpseDetailsRecord _parent;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="GlimpseWebProductRecord" /> class.
    /// </summary>
    public GlimpseWebProductRecord() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="GlimpseWebProductRecord" /> class.
    /// </summary>
    /// <param name="copyFrom">The copy from<see cref="GlimpseWebProductRecord" /></param>
    public GlimpseWebProductRecord(GlimpseWebProductRecord copyFrom) : base(copyFrom) {
      // The base constructor handles the base state first. Only the ids, the raw counter and the
      // five timings are copied here. Parent, HasInvalidInput and InvalidDataLabel are not copied,
      // so a copy answers no parent dimensions until Parent is set again.
      _productId = copyFrom._productId;
      _productType = copyFrom._productType;
      _providerId = copyFrom._providerId;
      _requestCounter = copyFrom._requestCounter;
      _dnsTimeMSec = copyFrom._dnsTimeMSec;
      _connectTimeMSec = copyFrom._connectTimeMSec;
      _sslTimeMSec = copyFrom._sslTimeMSec;
      _waitTimeMSec = copyFrom._waitTimeMSec;
      _loadTimeMSec = copyFrom._loadTimeMSec;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GlimpseWebProductRecord" /> class.
    /// </summary>
    /// <param name="dictionary">The dictionady<see cref="IDictionary{string, JsonObject}" /></param>
    /// <param name="product">The product<see cref="FeederGlimpseProviderProduct" /></param>
    public GlimpseWebProductRecord(IDictionary<string, JsonObject> dictionary, FeederGlimpseProviderProduct product) : this(dictionary) {
      // The chained constructor has already read the counter and timings from the dictionary. The
      // ids are then taken from the feeder product, and any id keys in the dictionary are ignored.
      // Note that the product type is filled from ProviderTypeId.
      _productId = product.Id;
      _providerId = product.ProviderId;
      _productType = product.ProviderTypeId;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GlimpseWebProductRecord" /> class.
    /// </summary>
    /// <param name="dictionary">The dictionady<see cref="IDictionary{string, JsonObject}" /></param>
    public GlimpseWebProductRecord(IDictionary<string, JsonObject> dictionary) {
      // ReadDictionary reads only the counter and the timings. The three ids stay 0 unless a
      // caller or the overloaded constructor sets them afterwards.
      ReadDictionary(dictionary);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GlimpseWebProductRecord" /> class.
    /// </summary>
    /// <param name="copyFrom">The copyFrom<see cref="GlimpseWebZoneRecord" /></param>
    /// <param name="specialId">The specialId<see cref="int" /></param>
    public GlimpseWebProductRecord(GlimpseWebZoneRecord copyFrom, int specialId) : this(specialId) {
      // The chained constructor first sets all three ids to specialId. For example, -3 yields
      // product, type and provider ids of -3. The zone record's count and timings are then copied
      // as they are, with no validation.
      _requestCounter = copyFrom.RequestCounter;
      _dnsTimeMSec = copyFrom.DnsTimeMSec;
      _connectTimeMSec = copyFrom.ConnectTimeMSec;
      _sslTimeMSec = copyFrom.SslTimeMSec;
      _waitTimeMSec = copyFrom.WaitTimeMSec;
      _loadTimeMSec = copyFrom.LoadTimeMSec;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GlimpseWebProductRecord" /> class.
    /// </summary>
    /// <param name="specialId">The specialId<see cref="int" /></param>
    public GlimpseWebProductRecord(int specialId) {
      // The same value goes into all three ids, so a record made here carries a single marker in
      // every id dimension rather than a real product.
      _productId = specialId;
      _productType = specialId;
      _providerId = specialId;
    }

    #endregion

    #region Getters

    /// <summary>
    /// Defines <see langword="public" /> <see langword="static" /> <see langword="method" />.
    /// </summary>
    /// <param name="version">The version<see cref="byte" /></param>
    /// <param name="parameters">The parameters</param>
    /// <returns>The <see cref="IDictionary{string, RandomizeParameter}" /></returns>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
      // Passes the requested version, this class's CurrentVersionValue and RandomizeVersionKey to
      // the shared RandomizeUtility helper, which builds the returned dictionary.
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    #endregion

    #region Instance Members

    /// <summary>
    /// The Aggregate.
    /// </summary>
    /// <param name="other">The other<see cref="GlimpseWebProductRecord" /></param>
    public void Aggregate(GlimpseWebProductRecord other) {
      // The sum is cast back to ushort, so it wraps past 65535. For example, 60000 + 10000 stores
      // 4464. The ids are not touched, so merging a record of another product keeps this record's
      // ids.
      _requestCounter = (ushort)(_requestCounter + other._requestCounter);
      // For each timing, a missing value on the other record leaves this one unchanged, and a
      // missing value here counts as 0. For example, null + 120 gives 120, and 50 + null stays 50.
      if (other._dnsTimeMSec.HasValue) {
        _dnsTimeMSec = _dnsTimeMSec.GetValueOrDefault() + other._dnsTimeMSec.Value;
      }
      if (other._connectTimeMSec.HasValue) {
        _connectTimeMSec = _connectTimeMSec.GetValueOrDefault() + other._connectTimeMSec.Value;
      }
      if (other._sslTimeMSec.HasValue) {
        _sslTimeMSec = _sslTimeMSec.GetValueOrDefault() + other._sslTimeMSec.Value;
      }
      if (other._waitTimeMSec.HasValue) {
        _waitTimeMSec = _waitTimeMSec.GetValueOrDefault() + other._waitTimeMSec.Value;
      }
      if (other._loadTimeMSec.HasValue) {
        _loadTimeMSec = _loadTimeMSec.GetValueOrDefault() + other._loadTimeMSec.Value;
      }
    }

    /// <summary>
    /// The CompareTo.
    /// </summary>
    /// <param name="other">The other<see cref="GlimpseWebProductRecord" /></param>
    /// <returns>The <see cref="int" /></returns>
    public int CompareTo(GlimpseWebProductRecord other) {
      // Orders by the raw request count only. A stored 0 sorts below 1, even though RequestCounter
      // reports both as 1. Records with equal counts compare as 0 whatever their ids or timings.
      return _requestCounter.CompareTo(other._requestCounter);
    }

    /// <summary>
    /// The Write.
    /// </summary>
    /// <param name="writer">The writer<see cref="BinaryWriter" /></param>
    public override void Write(BinaryWriter writer) {
      // Field order here must match Read exactly: base data, the three int ids, the ushort
      // counter, then the nullable timings in dns, connect, ssl, wait, load order, then the
      // end-of-record marker. Reordering or inserting a field makes data written earlier
      // unreadable.
      base.Write(writer);
      writer.Write(_productId);
      writer.Write(_productType);
      writer.Write(_providerId);
      writer.Write(_requestCounter);
      BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _loadTimeMSec);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// The Write.
    /// </summary>
    /// <param name="writer">The writer<see cref="JsonObject" /></param>
    public void Write(out JsonObject writer) {
      // Ids are always written. The counter and timings are written only when they carry
      // information, which keeps the JSON short.
      IDictionary<string, JsonObject> d = new Dictionary<string, JsonObject>();
      d[JsonKeyProductId] = new JsonObject(_productId);
      d[JsonKeyProductType] = new JsonObject(_productType);
      d[JsonKeyProviderId] = new JsonObject(_providerId);
      // A zero counter is left out. When read back, a missing "n" key leaves the counter
      // unchanged, which is 0 on a fresh record, and RequestCounter then reports 1.
      if (_requestCounter > 0) {
        d[JsonKeyRequestCounter] = new JsonObject(_requestCounter);
      }
      if (_dnsTimeMSec.HasValue) {
        d[JsonKeyDnsTime] = new JsonObject(_dnsTimeMSec.Value);
      }
      if (_connectTimeMSec.HasValue) {
        d[JsonKeyConnectTime] = new JsonObject(_connectTimeMSec.Value);
      }
      if (_sslTimeMSec.HasValue) {
        d[JsonKeySslTime] = new JsonObject(_sslTimeMSec.Value);
      }
      if (_waitTimeMSec.HasValue) {
        d[JsonKeyWaitTime] = new JsonObject(_waitTimeMSec.Value);
      }
      if (_loadTimeMSec.HasValue) {
        d[JsonKeyLoadTime] = new JsonObject(_loadTimeMSec.Value);
      }
      // The finished dictionary is wrapped as the single JSON object handed back through the out
      // parameter.
      writer = new JsonObject(d);
    }

    /// <summary>
    /// The Read.
    /// </summary>
    /// <param name="reader">The reader<see cref="BinaryReader" /></param>
    public override void Read(BinaryReader reader) {
      // Mirrors Write field for field. Any change to one method must be made in the other in the
      // same position.
      base.Read(reader);
      _productId = reader.ReadInt32();
      _productType = reader.ReadInt32();
      _providerId = reader.ReadInt32();
      _requestCounter = reader.ReadUInt16();
      // Each ReadNullable fills the backing field directly through its out parameter, consuming
      // exactly what WriteNullable produced for that field.
      BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _loadTimeMSec);
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    /// <summary>
    /// The Read.
    /// </summary>
    /// <param name="reader">The reader<see cref="JsonObject" /></param>
    public void Read(JsonObject reader) {
      // Unlike the dictionary constructor, this overload also reads the ids. An id key that is
      // absent leaves the current id in place rather than resetting it to 0.
      IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
      JsonObject value;
      if (dictionary.TryGetValue(JsonKeyProductId, out value)) {
        _productId = (int)value.IntegerObject;
      }
      if (dictionary.TryGetValue(JsonKeyProductType, out value)) {
        _productType = (int)value.IntegerObject;
      }
      if (dictionary.TryGetValue(JsonKeyProviderId, out value)) {
        _providerId = (int)value.IntegerObject;
      }
      // Counter and timings go through the same validation path the dictionary constructors use,
      // so both entry points accept the same input.
      ReadDictionary(dictionary);

      return;
    }

    /// <summary>
    /// The ReadDictionary.
    /// </summary>
    /// <param name="dictionary">The dictionary<see cref="IDictionary{string, JsonObject}" /></param>
    private void ReadDictionary(IDictionary<string, JsonObject> dictionary) {
      // The counter must be read before any timing, because the timing validators receive the
      // request total taken just after it.
      JsonObject value;
      if (dictionary.TryGetValue(JsonKeyRequestCounter, out value)) {
        _requestCounter = GlimpseDetailsRecord.ValidateUShort(value, "request-counter", this);
      }
      // Taken through RequestCounter, so a missing or zero counter gives a total of 1. For
      // example, "n": 4 passes 4, and no "n" key passes 1.
      int totalRequest = RequestCounter;
      if (dictionary.TryGetValue(JsonKeyDnsTime, out value)) {
        // The value, a label, this record and the request total go to the shared validator in
        // GlimpseDetailsRecord, which decides what is accepted and what is stored.
        _dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(value, "dns", this, totalRequest);
      }
      if (dictionary.TryGetValue(JsonKeyConnectTime, out value)) {
        _connectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(value, "connect", this, totalRequest);
      }
      if (dictionary.TryGetValue(JsonKeySslTime, out value)) {
        // The label used for ssl is the JSON key constant itself, while the other timings use
        // plain words.
        _sslTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(value, JsonKeySslTime, this, totalRequest);
      }
      if (dictionary.TryGetValue(JsonKeyWaitTime, out value)) {
        _waitTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(value, "wait", this, totalRequest);
      }
      if (dictionary.TryGetValue(JsonKeyLoadTime, out value)) {
        _loadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(value, "load", this, totalRequest);
      }
    }

    /// <summary>
    /// The Randomize.
    /// </summary>
    /// <param name="parameters">The parameters</param>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
      // Clear runs first, so the ssl timing is null whenever its random switch is off, and the
      // invalid-input flag starts false.
      Clear();
      // The version, ids, counter and timings are drawn through RandomizeUtility using the
      // caller's parameters and this class's static defaults. With the defaults, for instance,
      // product ids fall in 1–300 and timings in 1–2000.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _productId = RandomizeUtility.RandomInt(parameters, RandomizeProductId);
      _productType = RandomizeUtility.RandomInt(parameters, RandomizeProductType);
      _providerId = RandomizeUtility.RandomInt(parameters, RandomizeProviderId);

      _requestCounter = RandomizeUtility.RandomUShort(parameters, RandomizeRequestCounter);
      _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
      // A draw of zero or less is stored as null, so a range that allows 0 yields a missing timing
      // rather than a zero one. A null value fails the <= test and is left alone.
      if (_connectTimeMSec <= 0) {
        _connectTimeMSec = null;
      }
      _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
      if (_dnsTimeMSec <= 0) {
        _dnsTimeMSec = null;
      }
      // The ssl timing is drawn only when the random boolean is true, which mimics requests with
      // no secure handshake.
      if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslTimeMSec)) {
        _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
        if (_sslTimeMSec <= 0) {
          _sslTimeMSec = null;
        }
      }
      _loadTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLoadTimeMSec);
      if (_loadTimeMSec <= 0) {
        _loadTimeMSec = null;
      }
      _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
      if (_waitTimeMSec <= 0) {
        _waitTimeMSec = null;
      }
    }

    /// <summary>
    /// The Clear.
    /// </summary>
    private void Clear() {
      // Resets the invalid-input flag, ids, counter and timings. InvalidDataLabel and Parent are
      // left as they were.
      HasInvalidInput = false;
      _productId = 0;
      _productType = 0;
      _providerId = 0;
      _requestCounter = 0;
      _dnsTimeMSec = null;
      _connectTimeMSec = null;
      _sslTimeMSec = null;
      _waitTimeMSec = null;
      _loadTimeMSec = null;
    }

    #endregion

    #region IEquatable<GlimpseWebProductRecord> Interface Members

    /// <summary>
    /// The Equals.
    /// </summary>
    /// <param name="other">The other<see cref="GlimpseWebProductRecord" /></param>
    /// <returns>The <see cref="bool" /></returns>
    public bool Equals(GlimpseWebProductRecord other) {
      // Compares base data, ids and the five timings. The request counter is not compared, so
      // records that differ only in count are equal here while CompareTo orders them apart.
      return base.Equals(other) && _productId.Equals(other._productId) && _productType.Equals(other._productType) && _providerId.Equals(other._providerId) && ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec) && ObjectUtility.Equals(_connectTimeMSec, other._connectTimeMSec) && ObjectUtility.Equals(_sslTimeMSec, other._sslTimeMSec) && ObjectUtility.Equals(_waitTimeMSec, other._waitTimeMSec) && ObjectUtility.Equals(_loadTimeMSec, other._loadTimeMSec);
    }

    #endregion

    #region IMonitor Implementation

    /// <summary>
    /// The GetMonitorHeader.
    /// </summary>
    /// <param name="format">The format<see cref="MonitorFormat" /></param>
    /// <returns>The <see cref="string" /></returns>
    public override string GetMonitorHeader(MonitorFormat format) {
      // The format argument is not used. Header cells must stay in the same order as the cells in
      // GetMonitorContent, or the columns will not line up.
      HtmlWriter writer = new HtmlWriter();
      writer.Table().Tr()
        .Th("Product-Id")
        .Th("Product-Type")
        .Th("Provider-Id")
        .Th("Request-Counter")
        .Th("Dns<br/>Time (msec)")
        .Th("Connect<br/>Time (msec)")
        .Th("SSL<br/>Time (msec)")
        .Th("Wait<br/>Time (msec)")
        .Th("Load<br/>Time (msec)")
        .TrEnd();
      return writer.ToString();
    }

    /// <summary>
    /// The GetMonitorContent.
    /// </summary>
    /// <param name="format">The format<see cref="MonitorFormat" /></param>
    /// <returns>The <see cref="string" /></returns>
    public override string GetMonitorContent(MonitorFormat format) {
      // Writes the raw counter, not the floored RequestCounter. How a null timing appears in the
      // cell is left to HtmlWriter.Td.
      HtmlWriter writer = new HtmlWriter();
      writer.Tr()
        .Td(_productId)
        .Td(_productType)
        .Td(_providerId)
        .Td(_requestCounter)
        .Td(_dnsTimeMSec)
        .Td(_connectTimeMSec)
        .Td(_sslTimeMSec)
        .Td(_waitTimeMSec)
        .Td(_loadTimeMSec)
        .TrEnd();
      return writer.ToString();
    }

    /// <summary>
    /// The Clone.
    /// </summary>
    /// <returns>The <see cref="object" /></returns>
    public object Clone() {
      // Goes through the copy constructor, so the clone has no Parent.
      return new GlimpseWebProductRecord(this);
    }

    #endregion

    /// <summary>
    /// Each metric maps to a value passed to the shared aggregator. The SelfDetails averages divide
    /// by RequestCounter, which is at least 1. For example, connect 600 over 3 requests passes
    /// 200.0. The WebProduct variants pass the raw sum. A null timing divides to null and is passed
    /// on as null. A metric not listed returns false without aggregating.
    /// </summary>
    public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData) {
      bool retVal = false;
      switch (metricType) {
        // Dividing an int? by double lifts the operation, so the result is a double? that is null
        // when the timing is null, not zero.
        case AvailablePartitionTestReportMetricType.SelfDetailsProductConnectTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec / (double)RequestCounter, helperData); break;
        case AvailablePartitionTestReportMetricType.WebProductConnectTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec, helperData); break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductDnsTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec / (double)RequestCounter, helperData); break;
        case AvailablePartitionTestReportMetricType.WebProductDnsTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData); break;
        // FullConnectTimeMSec is connect plus ssl. It is null only when both are null.
        case AvailablePartitionTestReportMetricType.SelfDetailsProductFullConnectTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, FullConnectTimeMSec / (double)RequestCounter, helperData); break;
        case AvailablePartitionTestReportMetricType.WebProductFullConnectTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, FullConnectTimeMSec, helperData); break;
        // Each record adds one hit whatever its counter, so the hit count measures records rather
        // than requests.
        case AvailablePartitionTestReportMetricType.SelfDetailsProductHitCount: retVal = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData); break;
        // The raw counter is used, so a record whose stored count is 0 adds 0 requests even though
        // its averages were divided by 1.
        case AvailablePartitionTestReportMetricType.SelfDetailsProductRequestCount: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)_requestCounter, helperData); break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductLoadTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec / (double)RequestCounter, helperData); break;
        case AvailablePartitionTestReportMetricType.WebProductLoadTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec, helperData); break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductSslTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec / (double)RequestCounter, helperData); break;
        case AvailablePartitionTestReportMetricType.WebProductSslTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData); break;
        // ResponseTimeMSec is never null. A record with no timings contributes 0 here instead of
        // being skipped.
        case AvailablePartitionTestReportMetricType.SelfDetailsProductTotalResponseTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, ResponseTimeMSec / (double)RequestCounter, helperData); break;
        case AvailablePartitionTestReportMetricType.WebProductTotalResponseTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, ResponseTimeMSec, helperData); break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductWaitTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec / (double)RequestCounter, helperData); break;
        case AvailablePartitionTestReportMetricType.WebProductWaitTimeAverage: retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec, helperData); break;
      }
      return retVal;
    }

    /// <summary>
    /// Uses the same metric-to-value mapping as AggregateMeasurement but returns the value instead
    /// of aggregating it. helperData is not used. The two switches must stay in step, and a metric
    /// not listed returns null.
    /// </summary>
    public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData) {
      double? retVal = null;
      switch (metricType) {
        case AvailablePartitionTestReportMetricType.SelfDetailsProductConnectTimeAverage: retVal = _connectTimeMSec / (double)RequestCounter; break;
        case AvailablePartitionTestReportMetricType.WebProductConnectTimeAverage: retVal = _connectTimeMSec; break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductDnsTimeAverage: retVal = _dnsTimeMSec / (double)RequestCounter; break;
        case AvailablePartitionTestReportMetricType.WebProductDnsTimeAverage: retVal = _dnsTimeMSec; break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductFullConnectTimeAverage: retVal = FullConnectTimeMSec / (double)RequestCounter; break;
        case AvailablePartitionTestReportMetricType.WebProductFullConnectTimeAverage: retVal = FullConnectTimeMSec; break;
        // One per record, matching the single increment AggregateMeasurement gives the hit count.
        case AvailablePartitionTestReportMetricType.SelfDetailsProductHitCount: retVal = 1; break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductRequestCount: retVal = _requestCounter; break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductLoadTimeAverage: retVal = _loadTimeMSec / (double)RequestCounter; break;
        case AvailablePartitionTestReportMetricType.WebProductLoadTimeAverage: retVal = _loadTimeMSec; break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductSslTimeAverage: retVal = _sslTimeMSec / (double)RequestCounter; break;
        case AvailablePartitionTestReportMetricType.WebProductSslTimeAverage: retVal = _sslTimeMSec; break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductTotalResponseTimeAverage: retVal = ResponseTimeMSec / (double)RequestCounter; break;
        case AvailablePartitionTestReportMetricType.WebProductTotalResponseTimeAverage: retVal = ResponseTimeMSec; break;
        case AvailablePartitionTestReportMetricType.SelfDetailsProductWaitTimeAverage: retVal = _waitTimeMSec / (double)RequestCounter; break;
        case AvailablePartitionTestReportMetricType.WebProductWaitTimeAverage: retVal = _waitTimeMSec; break;
      }
      return retVal;
    }

    /// <summary>
    /// The three id dimensions are answered here. Every other filter type is delegated to Parent,
    /// and the result is null when Parent is not set.
    /// </summary>
    public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject) {
      object retVal = null;
      switch (filter.FilterType) {
        // When the filter is text-based or shown as full text, the delegate supplies the displayed
        // form. Otherwise the numeric id is returned. The "as object" gives both branches of the
        // conditional a common type so the int can be boxed.
        case AvailableLightCustomReportNonDateKey.ProductId: retVal = filter.IsFilterTextBasedOrDisplayAsFullText ? delGenerateObject(this, filter) as object : _productId; break;
        case AvailableLightCustomReportNonDateKey.ProductType: retVal = filter.IsFilterTextBasedOrDisplayAsFullText ? delGenerateObject(this, filter) as object : _productType; break;
        // The provider id is always returned as a number, even for text-based filters.
        case AvailableLightCustomReportNonDateKey.ProviderId: retVal = _providerId; break;
        default: if (_parent != null) retVal = _parent.GetDimensionKey(filter, delGenerateObject); break;
      }
      return retVal;
    }

    /// <summary>
    /// A fixed prefix shared by every record of this class.
    /// </summary>
    public string LabelPrefix {
      get { return "web-product"; }
    }

    /// <summary>
    /// Only the product id forms the key, so records with the same product but different type or
    /// provider share a key.
    /// </summary>
    public object Key {
      get { return _productId; }
    }

    /// <summary>
    /// The getter never returns less than 1, so every average divides safely. For example, a stored
    /// 0 reads as 1. The setter stores the value as given, and IsEmpty, Write and CompareTo see the
    /// raw value.
    /// </summary>
    public ushort RequestCounter {
      get { return Math.Max((ushort)1, _requestCounter); }
      set { _requestCounter = value; }
    }

    /// <summary>
    /// Adds every timing that is present and treats missing ones as 0. For example, dns 20, connect
    /// 100 and load 300 with no wait or ssl give 420.
    /// </summary>
    public int ResponseTimeMSec {
      get {
        int time = 0;
        if (_dnsTimeMSec.HasValue) time += _dnsTimeMSec.Value;
        if (_connectTimeMSec.HasValue) time += _connectTimeMSec.Value;
        if (_waitTimeMSec.HasValue) time += _waitTimeMSec.Value;
        if (_loadTimeMSec.HasValue) time += _loadTimeMSec.Value;
        if (_sslTimeMSec.HasValue) time += _sslTimeMSec.Value;

        return time;
      }
    }

    /// <summary>
    /// The timing setters store values directly and skip the validation that the JSON reading path
    /// applies.
    /// </summary>
    public int? DnsTimeMSec {
      get { return _dnsTimeMSec; }
      set { _dnsTimeMSec = value; }
    }

    public int? ConnectTimeMSec {
      get { return _connectTimeMSec; }
      set { _connectTimeMSec = value; }
    }

    public int? SslTimeMSec {
      get { return _sslTimeMSec; }
      set { _sslTimeMSec = value; }
    }

    public int? WaitTimeMSec {
      get { return _waitTimeMSec; }
      set { _waitTimeMSec = value; }
    }

    public int? LoadTimeMSec {
      get { return _loadTimeMSec; }
      set { _loadTimeMSec = value; }
    }

    public int ProductType {
      get { return _productType; }
      set { _productType = value; }
    }

    /// <summary>
    /// The id setters assign directly. Changing ProductId also changes Key.
    /// </summary>
    public int ProductId {
      get { return _productId; }
      set { _productId = value; }
    }

    public int ProviderId {
      get { return _providerId; }
      set { _providerId = value; }
    }

    /// <summary>
    /// Starts as null and becomes a value only when connect or ssl is present. For example, connect
    /// 100 and ssl 40 give 140. Connect null and ssl 40 give 40. Both null give null.
    /// </summary>
    public int? FullConnectTimeMSec {
      get {
        int? val = new int?();
        if (_connectTimeMSec.HasValue) val = _connectTimeMSec.Value;
        if (_sslTimeMSec.HasValue) val = new int?(val.GetValueOrDefault() + _sslTimeMSec.Value);
        return val;
      }
    }

    /// <summary>
    /// Reports CurrentVersionValue, which the randomizer also uses as its default version.
    /// </summary>
    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// Cleared by Clear. It is neither copied nor serialized, so it holds only for the current
    /// instance.
    /// </summary>
    public bool HasInvalidInput { get; set; }
    public string InvalidDataLabel { get; set; }

    /// <summary>
    /// Builds a new list on each call: this record's three dimensions followed by the parent's.
    /// Without a parent, a throwaway GlimpseDetailsRecord is created only to supply its list.
    /// </summary>
    public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => new List<AvailableLightCustomReportNonDateKey>() {
      AvailableLightCustomReportNonDateKey.ProductId,
      AvailableLightCustomReportNonDateKey.ProductType,
      AvailableLightCustomReportNonDateKey.ProviderId
    }
      .Concat(_parent?.RegisteredDimensions ?? new GlimpseDetailsRecord().RegisteredDimensions)
      .ToList();

    /// <summary>
    /// A new list on each call naming the same sixteen metrics that both switch statements handle.
    /// Adding a metric means updating all three places.
    /// </summary>
    public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => new List<AvailablePartitionTestReportMetricType>(){
    AvailablePartitionTestReportMetricType.SelfDetailsProductConnectTimeAverage,
    AvailablePartitionTestReportMetricType.WebProductConnectTimeAverage,
    AvailablePartitionTestReportMetricType.SelfDetailsProductDnsTimeAverage,
    AvailablePartitionTestReportMetricType.WebProductDnsTimeAverage,
    AvailablePartitionTestReportMetricType.SelfDetailsProductFullConnectTimeAverage,
    AvailablePartitionTestReportMetricType.WebProductFullConnectTimeAverage,
    AvailablePartitionTestReportMetricType.SelfDetailsProductHitCount,
    AvailablePartitionTestReportMetricType.SelfDetailsProductRequestCount,
    AvailablePartitionTestReportMetricType.SelfDetailsProductLoadTimeAverage,
    AvailablePartitionTestReportMetricType.WebProductLoadTimeAverage,
    AvailablePartitionTestReportMetricType.SelfDetailsProductSslTimeAverage,
    AvailablePartitionTestReportMetricType.WebProductSslTimeAverage,
    AvailablePartitionTestReportMetricType.SelfDetailsProductTotalResponseTimeAverage,
    AvailablePartitionTestReportMetricType.WebProductTotalResponseTimeAverage,
    AvailablePartitionTestReportMetricType.SelfDetailsProductWaitTimeAverage,
    AvailablePartitionTestReportMetricType.WebProductWaitTimeAverage
    };

      /// <summary>
      /// Parent is not serialized, copied or compared. It must be assigned after construction for
      /// lookups of parent-level dimensions to return values.
      /// </summary>
      public GlimpseDetailsRecord Parent {
      get { return _parent; }
      set { _parent = value; }
    }

    /// <summary>
    /// Tests the raw counter, so a record with timings but a stored count of 0 still counts as
    /// empty.
    /// </summary>
    public bool IsEmpty => _requestCounter == 0;

  }
  #endregion
}
