/*
 * Holds a BGP resend request: a peer address, a resend status and, only when the status is None, a
 * set of test IDs. The ID set is guarded by a private lock and is null when no IDs are held; the
 * public accessors return counts or list copies taken under that lock. The data serializes three
 * ways: binary, with the base header followed by byte-keyed BSON; a string-keyed dictionary; and a
 * byte-keyed dictionary. Each writer omits a default status or address and writes IDs only for
 * status None with at least one ID, and each reader drops IDs for any other status. BgpPeer and
 * IsRequestIPv6 are set by a constructor and used only by AddTestId to admit tests whose address
 * family matches the request and is enabled on the peer; they are not serialized, copied or
 * compared.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    /// <summary>
    /// <para>BGP peer resend request: the peer address, the resend status and the test IDs to resend.
    /// </para>
    /// </summary>
    public class BgpPeerResendData: BaseVersionedData, ICloneable
                                             , IEquatable<BgpPeerResendData>
                                             , IJsonReaderWriter
                                             , IJsonReaderWriterByteDictionary
                                             , IRandomize
    {
        #region Constants

        public const byte CurrentVersionValue = 1;

        public const string ClassName = "BgpPeerResendData";

        public const string RandomizeVersionKey                     = "BgpPeerResendData.Version";
        public const string RandomizeCountTestsKey                  = "BgpPeerResendData.CountTests";
        public const string RandomizePeerByteKey                    = "BgpPeerResendData.Peer";
        public const string RandomizeResendStatusKey                = "BgpPeerResendData.ResendStatus";
        public const string RandomizeTestIdKey                      = "BgpPeerResendData.TestId";
        /// <summary>
        /// The letter keys and the byte keys name the same three fields for the two dictionary
        /// forms; each reader must use the same key as its writer.
        /// </summary>
        public const string JsonKeyPeer                 = "P";
        public const string JsonKeyResendStatus         = "R";
        public const string JsonKeyTestIds              = "T";
        public const byte ByteKeyPeer = 1;
        public const byte ByteKeyResendStatus = 2;
        public const byte ByteKeyTestIds = 3;


        private static readonly 
           RandomizeParameter RandomizeVersion            = new RandomizeParameter(RandomizeVersionKey,            (long)CurrentVersionValue);

        private static readonly
           RandomizeParameter RandomizeCountTests         = new RandomizeParameter(RandomizeCountTestsKey,         1, 20);
        private static readonly
           RandomizeParameter RandomizePeerByte           = new RandomizeParameter(RandomizePeerByteKey,           1, 255);
        private static readonly
           RandomizeParameter RandomizeResendStatus       = new RandomizeParameter(RandomizeResendStatusKey,       new long[] { 0L, 1L });
        private static readonly
           RandomizeParameter RandomizeTestId             = new RandomizeParameter(RandomizeTestIdKey              ,1000000L, 9999999L);
        #endregion

        #region Private Fields

        /// <summary>
        /// Null stands for no IDs. As a set it drops duplicates, so adding test 42 twice leaves a
        /// count of 1.
        /// </summary>
        private HashSet<long>           _setTestIds;
        /// <summary>
        /// Every access to the ID set takes this lock. C# locks can be re-entered by the owning
        /// thread, so CountTestIds and ListTestIds can be called inside regions that already hold
        /// it.
        /// </summary>
        private readonly object         _lockTestIds = new object();
        #endregion

        #region Public Properties

        public int                                  CountTestIds
        {
            get
            {
                lock (_lockTestIds)
                {
                    return _setTestIds == null ? 0 : _setTestIds.Count;
                }
            }
        }

        public AvailableBgpPeerResendStatus         ResendStatus
        {
            get;            set;
        }

        public List<long>                           ListTestIds
        {
            get
            {
                lock (_lockTestIds)
                {
                    // Returns a new list so callers cannot change the set; returns null when there
                    // is no set. The order follows set enumeration.
                    return _setTestIds?.ToList();
                }
            }
            set
            {
                lock (_lockTestIds)
                {
                    // Copying into a new set removes duplicates, so a list of 5, 5, 7 is stored as
                    // the two IDs 5 and 7.
                    _setTestIds = (value == null)
                                  ? null
                                  : new HashSet<long>(value);
                }
            }
        }
        public IPAddressStruct                      Peer
        {
            get;            set;
        }

        public string                               PeerString
        {
            get
            {
                return Peer.ToString();
            }
            set
            {
                IPAddressStruct ip;
                // Null or unparsable text gives the default address, the same value the writers
                // omit, so Reset and reads of a missing peer both end with that default.
                if (value != null
                    && IPAddressStruct.TryParse(value, out ip))
                {
                    Peer = ip;
                }
                else
                {
                    Peer = new IPAddressStruct();
                }
            }
        }
        #endregion

        #region Public and Override Properties

        public override byte                            CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public FeederBgpPeer                            BgpPeer
        {
            get;
            set;
        }

        public bool                                     IsRequestIPv6
        {
            get;
            set;
        }
        #endregion
        #region Constructors - Including Copy Constructors

        public BgpPeerResendData()
        {
        }

        public BgpPeerResendData(IPAddressStruct addr
                                ,AvailableBgpPeerResendStatus resendStatus
                                ,FeederBgpPeer bgpPeer
                                ,bool isRequestIPv6)
        {
            // The address is copied through the IPAddressStruct copy constructor rather than
            // stored as passed.
            Peer = new IPAddressStruct(addr);
            ResendStatus = resendStatus;
            BgpPeer = bgpPeer;
            IsRequestIPv6 = isRequestIPv6;
        }

        public BgpPeerResendData(BgpPeerResendData copyFrom)
            : base(copyFrom)
        {
            ResendStatus = copyFrom.ResendStatus;
            Peer = new IPAddressStruct(copyFrom.Peer);
            // A source with no IDs or an empty set leaves this copy's set null. BgpPeer and
            // IsRequestIPv6 keep their defaults in the copy.
            if (copyFrom.CountTestIds > 0)
            {
                _setTestIds = new HashSet<long>(copyFrom._setTestIds);
            }
        }
        #endregion

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters
                                                       , CurrentVersionValue, RandomizeVersionKey);
        }

        #region Public Methods

        public object Clone()
        {
            return new BgpPeerResendData(this);
        }

        public bool Equals(BgpPeerResendData other)
        {
            // Test IDs are compared as list snapshots of both sets. BgpPeer and IsRequestIPv6 play
            // no part in equality.
            return base.Equals(other)
                   && ResendStatus.Equals(other.ResendStatus)
                   && Peer.Equals(other.Peer)
                   && ObjectUtility.Equals(ListTestIds, other.ListTestIds, false);//Note they could be equal when both are null!
        }


        /// <summary>
        /// Get Monitor HTML content.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter w = new HtmlWriter();
            w.TableKeyValueRecord("Peer",                     Peer)
             .TableKeyValueRecord("Resend-Status",             ResendStatus);
            // IDs are listed only for status None, one per line, matching the only status under
            // which they are serialized.
            if (ResendStatus == AvailableBgpPeerResendStatus.None)
            {
                lock (_lockTestIds)
                {
                    // CountTestIds takes the same lock again, which the owning thread is allowed
                    // to do.
                    if (CountTestIds > 0)
                    {
                        w.TableKeyValueRecord("Test-IDs", string.Join("<br/>\n", _setTestIds));
                    }
                }
            }

            return w.ToString();
        }


        /// <summary>
        /// Get Monitor HTML header.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            // The content is key-value rows, so the generic key-value header from the monitor
            // singleton is used.
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }


        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // The status parameter lists only the values 0 and 1, so the cast yields one of those
            // two enum values.
            ResendStatus = (AvailableBgpPeerResendStatus)RandomizeUtility.RandomByte(parameters, RandomizeResendStatus);
            // Four random bytes, each drawn from the peer-byte range, form a four-byte address.
            var arrIp = new[]
                        {
                            RandomizeUtility.RandomByte(parameters, RandomizePeerByte),
                            RandomizeUtility.RandomByte(parameters, RandomizePeerByte),
                            RandomizeUtility.RandomByte(parameters, RandomizePeerByte),
                            RandomizeUtility.RandomByte(parameters, RandomizePeerByte)
                        };
            Peer = new IPAddressStruct(arrIp);

            lock (_lockTestIds)
            {
                if (ResendStatus == AvailableBgpPeerResendStatus.None)
                {
                    // Random IDs that repeat collapse in the set, so it may hold fewer than cTests
                    // entries.
                    int cTests = RandomizeUtility.RandomInt(parameters, RandomizeCountTests);
                    _setTestIds = new HashSet<long>();
                    for (var i = 0; i < cTests; i++)
                    {
                        _setTestIds.Add(RandomizeUtility.RandomLong(parameters, RandomizeTestId));
                    }
                }
                else
                {
                    // Any status other than None carries no IDs, matching what the writers emit.
                    _setTestIds = null;
                }
            }
        }

        public override void Read(BinaryReader r)
        {
            base.Read(r);
            // The cast selects the byte-dictionary reader, since the class implements both the
            // string and the byte dictionary interfaces.
            JsonObject.ReadByteBson((IJsonReaderByteDictionary)this, r, true);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            var reader = new JsonDeserializer(r);
            // The status is read first because it decides whether the test IDs are read at all.
            ResendStatus = (AvailableBgpPeerResendStatus)reader.GetByte(JsonKeyResendStatus, 0);
            // A missing peer yields a null string, which PeerString turns into the default
            // address.
            PeerString = reader.GetString(JsonKeyPeer);
            lock (_lockTestIds)
            {
                if (ResendStatus == AvailableBgpPeerResendStatus.None)
                {
                    reader.GetList(JsonKeyTestIds, out List<long> lstTestIds, (List<long>)null, true);//ignoreMissing
                    // Assigning through ListTestIds copies the list into a set under the lock
                    // already held here.
                    ListTestIds = lstTestIds;
                }
                else
                {
                    // Clears any IDs left from earlier contents so a status other than None never
                    // carries them.
                    _setTestIds = null;
                }
            }
        }

        public void Read(IDictionary<byte, JsonObject> r)
        {
            var reader = new JsonByteDeserializer(r);
            ResendStatus = (AvailableBgpPeerResendStatus)reader.GetByte(ByteKeyResendStatus, 0);
            PeerString = reader.GetString(ByteKeyPeer);
            lock (_lockTestIds)
            {
                if (ResendStatus == AvailableBgpPeerResendStatus.None)
                {
                    reader.GetList(ByteKeyTestIds, out List<long> lstTestIds, (List<long>)null, true);//ignoreMissing
                    ListTestIds = lstTestIds;
                }
                else
                {
                    _setTestIds = null;
                }
            }
        }

        public void Read(JsonObject r)
        {
            // Resetting first means a null or non-dictionary input leaves a cleared object rather
            // than earlier values.
            Reset();
            if (r == null || !r.IsDictionary)
            {
                return;
            }
            // Hands the dictionary to the string-keyed Read.
            Read(r.DictionaryObject);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            // Mirrors Read(BinaryReader): base header first, then the byte-keyed body; the cast
            // picks the byte-dictionary writer.
            JsonObject.WriteByteBson((IJsonWriterByteDictionary)this, w, true, 4);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            var writer = new JsonSerializationBuilder(w);
            // A zero status and a default address are left out; the readers turn the missing keys
            // back into those same defaults.
            writer.AddEntry(JsonKeyResendStatus, (byte)ResendStatus, (byte)0)
                  .AddEntry(JsonKeyPeer, Peer, new IPAddressStruct());
            if (ResendStatus == AvailableBgpPeerResendStatus.None)
            {
                lock (_lockTestIds)
                {
                    // An empty set writes no key, so reading it back gives null rather than an
                    // empty set.
                    if (CountTestIds > 0)
                    {
                        writer.AddEntry(JsonKeyTestIds, ListTestIds);
                    }
                }
            }
        }

        public void Write(IDictionary<byte, JsonObject> w)
        {
            var writer = new JsonSerializationByteBuilder(w);
            writer.AddEntry(ByteKeyResendStatus, (byte)ResendStatus, (byte)0)
                  .AddEntry(ByteKeyPeer, Peer, new IPAddressStruct());
            if (ResendStatus == AvailableBgpPeerResendStatus.None)
            {
                lock (_lockTestIds)
                {
                    if (CountTestIds > 0)
                    {
                        writer.AddEntry(ByteKeyTestIds, ListTestIds);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the string-keyed form and wraps it, so Read(JsonObject) reads the result back
        /// through the matching dictionary reader.
        /// </summary>
        public void Write(out JsonObject w)
        {
            var dict = new Dictionary<string, JsonObject>();
            Write(dict);
            w = new JsonObject(dict);
        }

        public void Reset()
        {
            // Setting PeerString to null goes through its fallback and stores the default address.
            ResendStatus = AvailableBgpPeerResendStatus.None;
            PeerString = null;
            lock (_lockTestIds)
            {
                _setTestIds = null;
            }
        }

        public void AddTestId(FeederTest test)
        {
            var feederBgpPeer = BgpPeer;
            // An IPv6 test is added only when the request is IPv6 and the peer has IPv6 enabled;
            // an IPv4 test only when the request is IPv4 and the peer has IPv4 enabled; any other
            // test is ignored.
            if (((test.IsBgpTestIPv6)
                  ? (IsRequestIPv6 && feederBgpPeer.IsPeerIPv6Enabled)
                  : (!IsRequestIPv6 && feederBgpPeer.IsPeerIPv4Enabled)))
            {
                lock (_lockTestIds)
                {
                    // The set is created on the first accepted test, so it stays null while no
                    // test qualifies.
                    if (_setTestIds == null)
                    {
                        _setTestIds = new HashSet<long>();
                    }
                    _setTestIds.Add(test.Id);
                }
            }
        }
        #endregion
    }
}
