/*
 * Holds one product's share of a real-user page timing sample: three integer ids, a request count
 * and five optional timings (DNS, connect, SSL, wait, load). These can be summed across records,
 * written to a versioned binary stream or a short-keyed JSON dictionary, and filled with random
 * test values. Records are built from a JSON dictionary (with ids taken from a feeder product or
 * from the same dictionary), copied from a zone record under a reserved id, or cloned. Aggregate
 * adds other records into this one, and the reporting methods then turn the totals into sums or
 * per-request averages by metric type. Dimension lookups this class does not own fall through to
 * the parent details record set via Parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{

    public class GlimpseWebProductRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebProductRecord>, IEquatable<GlimpseWebProductRecord>, IInvalidInput,
                                           IJsonReaderWriter, IJsonReader, IJsonWriter, IKey, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
    {



        /// <summary>
        /// Returned by CurrentVersion and also passed to GetVersionParameters as the current
        /// version of the randomize parameter set.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "GlimpseWebProductRecord";


        // use a unique random field for each type, so that be default we get unique updates
        public static readonly RandomizeParameter RandomizeProductId = new RandomizeParameter("GlimpseWebProductRecord.ProductId", 1, 300);
        public static readonly RandomizeParameter RandomizeProductType = new RandomizeParameter("GlimpseWebProductRecord.ProductType", 1, 10);
        public static readonly RandomizeParameter RandomizeProviderId = new RandomizeParameter("GlimpseWebProductRecord.ProviderId", 1, 200);
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("GlimpseWebProductRecord.Version", 1);

        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter("GlimpseWebProductRecord.DnsTimeMSec", 1, 2000);
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter("GlimpseWebProductRecord.ConnectTimeMSec", 1, 2000);
        /// <summary>
        /// A value table read through RandomBoolean in Randomize to decide whether an SSL timing is
        /// drawn at all; when the draw says no, the SSL timing stays null from Clear.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasSslTimeMSec = new RandomizeParameter("GlimpseWebProductRecord.HasSslTimeMSec", new long[] { 0, 0, 0, 1 });
        private static readonly RandomizeParameter RandomizeLoadTimeMSec = new RandomizeParameter("GlimpseWebProductRecord.LoadTimeMec", 1, 2000);
        private static readonly RandomizeParameter RandomizeRequestCounter = new RandomizeParameter("GlimpseWebProductRecord.RequestCounter", 1, 10);
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter("GlimpseWebProductRecord.SslTimeMSec", 1, 2000);
        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter("GlimpseWebProductRecord.WaitTimeMSec", 1, 2000);

        /// <summary>
        /// Each key string equals, character for character, the name given to the matching
        /// RandomizeParameter field above, so code outside the class can refer to a parameter by
        /// name even where the field itself is private.
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseWebProductRecord.Version";
        public const string RandomizeDnsTimeMSecKey = "GlimpseWebProductRecord.DnsTimeMSec";
        public const string RandomizeConnectTimeMSecKey = "GlimpseWebProductRecord.ConnectTimeMSec";
        public const string RandomizeHasSslTimeMSecKey = "GlimpseWebProductRecord.HasSslTimeMSec";
        public const string RandomizeLoadTimeMSecKey = "GlimpseWebProductRecord.LoadTimeMec";
        public const string RandomizeProductIdKey = "GlimpseWebProductRecord.ProductId";
        public const string RandomizeProductTypeKey = "GlimpseWebProductRecord.ProductType";
        public const string RandomizeProviderIdKey = "GlimpseWebProductRecord.ProviderId";
        public const string RandomizeRequestCounterKey = "GlimpseWebProductRecord.RequestCounter";
        public const string RandomizeSslTimeMSecKey = "GlimpseWebProductRecord.SslTimeMSec";
        public const string RandomizeWaitTimeMSecKey = "GlimpseWebProductRecord.WaitTimeMSec";



        /// <summary>
        /// Short JSON property names shared by Write(out JsonObject) and the two Read paths;
        /// changing one changes the stored format, and records written earlier would no longer be
        /// read for that value.
        /// </summary>
        public const string JsonKeyDnsTime = "dn";
        public const string JsonKeyConnectTime = "fc";
        public const string JsonKeyRequestCounter = "n";
        public const string JsonKeyLoadTime = "ld";
        public const string JsonKeySslTime = "ssl";
        public const string JsonKeyWaitTime = "wt";
        public const string JsonKeyProductId = "pdi";
        public const string JsonKeyProductType = "pt";
        public const string JsonKeyProviderId = "pvi";


        /// <summary>
        /// The three reserved ids go into all three id fields through the
        /// GlimpseWebProductRecord(int) constructor. ReservedOtherId is 0, the same as the default
        /// of the id fields, so a record whose ids were never set carries the Other id.
        /// </summary>
        public const int ReservedOtherId = 0;
        public const string ReservedOtherName = "Other";
        public const string ReservedOtherTypeName = "Unlisted";
        public const int ReservedSelfId = -2;
        public const string ReservedSelfName = "Self";
        public const string ReservedSelfTypeName = "Unlisted";
        public const int ReservedThirdPartyId = -3;
        public const string ReservedThirdPartyName = "ThirdParty";
        public const string ReservedThirdPartyTypeName = "Unlisted";



        #region member variables

        /// <summary>
        /// Averages divide these timings by RequestCounter and Aggregate adds them up, so they hold
        /// totals in milliseconds over the counted requests rather than per-request values; null
        /// means no value was recorded, which is kept apart from 0 ms.
        /// </summary>
        private int? _dnsTimeMSec = null;
        private int? _connectTimeMSec = null;

        /// <summary>
        /// Raw request count. A value of 0 marks an empty record for IsEmpty and is left out of
        /// JSON output, while the RequestCounter property never reports less than 1.
        /// </summary>
        private ushort _requestCounter = 0;


        private int? _loadTimeMSec = null;
        private int? _sslTimeMSec = null;
        private int? _waitTimeMSec = null;
        private int _productType = 0;
        private int _productId = 0;
        private int _providerId = 0;


        /// <summary>
        /// Owning details record, used for dimension lookups and the parent part of
        /// RegisteredDimensions; set through Parent and not copied or serialized.
        /// </summary>
        private GlimpseDetailsRecord _parent = null;

        #endregion // of member variables



        #region properties

        public int? ConnectTimeMSec
        {
            get { return _connectTimeMSec; }
            set { _connectTimeMSec = value; }
        }

        public int? DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set { _dnsTimeMSec = value; }
        }

        /// <summary>
        /// Null only when both connect and SSL are null; otherwise a missing part counts as 0. For
        /// example, connect 120 and SSL 30 give 150, connect null and SSL 30 give 30, and connect
        /// 120 with SSL null gives 120.
        /// </summary>
        public int? FullConnectTimeMSec // also add ssl if available
        {
            get
            {
                int? sum = null;

                if (_connectTimeMSec.HasValue)
                {
                    sum = _connectTimeMSec.Value;
                }
                if (_sslTimeMSec.HasValue)
                {
                    sum = (sum ?? 0) + _sslTimeMSec.Value;
                }

                return sum;
            }
        }


        public int? LoadTimeMSec
        {
            get { return _loadTimeMSec; }
            set { _loadTimeMSec = value; }
        }

        /// <summary>
        /// The getter never returns below 1, so the per-request averages in AggregateMeasurement
        /// and GetMetricValue divide by at least 1: a stored 0 reads back as 1, and a 300 ms
        /// connect time then averages to 300. The setter stores the raw value, including 0, and
        /// IsEmpty, JSON Write and the GlimpseRequestCounter metric read the raw field instead.
        /// </summary>
        public ushort RequestCounter // don't want "0" for averages
        {
            get { return Math.Max((ushort)1, _requestCounter); }
            set { _requestCounter = value; }
        }

        /// <summary>
        /// Sums all five timings, counting each null as 0, so the result is never null and is 0
        /// when nothing was measured. For example, DNS 10, connect 20, wait 50, load 100 and no SSL
        /// give 180.
        /// </summary>
        public int ResponseTimeMSec
        {
            get
            {
                int response = 0;

                if (_dnsTimeMSec.HasValue)
                {
                    response += _dnsTimeMSec.Value;
                }
                if (_connectTimeMSec.HasValue)
                {
                    response += _connectTimeMSec.Value;
                }

                if (_waitTimeMSec.HasValue)
                {
                    response += _waitTimeMSec.Value;
                }
                if (_loadTimeMSec.HasValue)
                {
                    response += _loadTimeMSec.Value;
                }
                if (_sslTimeMSec.HasValue)
                {
                    response += _sslTimeMSec.Value;
                }

                // possible the dns and connect are not available?
                return response;
            }
        }

        public int? SslTimeMSec
        {
            get { return _sslTimeMSec; }
            set { _sslTimeMSec = value; }
        }

        public int? WaitTimeMSec
        {
            get { return _waitTimeMSec; }
            set { _waitTimeMSec = value; }
        }

        public int ProductType
        {
            get { return _productType; }
            set { _productType = value; }
        }

        public int ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        public int ProviderId
        {
            get { return _providerId; }
            set { _providerId = value; }
        }


        #endregion // of properties




        #region implementation of BaseVersionedData

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion // of implementation of BaseVersionedData



        #region implementation of IInvalidInput

        /// <summary>
        /// Clear sets this back to false; ReadDictionary passes the record itself, together with a
        /// label, to the GlimpseDetailsRecord validators.
        /// </summary>
        public bool HasInvalidInput { get; set; }

        public string InvalidDataLabel { get; set; }

        #endregion // of implementation of IInvalidInput



        #region implementation of ISummaryDisplay

        public string LabelPrefix
        {
            get { return "web-product"; }
        }

        /// <summary>
        /// Boxed product id only, so records that differ in type or provider but share a product id
        /// have the same key.
        /// </summary>
        public object Key
        {
            get { return _productId; }
        }

        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> dimensions = new List<AvailableLightCustomReportNonDateKey>
                {
                    AvailableLightCustomReportNonDateKey.ProductId,
                    AvailableLightCustomReportNonDateKey.ProductType,
                    AvailableLightCustomReportNonDateKey.ProviderId
                };

                // The three product dimensions come first, followed by the parent's. Without a
                // parent, a fresh default GlimpseDetailsRecord supplies the list, so it has the
                // same entries either way, although GetDimensionKey returns null for those parent
                // dimensions when no parent is set.
                dimensions.AddRange((_parent ?? new GlimpseDetailsRecord()).RegisteredDimensions);

                return dimensions;
            }
        }

        /// <summary>
        /// A new list is built on each call. Each entry has a matching case in AggregateMeasurement
        /// and GetMetricValue; a metric added here without a case in both switches gets false and
        /// null from them.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> metrics = new List<AvailablePartitionTestReportMetricType>
                {
                    // registered metrics are in alphabetical order of CsvColumnTitle
                    AvailablePartitionTestReportMetricType.ConnectTimeAverage,
                    AvailablePartitionTestReportMetricType.ConnectTime,
                    AvailablePartitionTestReportMetricType.DnsTimeAverage,
                    AvailablePartitionTestReportMetricType.DnsTime,
                    AvailablePartitionTestReportMetricType.FullConnectTimeAverage,
                    AvailablePartitionTestReportMetricType.FullConnectTime,
                    AvailablePartitionTestReportMetricType.GlimpseProductCounter,
                    AvailablePartitionTestReportMetricType.GlimpseRequestCounter,
                    AvailablePartitionTestReportMetricType.LoadTimeAverage,
                    AvailablePartitionTestReportMetricType.LoadTime,
                    AvailablePartitionTestReportMetricType.SslTimeAverage,
                    AvailablePartitionTestReportMetricType.SslTime,
                    AvailablePartitionTestReportMetricType.ResponseTimeAverage,
                    AvailablePartitionTestReportMetricType.ResponseTime,
                    AvailablePartitionTestReportMetricType.WaitTimeAverage,
                    AvailablePartitionTestReportMetricType.WaitTime

                };

                return metrics;
            }
        }

        /// <summary>
        /// Reads the raw field, so a record with a counter of 0 is empty even though RequestCounter
        /// reports 1.
        /// </summary>
        public bool IsEmpty
        {
            get { return _requestCounter == 0; } // only used to determine if this is actually part of the data used, or only zone.
        }

        /// <summary>
        /// Not copied by the copy constructor or Clone and not part of either serialized form, so
        /// it has to be set again after cloning or reading.
        /// </summary>
        public GlimpseDetailsRecord Parent
        {
            set { _parent = value; }
            get { return _parent; }
        }

        #endregion // of implementation of ISummaryDisplay





        #region initialization

        /// <summary>
        /// Leaves all three ids at 0 (the ReservedOtherId value), the counter at 0 and every timing
        /// null.
        /// </summary>
        public GlimpseWebProductRecord()
        {
        }


        /// <summary>
        /// Copies the base data, ids, counter and timings. The parent, HasInvalidInput and
        /// InvalidDataLabel are not carried over, so a copy starts with no parent and no invalid
        /// flag.
        /// </summary>
        public GlimpseWebProductRecord(GlimpseWebProductRecord copyFrom) : base(copyFrom)
        {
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
        /// The chained dictionary constructor runs first and reads only the counter and timings;
        /// the ids are then taken from the feeder product, so any id keys in the dictionary play no
        /// part here.
        /// </summary>
        public GlimpseWebProductRecord(IDictionary<string, JsonObject> dictionary, 
                                       FeederGlimpseProviderProduct product) : this(dictionary)
        {
            _productId = product.Id;
            _providerId = product.ProviderId;
            _productType = product.ProviderTypeId;
        }

        #region json/xml initialization

        /// <summary>
        /// Reads only the counter and timings through ReadDictionary, so the three ids keep their
        /// default 0 unless a caller sets them. Read(JsonObject) differs by also reading the id
        /// keys.
        /// </summary>
        public GlimpseWebProductRecord(IDictionary<string, JsonObject> dictionary)
        {
            ReadDictionary(dictionary);
        }

        #endregion // of json/xml initialization



        #region special initialization

        /// <summary>
        /// The chained this(specialId) call sets all three ids to the reserved id before the zone's
        /// counter and timings are copied in unchanged.
        /// </summary>
        public GlimpseWebProductRecord(GlimpseWebZoneRecord copyFrom, int specialId) : this(specialId) // this is a reserved product
        {
            // just use zone data, but cannot include the special data (like ssl) for other/self...
            _requestCounter = copyFrom.RequestCounter;

            _dnsTimeMSec = copyFrom.DnsTimeMSec;
            _connectTimeMSec = copyFrom.ConnectTimeMSec;
            _sslTimeMSec = copyFrom.SslTimeMSec;
            _waitTimeMSec = copyFrom.WaitTimeMSec;
            _loadTimeMSec = copyFrom.LoadTimeMSec;
        }

        /// <summary>
        /// Puts the same value in product id, product type and provider id; ReservedSelfId, for
        /// example, gives -2 for all three. Each of the integer dimension keys in GetDimensionKey
        /// then yields that same value.
        /// </summary>
        public GlimpseWebProductRecord(int specialId) // this is for the ReservedOtherId, ReservedSelfId, and ReservedThirdPartyId records
        {
            _productId = specialId;
            _productType = specialId;
            _providerId = specialId;
        }

        #endregion // special initialization

        #endregion // of initialization





        #region randomize support

        /// <summary>
        /// Forwards the requested version and parameter set to RandomizeUtility along with this
        /// class's current version and the version key; the result is whatever that utility
        /// selects.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // we're reusing old code, so this is backwards, we need to send in the current version, apparently, which we don't know...sigh
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion // of randomize support





        #region GlimpseWebProductRecord members

        /// <summary>
        /// Adds another record into this one. The counters are summed, and each timing the other
        /// record has is added to this one's, with this one's null counted as 0; a timing the other
        /// record lacks leaves this one unchanged. For example, DNS null plus 40 gives 40, and DNS
        /// 10 plus null stays 10. Ids, version and parent are not touched, so the result keeps this
        /// record's identity.
        /// </summary>
        public void Aggregate(GlimpseWebProductRecord other)
        {
            // Both counters are ushort, so a combined total above 65535 does not fit in the field.
            _requestCounter += other._requestCounter;

            if (other._dnsTimeMSec != null)
            {
                _dnsTimeMSec = (_dnsTimeMSec ?? 0) + other._dnsTimeMSec;
            }
            if (other._connectTimeMSec != null)
            {
                _connectTimeMSec = (_connectTimeMSec ?? 0) + other._connectTimeMSec;
            }
            if (other._sslTimeMSec != null)
            {
                _sslTimeMSec = (_sslTimeMSec ?? 0) + other._sslTimeMSec;
            }
            if (other._waitTimeMSec != null)
            {
                _waitTimeMSec = (_waitTimeMSec ?? 0) + other._waitTimeMSec;
            }
            if (other._loadTimeMSec != null)
            {
                _loadTimeMSec = (_loadTimeMSec ?? 0) + other._loadTimeMSec;
            }
        }

        #endregion // of GlimpseWebProductRecord members



        #region implementation of IComparable<GlimpseWebProductRecord>

        /// <summary>
        /// Orders by the raw request counter only, ascending. Equals ignores the counter, so a
        /// CompareTo result of 0 does not mean two records are equal, nor the reverse.
        /// </summary>
        public int CompareTo(GlimpseWebProductRecord other)
        {
            return _requestCounter.CompareTo(other._requestCounter);
        }

        #endregion // of implementation of IComparable<GlimpseWebProductRecord>



        #region implementation of IO

        /// <summary>
        /// The field order here is the binary layout: base data, the three ids, the counter, the
        /// five nullable timings in DNS, connect, SSL, wait, load order, and an end-of-record
        /// marker. Read consumes the same sequence, so any change has to be made in both methods
        /// together.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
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


        #region json/xml serialization

        /// <summary>
        /// Ids are always written, the counter only when above 0, and each timing only when it has
        /// a value. A fresh record read from this output therefore gets 0 or null for everything
        /// left out, matching the record that was written.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

            dictionary[JsonKeyProductId] = new JsonObject(_productId);
            dictionary[JsonKeyProductType] = new JsonObject(_productType);
            dictionary[JsonKeyProviderId] = new JsonObject(_providerId);

            if (_requestCounter > 0)
            {
                dictionary[JsonKeyRequestCounter] = new JsonObject(_requestCounter);
            }

            if (_dnsTimeMSec != null)
            {
                dictionary[JsonKeyDnsTime] = new JsonObject(_dnsTimeMSec.Value);
            }
            if (_connectTimeMSec != null)
            {
                dictionary[JsonKeyConnectTime] = new JsonObject(_connectTimeMSec.Value);
            }
            if (_sslTimeMSec != null)
            {
                dictionary[JsonKeySslTime] = new JsonObject(_sslTimeMSec.Value);
            }
            if (_waitTimeMSec != null)
            {
                dictionary[JsonKeyWaitTime] = new JsonObject(_waitTimeMSec.Value);
            }
            if (_loadTimeMSec != null)
            {
                dictionary[JsonKeyLoadTime] = new JsonObject(_loadTimeMSec.Value);
            }

            writer = new JsonObject(dictionary);
        }

        #endregion // of json/xml serialization

        #endregion // of implementation of IO





        #region implementation of IOLocal

        /// <summary>
        /// Every value is read positionally in the order Write produced it, so a change in order or
        /// type on either side would shift every later field.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            _productId = reader.ReadInt32();
            _productType = reader.ReadInt32();
            _providerId = reader.ReadInt32();

            _requestCounter = reader.ReadUInt16();

            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _loadTimeMSec);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }


        #region json/xml de-serialization

        /// <summary>
        /// Reads the three ids when present, leaving the current value for any missing key, then
        /// hands the same dictionary to ReadDictionary for the counter and timings.
        /// </summary>
        public void Read(JsonObject reader)
        {
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;

            JsonObject data;
            if (dictionary.TryGetValue(JsonKeyProductId, out data))
            {
                _productId = (int)data.IntegerObject;
            }
            if (dictionary.TryGetValue(JsonKeyProductType, out data))
            {
                _productType = (int)data.IntegerObject;
            }
            if (dictionary.TryGetValue(JsonKeyProviderId, out data))
            {
                _providerId = (int)data.IntegerObject;
            }

            ReadDictionary(dictionary);
        }

        /// <summary>
        /// Reads the counter and the five timings. An absent key leaves that field's current value,
        /// so reading into a record that already holds data keeps those values for the missing
        /// keys.
        /// </summary>
        private void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            JsonObject data;

            if (dictionary.TryGetValue(JsonKeyRequestCounter, out data))
            {
                _requestCounter = GlimpseDetailsRecord.ValidateUShort(data, "request-counter", this);
            }
            // Taken after the counter key has been applied, and through the property, so it is at
            // least 1. With n = 4 the timings below are validated against 4; with no n key on a
            // fresh record they are validated against 1. Reading the timings before the counter
            // would validate them against the wrong count.
            int counter = RequestCounter; // great ot have last value for understanding some parameters

            if (dictionary.TryGetValue(JsonKeyDnsTime, out data))
            {
                _dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(data, "dns", this, counter);
            }
            if (dictionary.TryGetValue(JsonKeyConnectTime, out data))
            {
                _connectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(data, "connect", this, counter);
            }
            if (dictionary.TryGetValue(JsonKeySslTime, out data))
            {
                _sslTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(data, JsonKeySslTime, this, counter);
            }
            if (dictionary.TryGetValue(JsonKeyWaitTime, out data))
            {
                _waitTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(data, "wait", this, counter);
            }
            if (dictionary.TryGetValue(JsonKeyLoadTime, out data))
            {
                _loadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(data, "load", this, counter);
            }
        }

        #endregion // of json/xml de-serialization

        #endregion // of implementation of IOLocal



        #region implementation of IRandomize

        /// <summary>
        /// Clear runs first so nothing from the earlier state survives; in particular, the SSL
        /// timing stays null whenever the RandomizeHasSslTimeMSec draw says no. Every drawn timing
        /// of 0 or below is stored as null, so random records can carry both measured and
        /// unmeasured timings.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            // Version is the base property; Clear does not reset it, so it is set here.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _productId = RandomizeUtility.RandomInt(parameters, RandomizeProductId);
            _productType = RandomizeUtility.RandomInt(parameters, RandomizeProductType);
            _providerId = RandomizeUtility.RandomInt(parameters, RandomizeProviderId);

            _requestCounter = RandomizeUtility.RandomUShort(parameters, RandomizeRequestCounter);

            _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
            if (_connectTimeMSec <= 0) // assume nulls also occur
            {
                _connectTimeMSec = null;
            }
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            if (_dnsTimeMSec <= 0) // assume nulls also occur
            {
                _dnsTimeMSec = null;
            }


            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslTimeMSec)) // assume ssl timing may not occur "all the time"
            {
                _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                if (_sslTimeMSec <= 0) // assume nulls also occur
                {
                    _sslTimeMSec = null;
                }
            }

            _loadTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLoadTimeMSec);
            if (_loadTimeMSec <= 0) // assume nulls also occur
            {
                _loadTimeMSec = null;
            }
            _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
            if (_waitTimeMSec <= 0) // assume nulls also occur
            {
                _waitTimeMSec = null;
            }
        }

        /// <summary>
        /// Resets the invalid-input flag, ids, counter and timings; Version, InvalidDataLabel and
        /// the parent are left as they are.
        /// </summary>
        private void Clear()
        {
            HasInvalidInput = false;

            _productId = _productType = _providerId = 0;
            _requestCounter = 0;
            _dnsTimeMSec = null;
            _connectTimeMSec = null;
            _sslTimeMSec = null;
            _waitTimeMSec = null;
            _loadTimeMSec = null;
        }

        #endregion // of implementation of IRandomize



        #region implementation of IEquatable<GlimpseWebProductRecord>

        /// <summary>
        /// Compares the base data, the ids and the five timings, with ObjectUtility comparing the
        /// nullable timings; the request counter and parent are not compared.
        /// </summary>
        public bool Equals(GlimpseWebProductRecord other)
        {
            return base.Equals(other) &&
                   _productId.Equals(other._productId) &&
                   _productType.Equals(other._productType) &&
                   _providerId.Equals(other._providerId) &&
                   ObjectUtility.Equals<int>(_dnsTimeMSec, other._dnsTimeMSec) &&
                   ObjectUtility.Equals<int>(_connectTimeMSec, other._connectTimeMSec) &&
                   ObjectUtility.Equals<int>(_sslTimeMSec, other._sslTimeMSec) &&
                   ObjectUtility.Equals<int>(_waitTimeMSec, other._waitTimeMSec) &&
                   ObjectUtility.Equals<int>(_loadTimeMSec, other._loadTimeMSec);
        }

        #endregion // of implementation of IEquatable<GlimpseWebProductRecord>



        #region MonitorUtility

        /// <summary>
        /// Opens a table and writes one header row. Its column order has to match the cells
        /// GetMonitorContent writes, one row per record.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter htmlPackage = new HtmlWriter();

            htmlPackage.
                Table().
                Tr().
                Th("Product-Id").
                Th("Product-Type").
                Th("Provider-Id").
                Th("Request-Counter").
                Th("Dns<br/>Time (msec)").
                Th("Connect<br/>Time (msec)").
                Th("SSL<br/>Time (msec)").
                Th("Wait<br/>Time (msec)").
                Th("Load<br/>Time (msec)").
                TrEnd();

            return htmlPackage.ToString();
        }

        /// <summary>
        /// Writes one row of cells in the same order as the header columns, passing the nullable
        /// timings to Td as they are.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter htmlPackage = new HtmlWriter();

            htmlPackage.
                Tr().
                Td(_productId).
                Td(_productType).
                Td(_providerId).
                Td(_requestCounter).
                Td(_dnsTimeMSec).
                Td(_connectTimeMSec).
                Td(_sslTimeMSec).
                Td(_waitTimeMSec).
                Td(_loadTimeMSec).
                TrEnd();

            return htmlPackage.ToString();
        }

        #endregion // of MonitorUtility



        #region ICloneable

        /// <summary>
        /// Goes through the copy constructor, so the clone has no parent and no invalid-input flag.
        /// </summary>
        public object Clone()
        {
            return new GlimpseWebProductRecord(this);
        }

        #endregion // of ICloneable




        #region implementation of IReportAggregationData

        /// <summary>
        /// Add a measurement sample data at this recurrence.
        /// </summary>
        /// <param name="measurement">a measurement object to be added to a sample or aggregation of samples</param>
        /// <param name="metricType">the type of measurement object to be added</param>
        /// <param name="helperData">optional information about timing, to differentiate sample or average values</param>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // A metric type with no case below returns false without touching the measurement.
            bool aggregated = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ConnectTimeAverage:
                    // Each average divides a nullable timing by RequestCounter (at least 1),
                    // giving null when the timing is null; for example, connect 300 over 3
                    // requests gives 100.0. The matching non-average case passes the summed timing
                    // unchanged.
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec / (double)RequestCounter, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.ConnectTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.DnsTimeAverage:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec / (double)RequestCounter, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.DnsTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTimeAverage:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, FullConnectTimeMSec / (double)RequestCounter, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, FullConnectTimeMSec, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.GlimpseProductCounter:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData); // this is 1 if the product is in this record by definition

                    break;
                case AvailablePartitionTestReportMetricType.GlimpseRequestCounter:
                    // Uses the raw counter, so an empty record contributes 0 here while the
                    // averages still divide by 1.
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)_requestCounter, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.LoadTimeAverage:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec / (double)RequestCounter, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.LoadTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.SslTimeAverage:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec / (double)RequestCounter, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.SslTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.ResponseTimeAverage:
                    // ResponseTimeMSec is never null, so this average is never null either; the
                    // cast passes it as double? like the other average cases.
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)(ResponseTimeMSec / (double)RequestCounter), helperData);

                    break;
                case AvailablePartitionTestReportMetricType.ResponseTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, ResponseTimeMSec, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.WaitTimeAverage:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec / (double)RequestCounter, helperData);

                    break;
                case AvailablePartitionTestReportMetricType.WaitTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec, helperData);

                    break;
            }

            return aggregated;
        }

        /// <summary>
        /// Gets the value of the requested measurement.
        /// </summary>
        /// <param name="metricType">The type of measurement to retrieve</param>
        /// <param name="helperData">optional information about timing, to differentiate sample or average values</param>
        /// <returns>The requested value after any random update/changes for testing.</returns>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Mirrors AggregateMeasurement case for case and returns the value that method would
            // pass on; a type with no case returns null.
            double? value = null;
            switch (metricType)
            {
                    // registered metrics are in alphabetical order of CsvColumnTitle
                case AvailablePartitionTestReportMetricType.ConnectTimeAverage:
                    value = _connectTimeMSec / (double)RequestCounter;

                    break;
                case AvailablePartitionTestReportMetricType.ConnectTime:
                    value = _connectTimeMSec;

                    break;
                case AvailablePartitionTestReportMetricType.DnsTimeAverage:
                    value = _dnsTimeMSec / (double)RequestCounter;

                    break;
                case AvailablePartitionTestReportMetricType.DnsTime:
                    value = _dnsTimeMSec;

                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTimeAverage:
                    value = FullConnectTimeMSec / (double)RequestCounter;

                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTime:
                    value = FullConnectTimeMSec;

                    break;
                case AvailablePartitionTestReportMetricType.GlimpseProductCounter:
                    // A record counts as one product whatever its counter, matching the increment
                    // in AggregateMeasurement.
                    value = 1;

                    break;
                case AvailablePartitionTestReportMetricType.GlimpseRequestCounter:
                    // The raw field, so an empty record reports 0 here even though the averages
                    // above divide by 1.
                    value = _requestCounter;

                    break;
                case AvailablePartitionTestReportMetricType.LoadTimeAverage:
                    value = _loadTimeMSec / (double)RequestCounter;

                    break;
                case AvailablePartitionTestReportMetricType.LoadTime:
                    value = _loadTimeMSec;

                    break;
                case AvailablePartitionTestReportMetricType.SslTimeAverage:
                    value = _sslTimeMSec / (double)RequestCounter;

                    break;
                case AvailablePartitionTestReportMetricType.SslTime:
                    value = _sslTimeMSec;

                    break;
                case AvailablePartitionTestReportMetricType.ResponseTimeAverage:
                    value = ResponseTimeMSec / (double)RequestCounter;

                    break;
                case AvailablePartitionTestReportMetricType.ResponseTime:
                    value = ResponseTimeMSec;

                    break;
                case AvailablePartitionTestReportMetricType.WaitTimeAverage:
                    value = _waitTimeMSec / (double)RequestCounter;

                    break;
                case AvailablePartitionTestReportMetricType.WaitTime:
                    value = _waitTimeMSec;

                    break;
            }

            return value;
        }

        #endregion // of implementation of IReportAggregationData




        #region implementation of IReportDimensionData

        /// <summary>
        /// Gets the key for the field value of this class to be used for aggregation.
        /// </summary>
        /// <param name="filter">The dimension filter to produce a key object.</param>
        /// <param name="delGenerateObject">Produced text based key to use as a key within the result set for the filter</param>
        /// <returns>The dimension key that represents this object</returns>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            // order dimensions by most percise to least percise to reduce number of iterations necessary in parent for dimension matching
            object key = null;
            // Product id and product type give either a text key from the delegate or the integer
            // id, depending on the filter. Provider id always gives the integer. Every other
            // dimension is asked of the parent and is null when no parent is set.
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ProductId:
                    if (filter.IsFilterTextBasedOrDisplayAsFullText)
                    {
                        key = delGenerateObject(this, filter); 
                    }
                    else
                    {
                        key = _productId; // integer Id maps directly to filters
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.ProductType:
                    if (filter.IsFilterTextBasedOrDisplayAsFullText)
                    {
                        key = delGenerateObject(this, filter); 
                    }
                    else
                    {
                        key = _productType; // integer Id maps directly to filters
                    }

                    break;
                case AvailableLightCustomReportNonDateKey.ProviderId:
                    // No text-based branch here, unlike product id and product type: the provider
                    // key is always the integer.
                    key = _providerId; // integer Id maps directly to filters

                    break;
                default: // parent
                    if (_parent != null)
                    {
                        key = _parent.GetDimensionKey(filter, delGenerateObject);
                    }

                    break;
            }

            return key;
        }

        #endregion // of implementation of IReportDimensionData

    }
}
