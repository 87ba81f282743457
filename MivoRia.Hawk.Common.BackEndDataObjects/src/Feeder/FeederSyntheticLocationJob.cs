/*
 * Keeps the set of synthetic location nodes, keyed by short ID, and works out which node an
 * incoming request comes from. On processes with a database connection, DoWorkWritingQuery loads
 * node rows and adds restricted IP ranges, restricted machines, and geography, ISP, ASN and
 * facility names. The base class then writes the compressed file, and DoWorkWriting sends it to
 * other servers. On other processes, DoWorkReading loads that file and UpdateCaches rebuilds the
 * BGP, enterprise, package and outage lookups. GetSyntheticLocationByIpAddressOrMachine then
 * resolves nodes from machine and MAC headers, issuing and checking per-machine tokens, or from
 * the IP address, using MRU caches that DoWork saves to disk.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.HttpCompat;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Node records live in the base class dictionary, keyed by short node ID, and in its _list.
    /// The nested types below hold cached request data. A single instance is created through Init
    /// and reached through Instance.
    /// </summary>
    public class FeederSyntheticLocationJob : DictionaryFeederJob<short, FeederSyntheticLocation>
    {
        public const string ClassName = "FeederSyntheticLocationJob";
        /// <summary>
        /// These key names appear in the JSON that GetWebPageTestMetadata and
        /// GetMonitorResultsNodes emit. JsonKeyName also serves as a column heading in the HTML
        /// views.
        /// </summary>
        public const string JsonKeyId = "Id";
        public const string JsonKeyName = "Name";
        public const string JsonKeyPopulation = "Population";

        /// <summary>
        /// Marks an IP address that matched no node's restricted IP list in a full scan, with the
        /// time of that scan. GetSyntheticLocationByIpAddressFullCheck stores one per failing
        /// address and skips rescans while it is fresh, and CleanMostRecentlyFailedIpAddresses
        /// drops expired ones. The key is the address itself.
        /// </summary>
        internal class MostRecentlyFailedData : MivoRia.Common.Interfaces.Core.IBinaryReaderWriter, MivoRia.Common.Interfaces.Core.IKey, MivoRia.Common.Interfaces.Core.IMonitorHeaderContentFooter
        {
            private DateTime _createTimeUtc;
            private string _name;

            public DateTime CreateTimeUtc
            {
                get
                {
                    return _createTimeUtc;
                }
                set
                {
                    _createTimeUtc = value;
                }
            }

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                }
            }

            public object Key
            {
                get
                {
                    return _name;
                }
            }

            /// <summary>
            /// Leaves both fields at their defaults for Read to fill.
            /// </summary>
            public MostRecentlyFailedData()
            {
            }

            public MostRecentlyFailedData(string name, DateTime createTimeUtc)
            {
                _name = name;
                _createTimeUtc = createTimeUtc;
            }

            /// <summary>
            /// Writes the name, then the time, then an end-of-record marker. Read consumes them in
            /// the same order, so the two methods must change together.
            /// </summary>
            public void Write(BinaryWriter writer)
            {
                MivoRia.Common.Core.IO.BinaryFileUtility.WriteVarString1(writer, _name);
                MivoRia.Common.Core.IO.BinaryFileUtility.WriteDateTime(writer, _createTimeUtc);
                MivoRia.Common.Core.IO.BinaryFileUtility.WriteEndOfRecord(writer);
            }

            public void Read(BinaryReader reader)
            {
                MivoRia.Common.Core.IO.BinaryFileUtility.ReadVarString1(reader, ref _name);
                MivoRia.Common.Core.IO.BinaryFileUtility.ReadDateTime(reader, ref _createTimeUtc);
                MivoRia.Common.Core.IO.BinaryFileUtility.ReadEndOfRecord(reader);
            }

            /// <summary>
            /// The header returned here, the key-value rows from GetMonitorContent and the table
            /// end from GetMonitorFooter are emitted in that order to form one table.
            /// </summary>
            public string GetMonitorHeader(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                string s = MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
                return s;
            }

            public string GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                HtmlWriter w = new HtmlWriter();
                // The name row uses the outer class's JsonKeyName as its label.
                w.TableKeyValueRecord(JsonKeyName, _name);
                w.TableKeyValueRecord("Create-Time (UTC)", MivoRia.Common.Core.Utility.DateTimeUtility.GetString(_createTimeUtc, MivoRia.Common.Core.Utility.DateTimeUtility.Format.ddMMMyyyy_HHmmss_zz));
                return w.ToString();
            }

            public string GetMonitorFooter(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                string s = MivoRia.Common.Core.Web.HtmlUtility.TableEnd();
                return s;
            }
        }

        /// <summary>
        /// One token issued to an agent machine, kept in MostRecentlyUsedData's token dictionary
        /// under its own string. It records when and on which machine it was made, whether it is
        /// still pending its first use, the token it replaces (originator) and the newest token
        /// issued to replace it. It serialises to JSON with one-letter keys and to binary through
        /// BSON of that JSON, and it is what the synchronizer exchanges between servers.
        /// </summary>
        public class TokenData : MivoRia.Common.Interfaces.Core.IBinaryReaderWriter, ICloneable, IComparable<TokenData>, IEquatable<TokenData>, MivoRia.Common.Core.IO.IJsonReaderWriterDictionary, MivoRia.Common.Interfaces.Core.IKey, MivoRia.Common.Interfaces.Core.IMonitorHeaderContentFooterPivoted, MivoRia.Common.Core.Randomize.IRandomize
        {
            public const string ClassName = "FeederSyntheticLocationJobTokenData";
            /// <summary>
            /// Keys under which a caller of Randomize can supply RandomizeParameter entries. The
            /// static parameters below carry these keys and are passed with the caller's dictionary
            /// to RandomizeUtility.
            /// </summary>
            public const string RandomizeCreateTimeUtcKey = ClassName + ".CreateTimeUtc";
            public const string RandomizeIsPendingKey = ClassName + ".IsPending";
            public const string RandomizeMachineIdKey = ClassName + ".MachineId";
            public const string RandomizeTokenKey = ClassName + ".Token";
            public const string RandomizeTokenOriginatorKey = ClassName + ".TokenOriginator";
            public const string RandomizeTokenReplacementKey = ClassName + ".TokenReplacement";
            /// <summary>
            /// Persisted and synchronised token data uses these one-letter names. Write and Read
            /// share the constants, so renaming one makes existing files and peer data read that
            /// field back as its default.
            /// </summary>
            private const string JsonKeyToken = "T";
            private const string JsonKeyCreateTimeUtc = "C";
            private const string JsonKeyMachineId = "M";
            private const string JsonKeyIsPending = "P";
            private const string JsonKeyTokenOriginator = "O";
            private const string JsonKeyTokenReplacement = "R";
            private static readonly RandomizeParameter RandomizeCreateTimeUtc = new RandomizeParameter(RandomizeCreateTimeUtcKey, 1, 100);
            private static readonly RandomizeParameter RandomizeIsPending = new BooleanRandomizeParameter(RandomizeIsPendingKey);
            private static readonly RandomizeParameter RandomizeMachineId = new RandomizeParameter(RandomizeMachineIdKey, 1, 1000);
            private static readonly RandomizeParameter RandomizeToken = new EnglishStringRandomizeParameter(RandomizeTokenKey, 32);
            private static readonly RandomizeParameter RandomizeTokenOriginator = new EnglishStringRandomizeParameter(RandomizeTokenOriginatorKey, 32);
            private static readonly RandomizeParameter RandomizeTokenReplacement = new EnglishStringRandomizeParameter(RandomizeTokenReplacementKey, 32);
            private DateTime _createTimeUtc;
            /// <summary>
            /// Zero means no machine was recorded. Monitor output then shows a blank cell, and
            /// HasDataFromOtherMachine ignores the token.
            /// </summary>
            private int _machineId;
            /// <summary>
            /// True from issue until the first successful ValidateToken on the generating path.
            /// CleanOldestToken evicts pending tokens before used ones.
            /// </summary>
            private bool _isPending;
            private string _token;
            /// <summary>
            /// The token this one was issued to replace. On this token's first use on the
            /// generating path, ValidateToken removes the originator from the dictionary.
            /// </summary>
            private string _tokenOriginator;
            /// <summary>
            /// The newest token issued to replace this one. AddToken sets it after removing the
            /// previous replacement, and ValidateToken removes it from the dictionary when a fresh
            /// replacement is due.
            /// </summary>
            private string _tokenReplacement;

            public DateTime CreateTimeUtc
            {
                get
                {
                    return _createTimeUtc;
                }
                set
                {
                    _createTimeUtc = value;
                }
            }

            public int MachineId
            {
                get
                {
                    return _machineId;
                }
                set
                {
                    _machineId = value;
                }
            }

            public bool IsPending
            {
                get
                {
                    return _isPending;
                }
                internal set
                {
                    _isPending = value;
                }
            }

            public string Token
            {
                get
                {
                    return _token;
                }
            }

            public string TokenOriginator
            {
                get
                {
                    return _tokenOriginator;
                }
            }

            public string TokenReplacement
            {
                get
                {
                    return _tokenReplacement;
                }
                internal set
                {
                    _tokenReplacement = value;
                }
            }

            /// <summary>
            /// Reported through IJsonReaderWriterDictionary. Write adds at most six entries.
            /// </summary>
            public int DictionaryCapacity
            {
                get
                {
                    return 11;
                }
            }

            /// <summary>
            /// Returns the token string, which is also the key of this token in the owning token
            /// dictionary.
            /// </summary>
            public object Key
            {
                get
                {
                    return _token;
                }
            }

            /// <summary>
            /// Leaves every field at its default for Read or Randomize to fill.
            /// </summary>
            public TokenData()
            {
            }

            /// <summary>
            /// isPending defaults to true because a freshly issued token has not yet been used by
            /// the client.
            /// </summary>
            public TokenData(string token, DateTime createTimeUtc, bool isPending = true, string tokenOriginator = null)
            {
                _createTimeUtc = createTimeUtc;
                _isPending = isPending;
                // Every new token is stamped with the ID of the machine that issued it, which
                // Synchronize and HasDataFromOtherMachine rely on.
                _machineId = MachineJobUtility.MachineId;
                _token = token;
                _tokenOriginator = tokenOriginator;
            }

            /// <summary>
            /// Copies field by field. The string fields are immutable, so nothing in the copy can
            /// change when the original changes.
            /// </summary>
            public TokenData(TokenData copyFrom)
            {
                _createTimeUtc = copyFrom._createTimeUtc;
                _isPending = copyFrom._isPending;
                _machineId = copyFrom._machineId;
                _token = copyFrom._token;
                _tokenOriginator = copyFrom._tokenOriginator;
                _tokenReplacement = copyFrom._tokenReplacement;
            }

            public object Clone()
            {
                // Returns an independent copy made through the copy constructor.
                return new TokenData(this);
            }

            public int CompareTo(TokenData other)
            {
                // The comparison is reversed (other against this), so sorting puts the newest
                // token first.
                return other._createTimeUtc.CompareTo(_createTimeUtc);
            }

            /// <summary>
            /// All six fields must match, including MachineId and the pending flag. Synchronize
            /// relies on this to decide whether a peer's copy differs from the local one, and
            /// MostRecentlyUsedData.Equals compares tokens with it.
            /// </summary>
            public bool Equals(TokenData other)
            {
                bool b = 
                    _createTimeUtc.Equals(other._createTimeUtc) && 
                    _isPending.Equals(other._isPending) && 
                    _machineId.Equals(other._machineId) && 
                    string.Equals(_token, other._token)  && 
                    string.Equals(_tokenOriginator, other._tokenOriginator)  && 
                    string.Equals(_tokenReplacement, other._tokenReplacement);
                return b;
            }

            /// <summary>
            /// String entries pass null as their default argument, which mirrors the null fallback
            /// that Read applies when a key is missing.
            /// </summary>
            public void Write(IDictionary<string, JsonObject> writer)
            {
                JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
                builder
                    .AddEntry(JsonKeyToken, _token, null)
                    .AddEntry(JsonKeyCreateTimeUtc, _createTimeUtc)
                    .AddEntry(JsonKeyMachineId, _machineId)
                    .AddEntry(JsonKeyTokenOriginator, _tokenOriginator, null)
                    .AddEntry(JsonKeyTokenReplacement, _tokenReplacement, null)
                    .AddEntry(JsonKeyIsPending, _isPending)
                ;
            }

            /// <summary>
            /// Keys may appear in any order. Absent keys become null strings, DateTime.MinValue,
            /// not pending, and machine 0. Data written without the P key therefore reads back as
            /// already used, and data without M never counts as coming from another machine.
            /// </summary>
            public void Read(IDictionary<string, JsonObject> reader)
            {
                JsonDeserializer jd = new JsonDeserializer(reader);
                _token = jd.GetString(JsonKeyToken, null);
                _createTimeUtc = jd.GetDateTime(JsonKeyCreateTimeUtc, DateTime.MinValue);
                _tokenOriginator = jd.GetString(JsonKeyTokenOriginator, null);
                _tokenReplacement = jd.GetString(JsonKeyTokenReplacement, null);
                _isPending = jd.GetBool(JsonKeyIsPending, false);
                _machineId = jd.GetInt(JsonKeyMachineId, 0);
            }

            /// <summary>
            /// The binary form goes through JsonObject's BSON support rather than fixed fields, and
            /// Read(BinaryReader) reverses it through ReadBson.
            /// </summary>
            public void Write(BinaryWriter writer)
            {
                JsonObject.WriteBson(this, writer, true, 4);
            }

            public void Read(BinaryReader reader)
            {
                JsonObject.ReadBson(this, reader, true);
            }

            public string GetMonitorHeader(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                string s = MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
                return s;
            }

            /// <summary>
            /// Opens a table with six column headings in the order in which
            /// GetMonitorContentPivoted writes its cells, so the two methods must be kept in step.
            /// </summary>
            public string GetMonitorHeaderPivoted(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                HtmlWriter w = new HtmlWriter();
                w
                    .Table()
                    .Tr()
                    .Th("Token")
                    .Th("Create-Time (UTC)")
                    .Th("Is-Pending?")
                    .Th("Machine-ID")
                    .Th("Originator<br/>Token")
                    .Th("Replacement<br/>Token")
                    .TrEnd()
                ;
                return w.ToString();
            }

            /// <summary>
            /// Key-value view of one token. A positive MachineId becomes a link to that machine's
            /// page in FeederMachineJob's monitor, and zero shows a non-breaking space.
            /// </summary>
            public string GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                HtmlWriter w = new HtmlWriter();
                w.TableKeyValueRecord("Token", _token);
                w.TableKeyValueRecord("Create-Time (UTC)", MivoRia.Common.Core.Utility.DateTimeUtility.GetString(_createTimeUtc, MivoRia.Common.Core.Utility.DateTimeUtility.Format.ddMMMyyyy_HHmmss_zz));
                w.TableKeyValueRecord("Is-Pending?", _isPending);
                w.TableKeyValueRecord("Machine-ID", 
                    0 < _machineId ? 
                    MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, _machineId) : 
                    "&nbsp;");
                w.TableKeyValueRecord("Originator-Token", _tokenOriginator);
                w.TableKeyValueRecord("Replacement-Token", _tokenReplacement);
                return w.ToString();
            }

            public string GetMonitorContentPivoted(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                HtmlWriter w = new HtmlWriter();
                w
                    .Tr()
                    .Td(_token)
                    .Td(MivoRia.Common.Core.Utility.DateTimeUtility.GetString(_createTimeUtc, MivoRia.Common.Core.Utility.DateTimeUtility.Format.ddMMMyyyy_HHmmss_zz))
                    .Td(_isPending)
                    .Td(0 < _machineId ? 
                        MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, _machineId) : 
                        "&nbsp;")
                    .Td(_tokenOriginator)
                    .Td(_tokenReplacement)
                    .TrEnd();
                return w.ToString();
            }

            public string GetMonitorFooter(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                string s = MivoRia.Common.Core.Web.HtmlUtility.TableEnd();
                return s;
            }

            /// <summary>
            /// Fills every field from RandomizeUtility for generated test data. The
            /// MachineJobUtility stamping done by the constructor does not apply here.
            /// </summary>
            public void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
                _createTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateTimeUtc);
                _isPending = RandomizeUtility.RandomBoolean(parameters, RandomizeIsPending);
                _machineId = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
                _token = RandomizeUtility.RandomString(parameters, RandomizeToken);
                _tokenOriginator = RandomizeUtility.RandomString(parameters, RandomizeTokenOriginator);
                _tokenReplacement = RandomizeUtility.RandomString(parameters, RandomizeTokenReplacement);
            }
        }

        /// <summary>
        /// Cached record for one key: a machine name in the machine cache or an IP address in the
        /// IP cache. It holds the node ID that key resolved to and when the record last changed.
        /// Machine records also own a token dictionary guarded by _lockTokens, while IP records are
        /// built without tokens. The outer class keeps these records in its MRU collections, saves
        /// them to disk and merges peer copies through Synchronize.
        /// </summary>
        public class MostRecentlyUsedData : MivoRia.Common.Interfaces.Core.IBinaryReaderWriter, ICloneable, IEquatable<MostRecentlyUsedData>, MivoRia.Common.Core.IO.IJsonReaderWriterDictionary, MivoRia.Common.Interfaces.Core.IKey, MivoRia.Common.Interfaces.Core.IMonitorHeaderContentFooterPivoted, MivoRia.Common.Core.Randomize.IRandomize
        {
            public const string ClassName = "FeederSyntheticLocationJobMostRecentlyUsedData";
            public const string RandomizeCountTokensKey = ClassName + ".CountTokens";
            public const string RandomizeLastModifiedTimeUtcKey = ClassName + ".LastModifiedTimeUtc";
            public const string RandomizeNameKey = ClassName + ".Name";
            public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";
            /// <summary>
            /// Write, Read and the persisted cache files share these short JSON keys. Renaming one
            /// loses that field when older data is read.
            /// </summary>
            private const string JsonKeyDictionaryTokens = "T";
            private const string JsonKeyName = "N";
            private const string JsonKeyLastModifiedTimeUtc = "MT";
            private const string JsonKeySyntheticLocationId = "ID";
            private static readonly RandomizeParameter RandomizeCountTokens = new RandomizeParameter(RandomizeCountTokensKey, 1, 3);
            private static readonly RandomizeParameter RandomizeLastModifiedTimeUtc = new RandomizeParameter(RandomizeLastModifiedTimeUtcKey, 1, 100);
            private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 32);
            private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 1000);
            private DateTime _lastModifiedTimeUtc;
            /// <summary>
            /// Null until the first token is added, a record with tokens is read, or Synchronize
            /// needs it. Every reader checks for null.
            /// </summary>
            private Dictionary<string, TokenData> _dictionaryTokens;
            private string _name;
            /// <summary>
            /// Guards _dictionaryTokens. C# locks are re-entrant, so members holding this lock can
            /// call CountTokens, which takes it again, without blocking.
            /// </summary>
            private object _lockTokens = new object();
            private short _syntheticLocationId;

            /// <summary>
            /// Reads 0 when the dictionary has not been created.
            /// </summary>
            public int CountTokens
            {
                get
                {
                    lock (_lockTokens)
                    {
                        return _dictionaryTokens?.Count ?? 0;
                    }
                }
            }

            /// <summary>
            /// Moves forward when AddToken adds a newer token, when ValidateToken accepts a token
            /// on the generating path, or when Synchronize merges newer data. Read and Randomize
            /// also set it.
            /// </summary>
            public DateTime LastModifiedTimeUtc
            {
                get
                {
                    return _lastModifiedTimeUtc;
                }
            }

            /// <summary>
            /// Snapshot of the token strings taken under the lock. It is null, not an empty array,
            /// when no dictionary exists.
            /// </summary>
            public string[] ListTokens
            {
                get
                {
                    lock (_lockTokens)
                    {
                        return _dictionaryTokens?.Keys.ToArray();
                    }
                }
            }

            public string Name
            {
                get
                {
                    return _name;
                }
            }

            public short SyntheticLocationId
            {
                get
                {
                    return _syntheticLocationId;
                }
            }

            public int DictionaryCapacity
            {
                get
                {
                    return 11;
                }
            }

            public object Key
            {
                get
                {
                    return _name;
                }
            }

            /// <summary>
            /// Empty record for Read or Randomize to fill.
            /// </summary>
            public MostRecentlyUsedData()
            {
            }

            /// <summary>
            /// Starts with no token dictionary; AddToken or Synchronize creates one when needed.
            /// </summary>
            public MostRecentlyUsedData(string name, short syntheticLocationId, DateTime createTimeUtc)
            {
                _name = name;
                _syntheticLocationId = syntheticLocationId;
                _lastModifiedTimeUtc = createTimeUtc;
            }

            public MostRecentlyUsedData(MostRecentlyUsedData copyFrom, int excludeMachineId = 0)
            {
                _name = copyFrom._name;
                _syntheticLocationId = copyFrom._syntheticLocationId;
                _lastModifiedTimeUtc = copyFrom._lastModifiedTimeUtc;
                // CountTokens takes the lock, but the loop below does not. Unguarded copies should
                // go through CloneThreadSafe.
                int c = copyFrom.CountTokens;
                if (0 < c)
                {
                    // The capacity of 1+2c leaves headroom so copying c tokens never forces a
                    // rehash.
                    _dictionaryTokens = new Dictionary<string, TokenData>(1 + 2 * c);
                    TokenData td;
                    foreach (KeyValuePair<string, TokenData> kvp in copyFrom._dictionaryTokens)
                    {
                        td = kvp.Value;
                        // A nonzero excludeMachineId drops tokens created on that machine. Zero
                        // copies all tokens.
                        if (excludeMachineId == 0 || !excludeMachineId.Equals(td.MachineId))
                        {
                            _dictionaryTokens[kvp.Key] = new TokenData(kvp.Value);
                        }
                    }
                }
            }

            /// <summary>
            /// Copies through the constructor without taking this record's lock. CloneThreadSafe
            /// does the same copy while holding the lock.
            /// </summary>
            public object Clone()
            {
                return new MostRecentlyUsedData(this);
            }

            /// <summary>
            /// Holds this record's _lockTokens for the whole copy, so no token can be added or
            /// removed during the enumeration. The copy gets its own lock object and its own
            /// TokenData copies.
            /// </summary>
            public MostRecentlyUsedData CloneThreadSafe(int excludeMachineId = 0)
            {
                MostRecentlyUsedData mru;
                lock (_lockTokens)
                {
                    mru = new MostRecentlyUsedData(this, excludeMachineId);
                }
                return mru;
            }

            /// <summary>
            /// Names, times, IDs and token counts are compared first. Individual tokens are
            /// compared only when all of those agree.
            /// </summary>
            public bool Equals(MostRecentlyUsedData other)
            {
                int c1 = CountTokens;
                bool b =
                    c1.Equals(other.CountTokens) &&
                    string.Equals(_name, other._name) &&
                    _lastModifiedTimeUtc.Equals(other._lastModifiedTimeUtc) &&
                    _syntheticLocationId.Equals(other._syntheticLocationId)
                ;
                // Token sets are compared by looking up each local token in the other instance.
                // Equal counts plus all matches means the sets are equal.
                if (b && 0 < c1)
                {
                    TokenData td;
                    // Values are copied under this record's lock and compared after that lock is
                    // released. FindTokenData on the other record therefore takes only that
                    // record's lock, and the two locks are never held together.
                    TokenData[] arrayTokenData = null;
                    lock (_lockTokens)
                    {
                        arrayTokenData = _dictionaryTokens.Values.ToArray();
                    }
                    foreach (var td3 in arrayTokenData)
                    {
                        td = other.FindTokenData(td3.Token);
                        b = td?.Equals(td3) ?? false;
                        if (!b)
                        {
                            break;
                        }
                    }
                }
                return b;
            }

            /// <summary>
            /// The ID, name and time entries name their empty values as defaults. The token
            /// dictionary is written only when it holds at least one token.
            /// </summary>
            public void Write(IDictionary<string, JsonObject> writer)
            {
                JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
                builder
                    .AddEntry(JsonKeySyntheticLocationId, _syntheticLocationId, (short)0)
                    .AddEntry(JsonKeyName, _name, null)
                    .AddEntry(JsonKeyLastModifiedTimeUtc, _lastModifiedTimeUtc, DateTime.MinValue)
                ;
                lock (_lockTokens)
                {
                    if (0 < CountTokens)
                    {
                        builder.AddEntryDictionary(JsonKeyDictionaryTokens, _dictionaryTokens);
                    }
                }
            }

            public void Read(IDictionary<string, JsonObject> reader)
            {
                JsonDeserializer jd = new JsonDeserializer(reader);
                _syntheticLocationId = jd.GetShort(JsonKeySyntheticLocationId, 0);
                _name = jd.GetString(JsonKeyName, null);
                _lastModifiedTimeUtc = jd.GetDateTime(JsonKeyLastModifiedTimeUtc, DateTime.MinValue);
                lock (_lockTokens)
                {
                    // The out argument writes straight into the field while the lock is held,
                    // replacing any tokens the record had.
                    jd.GetDictionaryWithObjects(JsonKeyDictionaryTokens, out _dictionaryTokens);
                }
            }

            public void Write(BinaryWriter writer)
            {
                JsonObject.WriteBson(this, writer, true, 4);
            }

            public void Read(BinaryReader reader)
            {
                JsonObject.ReadBson(this, reader, true);
            }

            public string GetMonitorHeader(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                string s = MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
                return s;
            }

            public string GetMonitorHeaderPivoted(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                HtmlWriter w = new HtmlWriter();
                w
                    .Table()
                    .Tr()
                    .Th(FeederSyntheticLocationJob.JsonKeyName)
                    .Th("Synthetic-Location-ID")
                    .Th("Last-Modified-Time (UTC)")
                    .Th("Tokens")
                    .TrEnd()
                ;
                return w.ToString();
            }

            /// <summary>
            /// Tokens appear in a nested pivoted table, newest first. The row is left out when
            /// there are no tokens.
            /// </summary>
            public string GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                HtmlWriter w = new HtmlWriter();
                w.TableKeyValueRecord(FeederSyntheticLocationJob.JsonKeyName, _name);
                w.TableKeyValueRecord("Synthetic-Location-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId));
                w.TableKeyValueRecord("Last-Modified-Time (UTC)", MivoRia.Common.Core.Utility.DateTimeUtility.GetString(_lastModifiedTimeUtc, MivoRia.Common.Core.Utility.DateTimeUtility.Format.ddMMMyyyy_HHmmss_zz));
                lock (_lockTokens)
                {
                    var tokens = GetSortedTokens();

                    if (tokens != null)
                    {
                        w.TableKeyValueRecord(string.Format("Tokens ({0})", tokens.Count), MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<TokenData>(format, tokens));
                    }
                }

                return w.ToString();
            }

            /// <summary>
            /// Writes the four cells in the order of GetMonitorHeaderPivoted, with a space in the
            /// token cell when the record has no tokens.
            /// </summary>
            public string GetMonitorContentPivoted(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                HtmlWriter w = new HtmlWriter();
                w
                    .Tr()
                    .Td(_name)
                    .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId))
                    .Td(MivoRia.Common.Core.Utility.DateTimeUtility.GetString(_lastModifiedTimeUtc, MivoRia.Common.Core.Utility.DateTimeUtility.Format.ddMMMyyyy_HHmmss_zz))
                ;
                lock (_lockTokens)
                {
                    var tokens = GetSortedTokens();
                    if (tokens != null)
                    {
                        w.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<TokenData>(format, tokens));
                    }
                    else
                    {
                        w.Td(HtmlUtility.Space());
                    }
                }

                w.TrEnd();

                return w.ToString();
            }

            public string GetMonitorFooter(MivoRia.Common.Interfaces.Core.MonitorFormat format)
            {
                string s = MivoRia.Common.Core.Web.HtmlUtility.TableEnd();
                return s;
            }

            /// <summary>
            /// The token count comes from RandomByte under the count key, and the dictionary is
            /// rebuilt under the token lock.
            /// </summary>
            public void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
                _lastModifiedTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastModifiedTimeUtc);
                _name = RandomizeUtility.RandomString(parameters, RandomizeName);
                _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
                lock (_lockTokens)
                {
                    RandomizeUtility.RandomizeDictionary(ref _dictionaryTokens, parameters, (int)RandomizeUtility.RandomByte(parameters, RandomizeCountTokens));
                }
            }

            /// <summary>
            /// Returns true when the token exists and is no older than _maxAgeSecPerToken.
            /// Otherwise statusCode becomes TokenRequested, InvalidToken or ValidTimeHasPassed. A
            /// valid token not near expiry leaves statusCode as the caller passed it, so callers
            /// start from Success. Worked example with the defaults 86400 and 3600: a token 84600
            /// seconds old is valid and, on the generating path, sets the replacement-issued
            /// status.
            /// </summary>
            public bool ValidateToken(string token, DateTime utcNow, bool canGenerateToken, ref AvailableSchedulerStatusCode statusCode)
            {
                bool isValid = false;
                TokenData td = null;
                if (!string.IsNullOrEmpty(token))
                {
                    lock (_lockTokens)
                    {
                        if (_dictionaryTokens?.TryGetValue(token, out td) ?? false)
                        {
                            DateTime utcCreate = td.CreateTimeUtc;
                            // A token is valid while its creation time is no earlier than utcNow
                            // minus _maxAgeSecPerToken. With the default 86400, a token created
                            // 86401 seconds ago fails.
                            if (utcCreate >= utcNow.AddSeconds(-_maxAgeSecPerToken))
                            {
                                // Only callers allowed to generate tokens change state. A
                                // read-only check never touches the dictionary or the timestamp.
                                if (canGenerateToken)
                                {
                                    // Accepting a token on the generating path counts as a change
                                    // to this record, so a peer's older copy will not overwrite it
                                    // in Synchronize.
                                    _lastModifiedTimeUtc = utcNow;

                                    // A token is pending until its first successful use. That
                                    // first use confirms the client received it, so the token it
                                    // replaced (its originator) is dropped.
                                    if (td.IsPending)
                                    {
                                        // Clearing the flag also stops CleanOldestToken from
                                        // evicting this token ahead of tokens that are still
                                        // pending.
                                        td.IsPending = false;
                                        string s = td.TokenOriginator;
                                        if (!string.IsNullOrEmpty(s))
                                        {
                                            _dictionaryTokens.Remove(s);
                                        }
                                    }

                                    // Once fewer than _minSecBeforeExpirationToGenerateNewToken
                                    // seconds of life remain, the status asks for a replacement.
                                    // With defaults 86400 and 3600, this starts 82800 seconds
                                    // after creation.
                                    if (utcCreate <= utcNow.AddSeconds(-(_maxAgeSecPerToken - _minSecBeforeExpirationToGenerateNewToken)))
                                    {
                                        statusCode = AvailableSchedulerStatusCode.ValidTimeHasPassed_ReplacementTokenHasBeenIssued;
                                        string s = td.TokenReplacement;
                                        if (!string.IsNullOrEmpty(s))
                                        {
                                            // Any previously issued replacement is dropped so the
                                            // caller can issue a fresh one. A token never has more
                                            // than one live replacement.
                                            _dictionaryTokens.Remove(s);
                                        }
                                    }
                                }
                                // Set for every unexpired token, including the replacement case,
                                // so callers tell those cases apart by statusCode.
                                isValid = true;
                            }
                            else
                            {
                                statusCode = AvailableSchedulerStatusCode.ValidTimeHasPassed;
                                if (canGenerateToken)
                                {
                                    // Expired tokens are removed only on the generating path.
                                    // Read-only validation leaves them in place for the periodic
                                    // cleanup.
                                    _dictionaryTokens.Remove(token);
                                }
                            }
                        }
                        else
                        {
                            // InvalidToken covers any token this record does not hold, including
                            // ones already evicted or removed.
                            statusCode = AvailableSchedulerStatusCode.InvalidToken;
                        }
                    }
                }
                else
                {
                    // An empty token is not treated as invalid; it signals that the client is
                    // asking for its first token.
                    statusCode = AvailableSchedulerStatusCode.TokenRequested;
                }
                return isValid;
            }

            /// <summary>
            /// Returns null when no dictionary exists or the token is absent. When a dictionary
            /// exists, a null token makes TryGetValue throw ArgumentNullException.
            /// </summary>
            public TokenData FindTokenData(string token)
            {
                TokenData mruData = null;
                lock (_lockTokens)
                {
                    _dictionaryTokens?.TryGetValue(token, out mruData);
                }
                return mruData;
            }

            /// <summary>
            /// Returns true when any token carries a positive MachineId other than
            /// excludeMachineId, stopping at the first such token.
            /// </summary>
            public bool HasDataFromOtherMachine(int excludeMachineId)
            {
                bool b = false;
                lock (_lockTokens)
                {
                    if (0 < CountTokens)
                    {
                        int mid;
                        foreach (var kvp in _dictionaryTokens)
                        {
                            mid = kvp.Value.MachineId;
                            // Tokens with MachineId 0, for example from deserialised data missing
                            // the field, never count as coming from another machine.
                            if (0 < mid && !mid.Equals(excludeMachineId))
                            {
                                b = true;
                                break;
                            }
                        }
                    }
                }
                return b;
            }

            /// <summary>
            /// Builds the list under the lock and sorts it with TokenData.CompareTo, so the newest
            /// token comes first. Returns null when there are no tokens, which the monitor output
            /// shows as a space.
            /// </summary>
            private List<TokenData> GetSortedTokens()
            {
                List<TokenData> l = null;
                lock (_lockTokens)
                {
                    if (0 < CountTokens)
                    {
                        l = new List<TokenData>(_dictionaryTokens.Values.ToArray());
                        l.Sort();
                    }
                }
                return l;
            }

            /// <summary>
            /// Adds a pending token and returns whether it was added. With the limit at 1, a plain
            /// add to a record that already holds one token returns false. With forceAdd and no
            /// originator, CleanOldestToken(0) first empties the dictionary, so the new token is
            /// left alone. A replacement skips that cap, so the original and its replacement can
            /// both exist above the limit until the original is retired.
            /// </summary>
            public bool AddToken(string token, DateTime createTimeUtc, bool forceAdd, string tokenOriginator)
            {
                bool b = false;
                bool isReplacementTokenRequest = !string.IsNullOrEmpty(tokenOriginator);
                lock (_lockTokens)
                {
                    // The first add creates the dictionary.
                    if (_dictionaryTokens == null)
                    {
                        _dictionaryTokens = new Dictionary<string, TokenData>();
                    }
                    // forceAdd bypasses the per-machine limit. Replacement and first-token
                    // requests always get a token even when the limit is reached.
                    b = forceAdd || (_dictionaryTokens.Count < _maxTokensPerMachine);
                    if (b)
                    {
                        TokenData td;
                        // The originator keeps a link to its newest replacement. The older
                        // replacement is removed first so superseded replacements do not pile up.
                        if (isReplacementTokenRequest && _dictionaryTokens.TryGetValue(tokenOriginator, out td))
                        {
                            // tr may name a token that has already been removed; Remove then
                            // simply returns false.
                            string tr = td.TokenReplacement;
                            if (!string.IsNullOrEmpty(tr))
                            {
                                _dictionaryTokens.Remove(tr);
                            }

                            // The originator now points at this new token, so a later replacement
                            // of the originator removes this one in turn.
                            td.TokenReplacement = token;
                        }

                        //... If we're NOT processing a Replacement-Token-Request and have reached the cache size, 
                        //    then remove the oldest non-pending token.
                        if (!isReplacementTokenRequest && (_dictionaryTokens.Count >= _maxTokensPerMachine))
                        {
                            // Keeping limit minus 1 leaves room for the token added next, so the
                            // count ends at the limit.
                            CleanOldestToken(_maxTokensPerMachine - 1);
                        }
                        // New tokens always start pending and carry the local MachineId from the
                        // TokenData constructor.
                        _dictionaryTokens[token] = new TokenData(token, createTimeUtc, true, tokenOriginator);
                        // Last-modified only moves forward. An older createTimeUtc adds the token
                        // without moving the time back.
                        if (createTimeUtc > _lastModifiedTimeUtc)
                        {
                            _lastModifiedTimeUtc = createTimeUtc;
                        }
                    }
                }
                return b;
            }

            /// <summary>
            /// Returns false when the dictionary is missing or the token was not present.
            /// </summary>
            public bool RemoveToken(string token)
            {
                lock (_lockTokens)
                {
                    return _dictionaryTokens?.Remove(token) ?? false;
                }
            }

            /// <summary>
            /// Removes tokens created at or before the cutoff and returns how many were removed.
            /// Example: a cutoff of 10:00 removes a token created at exactly 10:00 and keeps one
            /// created at 10:01.
            /// </summary>
            internal int CleanOldTokens(DateTime? utcTooOld)
            {
                int ct = 0;
                // A null cutoff means flush everything, and the return value is 0 even when tokens
                // were cleared. This branch enumerates without taking _lockTokens, so callers must
                // already hold any needed lock.
                if (utcTooOld != null && _dictionaryTokens != null)
                {
                    // Keys are collected first and removed after the enumeration, because a
                    // Dictionary cannot be changed while it is being enumerated.
                    LinkedList<string> list = new LinkedList<string>();
                    if (0 < CountTokens)
                    {
                        foreach (var kvp in _dictionaryTokens)
                        {
                            if (kvp.Value.CreateTimeUtc <= utcTooOld)
                            {
                                list.AddLast(kvp.Key);
                            }
                        }
                    }
                    ct = list.Count;
                    if (0 < ct)
                    {
                        foreach (var s in list)
                        {
                            _dictionaryTokens.Remove(s);
                        }
                    }
                }
                else
                {
                    // This branch runs both for a null cutoff and when the dictionary is null. In
                    // the null-dictionary case CountTokens is 0 and nothing happens.
                    lock (_lockTokens)
                    {
                        if (0 < CountTokens)
                        {
                            _dictionaryTokens.Clear();
                        }
                    }
                }
                return ct;
            }

            /// <summary>
            /// Removes one token per pass until at most maxTokensToKeep remain, rescanning all
            /// tokens on each pass. Among tokens with the same creation time, the first one
            /// enumerated is chosen. Passing 0 empties the dictionary.
            /// </summary>
            internal void CleanOldestToken(int maxTokensToKeep)
            {
                lock (_lockTokens)
                {
                    // Pending (never-used) tokens are evicted before used ones, oldest first. A
                    // token in active use is removed only when no pending token remains.
                    while ((_dictionaryTokens?.Count ?? 0) > maxTokensToKeep)
                    {
                        TokenData o, oldest = null, oldestPending = null;
                        foreach (var kvp in _dictionaryTokens)
                        {
                            o = kvp.Value;
                            if (oldest == null || o.CreateTimeUtc < oldest.CreateTimeUtc)
                            {
                                oldest = o;
                            }
                            if (o.IsPending)
                            {
                                if (oldestPending == null || o.CreateTimeUtc < oldestPending.CreateTimeUtc)
                                {
                                    oldestPending = o;
                                }
                            }
                        }
                        // A pending token is chosen whenever one exists, however recent it is.
                        if (oldestPending != null)
                        {
                            _dictionaryTokens.Remove(oldestPending.Token);
                        }
                        else if (oldest != null)
                        {
                            _dictionaryTokens.Remove(oldest.Token);
                        }
                    }
                }
            }

            /// <summary>
            /// Merges a peer's copy of the same record and returns how many tokens were taken from
            /// it.
            /// </summary>
            public int Synchronize(MostRecentlyUsedData data, DateTime utcNow, int machineId)
            {
                // Self-synchronisation and sources with no tokens are no-ops.
                if (data == null || this == data || data._dictionaryTokens == null)
                {
                    return 0;
                }

                int ct = 0;

                // The incoming timestamp is capped at utcNow so a peer whose clock runs ahead
                // cannot push this record's modification time into the future.
                DateTime utcLastModified = data._lastModifiedTimeUtc;
                if (utcNow < utcLastModified)
                {
                    utcLastModified = utcNow;
                }
                // Tokens are merged only when the incoming data is strictly newer. Equal or older
                // data adds nothing and returns 0.
                if (utcLastModified > _lastModifiedTimeUtc)
                {
                    _lastModifiedTimeUtc = utcLastModified;

                    lock (_lockTokens)
                    {
                        // Created here when the local record had no tokens yet.
                        if (_dictionaryTokens == null)
                        {
                            _dictionaryTokens = new Dictionary<string, TokenData>();
                        }
                        TokenData td0;
                        foreach (var kvp in data._dictionaryTokens)
                        {
                            string token = kvp.Key;
                            // td1 is the peer's own object. When it is taken, it is stored as is
                            // rather than copied, so both records then share that TokenData
                            // instance.
                            TokenData td1 = kvp.Value;
                            // A token is taken when it is missing locally, or when it came from
                            // another machine and differs. Entries stamped with this machine's own
                            // ID never overwrite local state, since the local copy is
                            // authoritative.
                            if (!_dictionaryTokens.TryGetValue(token, out td0) || (td1.MachineId != machineId && !td1.Equals(td0)))
                            {
                                //... Add this data:
                                _dictionaryTokens[token] = td1;
                                ct++;
                            }
                        }

                        //... If new data/tokens were added, then clean old ones if necessary.
                        if (0 < ct)
                        {
                            // The cap here is the full limit, not limit-1, because no further
                            // token is about to be added.
                            CleanOldestToken(_maxTokensPerMachine);
                        }
                    }
                }

                return ct;
            }
        }

        /// <summary>
        /// Value of both machine lookups: the node that a restricted machine belongs to and, when
        /// FeederMachineJob knew the machine, its FeederMachine record.
        /// UpdateMachineToSyntheticLocationDictionary stores the same instance under the machine
        /// key and under the MAC address key.
        /// </summary>
        internal class MachineSyntheticNodeData
        {
            private short _syntheticLocationId;
            private FeederMachine _machine;

            public short SyntheticLocationId
            {
                get
                {
                    return _syntheticLocationId;
                }
                set
                {
                    _syntheticLocationId = value;
                }
            }

            public FeederMachine Machine
            {
                get
                {
                    return _machine;
                }
                set
                {
                    _machine = value;
                }
            }

            /// <summary>
            /// Machine defaults to null when no FeederMachine is known.
            /// </summary>
            public MachineSyntheticNodeData(short syntheticLocationId, FeederMachine machine = null)
            {
                _syntheticLocationId = syntheticLocationId;
                _machine = machine;
            }
        }

        /// <summary>
        /// Each limits object supplies the default that seeds its static field below through
        /// DefaultInt, and it is handed to the matching ConfigParameter in AddParameters.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterGeoCacheCleanupFreqSecLimits = new ConfigParameterIntegerLimits(86400, 3600, 604800);
        private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecPerTokenLimits = new ConfigParameterIntegerLimits(86400, 3600, 604800);
        private static readonly ConfigParameterIntegerLimits ParameterMinSecBeforeExpirationToGenerateNewTokenLimits = new ConfigParameterIntegerLimits(3600, 300, 14400);
        private static readonly ConfigParameterIntegerLimits ParameterMaxTokensPerMachineLimits = new ConfigParameterIntegerLimits(1, 1, 5);
        private static readonly ConfigParameterIntegerLimits ParameterMostRecentlyUsedMaxCacheSizeLimits = new ConfigParameterIntegerLimits(1000, 10, 100000);
        private static readonly ConfigParameterIntegerLimits ParameterMostRecentlyUsedMaxAgeSecLimits = new ConfigParameterIntegerLimits(900, 300, 86400);
        /// <summary>
        /// FeederJobType is a const, so this static initializer sees it even though it is declared
        /// later. The key works out to RunFreqSecSyntheticLocation.
        /// </summary>
        private static readonly string ParameterRunFreqSec = string.Format(CultureInfo.InvariantCulture, "RunFreqSec{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the dictionary feed for the {0}.", FeederJobType);
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(150, 60, 3600);
        /// <summary>
        /// Set by Init and cleared by Term, both under _lockSynthetic. Static callers such as Find
        /// read it without the lock.
        /// </summary>
        protected static FeederSyntheticLocationJob _instance;
        protected static object _lockSynthetic = new object();
        private const string FeederJobType = "SyntheticLocation";
        /// <summary>
        /// Shared by both SetResponseHeaderSchedulerHash overloads.
        /// </summary>
        private static readonly EncryptUtility EncryptHashMD5 = new EncryptUtility(EncryptUtility.Choice.MD5);
        /// <summary>
        /// Query-string parameter names read by GetMonitorResults and its BGP and enterprise
        /// helpers, and offered in the search form by CreateAdditionalTableRecordsForSearchOnClick.
        /// </summary>
        private const string MonitorParameterFlushMachine = "flush_machine";
        private const string MonitorParameterMachineName = "machine";
        private const string MonitorParameterMostRecentlyUsedIpAddress = "mruip";
        private const string MonitorParameterMostRecentlyUsedMachine = "mrum";
        private const string MonitorParameterShowBgpNodes = "show_bgp";
        private const string MonitorParameterShowBgpNodesByDivisionPrivate = "show_bgp_division_private";
        private const string MonitorParameterShowEnterpriseNodesByClient = "show_enterprise_clients";
        private const string MonitorParameterShowEnterpriseNodesByClientById = "enterprise_client";
        private const string MonitorParameterShowEnterpriseNodesByDivision = "show_enterprise_divisions";
        private const string MonitorParameterShowEnterpriseNodesByDivisionById = "enterprise_division";
        private const string MonitorParameterSyntheticPopulationId = "p";
        /// <summary>
        /// Field descriptions used to render the search-form rows for the BGP and enterprise views.
        /// </summary>
        private static MonitorParameter MonitorParameterShowBgpNodesObject = new MonitorParameter(MonitorParameterShowBgpNodes, "Show-BGP-Nodes", MonitorParameter.DataType.Boolean, null, 0);
        private static MonitorParameter MonitorParameterShowBgpNodesByDivisionPrivateObject = new MonitorParameter(MonitorParameterShowBgpNodesByDivisionPrivate, "Show-BGP-Nodes-by-Division-Private", MonitorParameter.DataType.Integer, null, 0);
        private static MonitorParameter MonitorParameterShowEnterpriseNodesByClientObject = new MonitorParameter(MonitorParameterShowEnterpriseNodesByClient, "Show-Enterprise-Nodes (by Client)", MonitorParameter.DataType.Boolean, null, 0);
        private static MonitorParameter MonitorParameterShowEnterpriseNodesByDivisionObject = new MonitorParameter(MonitorParameterShowEnterpriseNodesByDivision, "Show-Enterprise-Nodes (by Division)", MonitorParameter.DataType.Boolean, null, 0);
        /// <summary>
        /// File name handed to the base class; DoWorkWriting sends the written file to other
        /// servers under FileName.
        /// </summary>
        private const string FeederFileName = "feeder_synthetic_location.dat.gz";
        /// <summary>
        /// Version passed to BinaryFile.ReadWrite for both MRU cache files, on read and on write.
        /// </summary>
        private const byte MostRecentlyUsedDataFileVersion = 2;
        /// <summary>
        /// Both MRU cache files are stored under FileUtility.DirectoryCache.
        /// </summary>
        private const string MostRecentlyUsedFileNameIpAddresses = "feeder_synthetic_location_mru_ip_address_cache.dat.gz";
        private const string MostRecentlyUsedFileNameMachines = "feeder_synthetic_location_mru_ip_machine_cache.dat.gz";
        private const string ParameterGeoCacheCleanupFreqSec = "SyntheticLocationGeoCacheCleanupFreqSec";
        private const string ParameterGeoCacheCleanupFreqSecDescription = "Specifies the frequency in seconds to cleanup cached 'geo-cache' dictionaries.";
        private const string ParameterMaxAgeSecPerToken = "SyntheticLocationMaxAgeSecPerToken";
        private const string ParameterMaxAgeSecPerTokenDescription = "Specifies the max #-of-seconds a node machine token can be used before it expires.";
        private const string ParameterMinSecBeforeExpirationToGenerateNewToken = "SyntheticLocationMinSecBeforeExpirationToGenerateNewToken";
        private const string ParameterMinSecBeforeExpirationToGenerateNewTokenDescription = "Specifies the min #-of-seconds before a token expires to generate a new token.";
        private const string ParameterMaxTokensPerMachine = "SyntheticLocationMaxTokensPerMachine";
        private const string ParameterMaxTokensPerMachineDescription = "Specifies the max #-of-tokens to allow per node machine, for node machines that use MAC-Address validation.";
        private const string ParameterMostRecentlyUsedMaxCacheSize = "SyntheticLocationMostRecentlyUsedMaxCacheSize";
        private const string ParameterMostRecentlyUsedMaxCacheSizeDescription = "Specifies the max-# of most-recently used Ip-Address and Machine-to-Synthetic-Location-Id values to cache in memory.";
        private const string ParameterMostRecentlyUsedMaxAgeSec = "SyntheticLocationMostRecentlyUsedMaxAgeSec";
        private const string ParameterMostRecentlyUsedMaxAgeSecDescription = "Specifies the max-# of seconds for using most-recently used Ip-Address and Machine-to-Synthetic-Location-Id values.";
        /// <summary>
        /// Lets GetSyntheticLocationByIpAddressOrMachine fall back to the IP address when machine
        /// identification fails. It is off by default.
        /// </summary>
        private const string ParameterValidateByIPAddressOnly = "SyntheticLocationValidateByIPAddressOnly";

        private const string ParameterValidateByIPAddressOnlyDescription = "If true, then nodes can be validated based only on their IP address. This setting should be removed after the release of Elbrus.";
        private const bool ParameterValidateByIPAddressOnlyDefault = false;

        /// <summary>
        /// These statics are shared by every instance and read by the nested MostRecentlyUsedData.
        /// The config callbacks in AddParameters overwrite them when values are set.
        /// </summary>
        private static bool _validateByIPAddressOnly = ParameterValidateByIPAddressOnlyDefault;
        private static int _geoCacheCleanupFreqSec = ParameterGeoCacheCleanupFreqSecLimits.DefaultInt;
        private static int _maxAgeSecPerToken = ParameterMaxAgeSecPerTokenLimits.DefaultInt;
        private static int _maxTokensPerMachine = ParameterMaxTokensPerMachineLimits.DefaultInt;
        private static int _maxMostRecentlyUsedAgeSec = ParameterMostRecentlyUsedMaxAgeSecLimits.DefaultInt;
        private static int _maxMostRecentlyUsedCacheSize = ParameterMostRecentlyUsedMaxCacheSizeLimits.DefaultInt;
        private static int _minSecBeforeExpirationToGenerateNewToken = ParameterMinSecBeforeExpirationToGenerateNewTokenLimits.DefaultInt;
        /// <summary>
        /// Initialize copies this value into RunFrequencySec; nothing in this class copies it again
        /// afterwards.
        /// </summary>
        private static int _runFreqSecStatic = ParameterRunFreqSecLimits.DefaultInt;
        /// <summary>
        /// Starting capacities for the geo lookup dictionaries built on connected processes. 1001
        /// is also the minimum capacity of the MAC address lookup.
        /// </summary>
        private const int DictionaryCapacityAsnGlobal = 70001;
        private const int DictionaryCapacityCountry = 501;
        private const int DictionaryCapacityCountryState = 10001;
        private const int DictionaryCapacityGeographyCity = 1001;
        private const int DictionaryCapacityInternetServiceProvider = 501;
        private const int DictionaryCapacityLocationFacility = 101;
        private const int ListCapacityNodesExcludedFromOutageIspData = 101;
        /// <summary>
        /// True only on processes without a database connection that asked for MRU caching. It
        /// gates every MRU, token and machine lookup path.
        /// </summary>
        private bool _allowMRUCaching;
        /// <summary>
        /// Reset at the start of each DoWork and set by DoWorkReading, so DoWork knows whether this
        /// cycle loaded new node data.
        /// </summary>
        private bool _hasNewData;
        private bool _loadActiveOnly = true;
        private bool _loadPaused = false;
        private bool _loadRestrictedIpAddresses = false;
        private bool _loadRestrictedMachines = false;
        /// <summary>
        /// Stays MinValue until the first save, which makes the first qualifying DoWork save
        /// immediately.
        /// </summary>
        private DateTime _lastWriteToDiskUtc;
        /// <summary>
        /// Holds the time of the last geo cache flush, or MinValue before the first full feed that
        /// loaded nodes.
        /// </summary>
        private DateTime _nextTimeToFlushGeoCache;
        /// <summary>
        /// Guards the reference swap of the machine-name and MAC lookups and the reads of the
        /// machine-name lookup.
        /// </summary>
        private object _lockMachines = new object();
        private object _lockMostRecentlyFailedIPAddresses = new object();
        /// <summary>
        /// Guards both _dictionaryMostRecentlyUsedIPAddresses and _listMostRecentlyUsedIPAddresses,
        /// which are changed together.
        /// </summary>
        private object _lockMostRecentlyUsedIPAddresses = new object();
        private object _lockMostRecentlyUsedMachines = new object();
        private object _lockNodesExcludedFromOutageIspData = new object();
        /// <summary>
        /// Maps a MAC address to its node. It is null when no node has restricted machines, and
        /// GetSyntheticLocationByMacAddress reads it under _lockDictionary.
        /// </summary>
        private Dictionary<string, MachineSyntheticNodeData> _dictionaryMacAddressToNode;
        /// <summary>
        /// Maps a machine key to its node and is rebuilt as a whole by
        /// UpdateMachineToSyntheticLocationDictionary. Keys are MachineNameMACAddressKey values
        /// from restricted machine data.
        /// </summary>
        private Dictionary<string, MachineSyntheticNodeData> _dictionaryMachineToSyntheticLocation;
        private Dictionary<string, MostRecentlyUsedData> _dictionaryMostRecentlyUsedIPAddresses;
        /// <summary>
        /// Maps a machine name to its MRU record with tokens. It is null unless machine caching was
        /// requested, and every user checks for null.
        /// </summary>
        private Dictionary<string, MostRecentlyUsedData> _dictionaryMostRecentlyUsedMachines;
        /// <summary>
        /// Addresses that recently failed the full IP check, capped at the MRU cache size.
        /// </summary>
        private Dictionary<string, MostRecentlyFailedData> _dictionaryMostRecentlyFailedIPAddresses;
        /// <summary>
        /// Geo lookup caches filled on connected processes. They hold null results too and are
        /// cleared every _geoCacheCleanupFreqSec seconds.
        /// </summary>
        private Dictionary<int, AsnGlobal> _dictionaryAsnGlobal;
        private Dictionary<int, GeographyCity> _dictionaryGeographyCity;
        private Dictionary<short, Country> _dictionaryCountry;
        private Dictionary<int, CountryState> _dictionaryCountryState;
        private Dictionary<int, InternetServiceProvider> _dictionaryInternetServiceProvider;
        private Dictionary<int, LocationFacility> _dictionaryLocationFacility;
        /// <summary>
        /// Maps a node ID to its monitor package and is rebuilt by UpdateCaches. It is null when no
        /// active node has a package or the package job is absent.
        /// </summary>
        private IDictionary<int, FeederSyntheticMonitorPackage> _dictionaryEnterpriseNodePackages;
        protected FeederMachineJob _feederMachineJob;
        protected FeederSyntheticLocationGroupJob _feederSyntheticLocationGroupJob;
        /// <summary>
        /// UpdateCaches derives these from the node dictionary and replaces them by reference, so
        /// readers use them without locks.
        /// </summary>
        private Dictionary<short, FeederSyntheticLocation> _dictionaryBgpNodesPublic;
        private Dictionary<int, Dictionary<short, FeederSyntheticLocation>> _dictionaryBgpNodesByDivisionPrivate;
        private Dictionary<int, Dictionary<short, FeederSyntheticLocation>> _dictionaryEnterpriseAnyOrPrivateNodesByClient;
        private Dictionary<int, Dictionary<short, FeederSyntheticLocation>> _dictionaryEnterpriseAnyOrPrivateNodesByDivision;
        /// <summary>
        /// Insertion-ordered twin of _dictionaryMostRecentlyUsedIPAddresses. Its order decides
        /// which IP entries are evicted first, and it is what gets saved to disk.
        /// </summary>
        private List<MostRecentlyUsedData> _listMostRecentlyUsedIPAddresses;
        /// <summary>
        /// Node IDs flagged as excluded from ISP outage data, replaced under their lock by
        /// UpdateCaches.
        /// </summary>
        private List<long> _listNodesExcludedFromOutageIspData;
        private SynchronizerJob _synchronizerJob;
        /// <summary>
        /// Fixed from _maxMostRecentlyUsedAgeSec in the constructor; later config changes to that
        /// value do not change this span.
        /// </summary>
        private TimeSpan _spanMostRecentlyUsedMaxAgeSec;
        /// <summary>
        /// Lazily built WebPageTest metadata. UpdateCaches clears the JSON half, which is the field
        /// GetWebPageTestMetadata checks.
        /// </summary>
        private HashSet<short> _wptUniquePopulationsCache;
        private JsonObject _wptNodeMetadataCache;
        public static FeederSyntheticLocationJob Instance
        {
            get
            {
                return _instance;
            }
        }

        public static int MaxAgeSecPerToken
        {
            get
            {
                return _maxAgeSecPerToken;
            }
        }

        /// <summary>
        /// The setter passes the value through the limits' Validate, while the config callback in
        /// AddParameters assigns ValueInt directly.
        /// </summary>
        public static int MaxTokensPerMachine
        {
            get
            {
                return _maxTokensPerMachine;
            }
            set
            {
                _maxTokensPerMachine = ParameterMaxTokensPerMachineLimits.Validate(value);
            }
        }

        public static bool ValidateByIpAddressOnly
        {
            get
            {
                return _validateByIPAddressOnly;
            }
            set
            {
                _validateByIPAddressOnly = value;
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers cannot change the cached list. It is
        /// null before UpdateCaches has run.
        /// </summary>
        public long[] ArrayNodesExcludedFromSonarIspOutages
        {
            get
            {
                lock (_lockNodesExcludedFromOutageIspData)
                {
                    return _listNodesExcludedFromOutageIspData?.ToArray();
                }
            }
        }

        /// <summary>
        /// These counts read the current reference without a lock. UpdateCaches swaps whole
        /// dictionaries, so a count always reflects one complete build.
        /// </summary>
        public int CountBgpNodes
        {
            get
            {
                return _dictionaryBgpNodesPublic?.Count ?? 0;
            }
        }

        public int CountBgpNodesByDivisionPrivate
        {
            get
            {
                return _dictionaryBgpNodesByDivisionPrivate?.Count ?? 0;
            }
        }

        public int CountEnterpriseNodePackages
        {
            get
            {
                return _dictionaryEnterpriseNodePackages?.Count ?? 0;
            }
        }

        public int CountEnterpriseAnyOrPrivateNodesByClient
        {
            get
            {
                return _dictionaryEnterpriseAnyOrPrivateNodesByClient?.Count ?? 0;
            }
        }

        public int CountEnterpriseAnyOrPrivateNodesByDivision
        {
            get
            {
                return _dictionaryEnterpriseAnyOrPrivateNodesByDivision?.Count ?? 0;
            }
        }

        /// <summary>
        /// Number of machine keys in the lookup; 0 when caching is off and the lookup was never
        /// built.
        /// </summary>
        public int CountMachinesToSyntheticLocations
        {
            get
            {
                lock (_lockMachines)
                {
                    return _dictionaryMachineToSyntheticLocation?.Count ?? 0;
                }
            }
        }

        public int CountMostRecentlyUsedIPAddresses
        {
            get
            {
                lock (_lockMostRecentlyUsedIPAddresses)
                {
                    return _listMostRecentlyUsedIPAddresses?.Count ?? 0;
                }
            }
        }

        public int CountMostRecentlyUsedMachines
        {
            get
            {
                lock (_lockMostRecentlyUsedMachines)
                {
                    return _dictionaryMostRecentlyUsedMachines?.Count ?? 0;
                }
            }
        }

        /// <summary>
        /// A value set here lasts until the next UpdateCaches rebuilds the package map.
        /// </summary>
        public IDictionary<int, FeederSyntheticMonitorPackage> DictionaryEnterpriseNodePackages
        {
            get
            {
                return _dictionaryEnterpriseNodePackages;
            }
            set
            {
                _dictionaryEnterpriseNodePackages = value;
            }
        }

        /// <summary>
        /// Exposes the base class list of loaded nodes directly, not a copy.
        /// </summary>
        public IList<FeederSyntheticLocation> ListData
        {
            get
            {
                return _list;
            }
        }

        public bool LoadActiveOnly
        {
            get
            {
                return _loadActiveOnly;
            }
            set
            {
                _loadActiveOnly = value;
            }
        }

        /// <summary>
        /// When true, the feed query also keeps private nodes, as the filters in DoWorkWritingQuery
        /// show.
        /// </summary>
        public bool LoadPaused
        {
            get
            {
                return _loadPaused;
            }
            set
            {
                _loadPaused = value;
            }
        }

        /// <summary>
        /// When true, each full feed that loads nodes also loads each node's restricted IP ranges.
        /// </summary>
        public bool LoadRestrictedIpAddresses
        {
            get
            {
                return _loadRestrictedIpAddresses;
            }
            set
            {
                _loadRestrictedIpAddresses = value;
            }
        }

        /// <summary>
        /// When true, each full feed that loads nodes also loads the restricted machines assigned
        /// to nodes.
        /// </summary>
        public bool LoadRestrictedMachines
        {
            get
            {
                return _loadRestrictedMachines;
            }
            set
            {
                _loadRestrictedMachines = value;
            }
        }

        public override string MonitorName
        {
            get
            {
                return "synthetic-location";
            }
        }

        /// <summary>
        /// The MRU help lines appear only when caching is enabled, and the mrum and mruip lines
        /// only when those caches hold entries.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "Displays either the {0} totals or a specific {0}'s detailed information  " +
                    "via the parameter 'id', provided that the process is not a feeder process." +
                    "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', " +
                    "provided the class type possesses an 'IName' interface." +
                    "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: " + "json, csv, binary, binarygzip" +
                    (_allowMRUCaching ? 
                        "\nUse the 'machine' parameter to retrieve the node (if any) that's associated to a particular Machine." +
                        (0 < CountMostRecentlyUsedMachines ?
                            "\nUse the 'mrum' parameter to retrieve cached MRU Machine data by a regular expression to use upon the MRU Machine names." :
                            string.Empty
                        ) +
                        (0 < CountMostRecentlyUsedIPAddresses ?
                            "\nUse the 'mruip' parameter to retrieve cached MRU IP-Address data by a regular expression to use upon the MRU IP-Addresses." :
                            string.Empty
                        ) +
                        "\nSet the 'flush_machine' parameter to 1 to flush a particular machine's MRU token data." 
                    : string.Empty) +
                    "\nUse the 'p' parameter to retrieve nodes by the Synthetic-Population ID." +
                    "\nSet the 'show_bgp' parameter to 1 to view the set of cached BGP nodes." +
                    "\nSet the 'show_bgp_division_private' to retrieve private BGP nodes for a particular Division ID." +
                    "\nSet the 'show_enterprise_clients' parameter to 1 to view the set of cached Enterprise-Any-or-Private nodes by Client." +
                    "\nSet the 'show_enterprise_divisions' parameter to 1 to view the set of cached Enterprise-Any-or-Private nodes by Division." +
                    string.Empty,
                    FeederJobType);
            }
        }

        /// <summary>
        /// Registers this job's settings. Each callback only writes one static field, so a value
        /// reaches the running job only where the code reads that static. The run frequency is read
        /// once in Initialize, so a value set after that does not reach RunFrequencySec.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter cp;

            cp = new ConfigParameter(
                //... Key:
                ParameterRunFreqSec,
                //... Description:
                ParameterRunFreqSecDescription,
                //... Limits:
                ParameterRunFreqSecLimits
            );
            cp.OnSetValue += (sender, e) =>
            {
                _runFreqSecStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(cp);

            cp = new ConfigParameter(
                //... Key:
                ParameterGeoCacheCleanupFreqSec,
                //... Description:
                ParameterGeoCacheCleanupFreqSecDescription,
                //... Limits:
                ParameterGeoCacheCleanupFreqSecLimits
            );
            cp.OnSetValue += (sender, e) =>
            {
                // Read on every full feed, so a change applies from the next geo cache check.
                _geoCacheCleanupFreqSec = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(cp);

            cp = new ConfigParameter(
                //... Key:
                ParameterMaxAgeSecPerToken,
                //... Description:
                ParameterMaxAgeSecPerTokenDescription,
                //... Limits:
                ParameterMaxAgeSecPerTokenLimits
            );
            cp.OnSetValue += (sender, e) =>
            {
                // Read live by ValidateToken and by the machine cache pruning in
                // ReadWriteMostRecentlyUsedMachines.
                _maxAgeSecPerToken = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(cp);

            cp = new ConfigParameter(
                //... Key:
                ParameterMaxTokensPerMachine,
                //... Description:
                ParameterMaxTokensPerMachineDescription,
                //... Limits:
                ParameterMaxTokensPerMachineLimits
            );
            cp.OnSetValue += (sender, e) =>
            {
                // Read live by AddToken, Synchronize and the token-issuing path of
                // GetSyntheticLocationByIpAddressOrMachine.
                _maxTokensPerMachine = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(cp);

            cp = new ConfigParameter(
                //... Key:
                ParameterMostRecentlyUsedMaxCacheSize,
                //... Description:
                ParameterMostRecentlyUsedMaxCacheSizeDescription,
                //... Limits:
                ParameterMostRecentlyUsedMaxCacheSizeLimits
            );
            cp.OnSetValue += (sender, e) =>
            {
                // Eviction reads this live. The constructor also uses it for initial capacities.
                _maxMostRecentlyUsedCacheSize = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(cp);

            cp = new ConfigParameter(
                //... Key:
                ParameterMostRecentlyUsedMaxAgeSec,
                //... Description:
                ParameterMostRecentlyUsedMaxAgeSecDescription,
                //... Limits:
                ParameterMostRecentlyUsedMaxAgeSecLimits
            );
            cp.OnSetValue += (sender, e) =>
            {
                // Converted to a TimeSpan once in the constructor, so later changes do not reach
                // _spanMostRecentlyUsedMaxAgeSec.
                _maxMostRecentlyUsedAgeSec = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(cp);

            cp = new ConfigParameter(
                //... Key:
                ParameterMinSecBeforeExpirationToGenerateNewToken,
                //... Description:
                ParameterMinSecBeforeExpirationToGenerateNewTokenDescription,
                //... Limits:
                ParameterMinSecBeforeExpirationToGenerateNewTokenLimits
            );
            cp.OnSetValue += (sender, e) =>
            {
                // Read live by ValidateToken when deciding whether a replacement is due.
                _minSecBeforeExpirationToGenerateNewToken = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(cp);

            // BoolConfigParameter takes the setter delegate directly instead of an OnSetValue
            // handler.
            parameters.Add(new BoolConfigParameter(
                ParameterValidateByIPAddressOnly,
                ParameterValidateByIPAddressOnlyDescription,
                ParameterValidateByIPAddressOnlyDefault,
                x => { _validateByIPAddressOnly = x; }
            ));
        }

        public static FeederSyntheticLocationJob Init(bool useConnection)
        {
            // The single-argument overload enables MRU caching only for non-connected processes
            // and never enables machine token caching.
            return Init(useConnection, false, !useConnection, false);
        }

        /// <summary>
        /// Creates the singleton under _lockSynthetic and registers it with MonitorQuerySingleton
        /// so that the monitor pages can find it.
        /// </summary>
        public static FeederSyntheticLocationJob Init(bool useConnection, bool useConnectionWithDictionary, bool allowMRUCaching = true, bool allowMRUMachineCaching = false)
        {
            lock (_lockSynthetic)
            {
                if (_instance == null)
                {
                    _instance = new FeederSyntheticLocationJob(useConnection, useConnectionWithDictionary, allowMRUCaching, allowMRUMachineCaching);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    // A second Init without Term throws, so only one instance ever exists.
                    throw new MivoRia.Common.Core.Utility.SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        /// <summary>
        /// Only drops the static reference. The instance added to MonitorQuerySingleton in Init is
        /// not removed here, and Init may run again afterwards.
        /// </summary>
        public static void Term()
        {
            lock (_lockSynthetic)
            {
                if (_instance != null)
                {
                    _instance = null;
                }
            }
        }

        /// <summary>
        /// Returns false and leaves cityOrIspId unchanged when the node is not in the validated
        /// dictionary.
        /// </summary>
        public static bool TryGetCityOrIspIdFromValidatedSyntheticLocationDictionary(
            short syntheticLocationId,
            IDictionary<short, long> dictionarySyntheticLocationIdsValidated,//... cityOrIspId in upper 4-bytes, asgLocationId in lower 4-bytes
            AvailableRoundRobinType roundRobinType,
            ref int cityOrIspId)
        {
            long l;
            bool b = dictionarySyntheticLocationIdsValidated.TryGetValue(syntheticLocationId, out l);
            if (b)
            {
                if (roundRobinType != AvailableRoundRobinType.LocationFacility)
                {
                    // The packed value holds the city-or-ISP ID in the upper 32 bits and the
                    // facility ID in the lower 32 bits. For example, 0x0000_0007_0000_0003 yields
                    // 7 here and 3 on the facility branch.
                    cityOrIspId = (int)(l >> 32);               //... upper 4-bytes.
                }
                else
                {
                    // Masking with uint.MaxValue keeps the low 32 bits, and the cast to int
                    // reinterprets them. A low half of 0xFFFFFFFF therefore becomes -1.
                    cityOrIspId = (int)(l & uint.MaxValue);     //... lower 4-bytes.
                }
            }
            return b;
        }

        /// <summary>
        /// Builds the order in which nodes are handed out round-robin, spreading consecutive picks
        /// across the sorted range instead of walking it in order. Worked example for sorted
        /// [1,2,3,4,5]: h is 3, the picks are 3, 1, 5 and 2, and 4 is left, so the result is
        /// [3,1,5,2,4]. An empty dictionary returns an empty list.
        /// </summary>
        public static IList<short> CreateSyntheticLocationListForRoundRobin(IDictionary<short, FeederSyntheticLocation> dictionarySyntheticLocationsValidated)
        {
            int c = dictionarySyntheticLocationsValidated.Count;
            List<short> l = new List<short>(c);
            l.AddRange(dictionarySyntheticLocationsValidated.Keys);
            l.Sort();

            // With fewer than 4 IDs the sorted order is returned unchanged. From 4 up, the list is
            // reordered by repeatedly taking the element h-1 steps past the previous pick,
            // wrapping to the head when the end is reached.
            if (4 <= c)
            {
                List<short> l2 = new List<short>(c);

                // Adding 0.000001 before Math.Round makes an exact .5 round up rather than to
                // even. For c=5, h=3, and for c=4, h=2.
                int i, h = (int)Math.Round((c + 0.000001) / 2);//...Use halfway point, rounding towards high.
                LinkedList<short> ll = new LinkedList<short>(l);
                LinkedListNode<short> n = ll.First, n2 = n;
                // Each pass removes one node from the linked list and appends it to l2. The loop
                // stops when one node is left, and that node is appended after the loop.
                do
                {
                    // Counts h nodes forward from n2, with n2 itself as the first, so h-1 steps
                    // are taken.
                    for (i = 0; true;)
                    {
                        // After the tail is picked, or a step runs off the end, n2 is null and
                        // counting continues from the head.
                        if (n2 == null)
                        {
                            n2 = n;
                        }
                        if (++i >= h)
                        {
                            break;
                        }
                        n2 = n2.Next;
                    }

                    // Worked example with sorted [1,2,3,4]: h=2, and the picks are 2, 4, 3, then 1
                    // remains, giving [2,4,3,1].
                    l2.Add(n2.Value);
                    LinkedListNode<short> n3 = n2.Next;
                    ll.Remove(n2);
                    n2 = n3;
                    n = ll.First;
                } while (n.Next != null);

                // The last remaining node is appended after the loop.
                l2.Add(n.Value);
                l = l2;
            }

            return l;
        }

        /// <summary>
        /// Maps each node ID to its position in the round-robin order, or returns null for a null
        /// or empty input. For sorted IDs [1,2,3,4] the order is [2,4,3,1], so 2 maps to 0, 4 to 1,
        /// 3 to 2 and 1 to 3.
        /// </summary>
        public static IDictionary<short, int> CreateSyntheticLocationDictionaryForRoundRobin(IDictionary<short, FeederSyntheticLocation> dictionarySyntheticLocationsValidated)
        {
            int c = dictionarySyntheticLocationsValidated?.Count ?? 0;
            if( c == 0)
            {
                return null;
            }
            
            int i = 0;
            // Capacity of 1+c so all c IDs fit without a resize.
            IDictionary<short, int> d = new Dictionary<short, int>(1 + c);

            IList<short> l = CreateSyntheticLocationListForRoundRobin(dictionarySyntheticLocationsValidated);
            for (int j = 0; j < c; j++)
            {
                // Each node's value is its position in the round-robin order, not its rank in
                // sorted order.
                d[l[j]] = i++;
            }

            return d;
        }

        /// <summary>
        /// Groups the round-robin order by city, or by ISP for LocationFacility, and numbers the
        /// nodes within each group. Example: with order [2,4,3,1], nodes 2 and 3 in city 10, and
        /// nodes 4 and 1 in city 20, city 10 maps 2 to 0 and 3 to 1, and city 20 maps 4 to 0 and 1
        /// to 1. Returns null for a null or empty input.
        /// </summary>
        public static IDictionary<int, IDictionary<short, int>> CreateSyntheticLocationDictionaryForRoundRobinCityOrIsp(IDictionary<short, FeederSyntheticLocation> dictionarySyntheticLocationsValidated, AvailableRoundRobinType roundRobinType)
        {
            int c = dictionarySyntheticLocationsValidated?.Count ?? 0;
            if (c == 0)
            {
                return null;
            }
            // For LocationFacility the grouping key is InternetServiceProviderId, not a facility
            // or client ID, even though the variable name suggests otherwise.
            bool useCityId = (roundRobinType != AvailableRoundRobinType.LocationFacility);
            int cityOrLfClientId;
            FeederSyntheticLocation sl;
            IDictionary<short, int> d;
            IDictionary<int, IDictionary<short, int>> d2 = new Dictionary<int, IDictionary<short, int>>(1 + c);

            IList<short> l = CreateSyntheticLocationListForRoundRobin(dictionarySyntheticLocationsValidated);
            for (int i = 0; i < c; i++)
            {
                short syntheticLocationId = l[i];
                if (dictionarySyntheticLocationsValidated.TryGetValue(syntheticLocationId, out sl))
                {
                    if (useCityId)
                    {
                        cityOrLfClientId = sl.GeographyCityId;
                    }
                    else
                    {
                        cityOrLfClientId = sl.InternetServiceProviderId;
                    }

                    if (!d2.TryGetValue(cityOrLfClientId, out d))
                    {
                        d = new Dictionary<short, int>();
                        d2.Add(cityOrLfClientId, d);
                    }

                    // d.Count is read before the insert, so IDs inside each city or ISP group get
                    // consecutive ordinals 0,1,2 in round-robin order.
                    d[syntheticLocationId] = d.Count;
                }
            }

            return d2;
        }

        /// <summary>
        /// Static shortcut to the singleton's indexer; returns null when Init has not run.
        /// </summary>
        public static FeederSyntheticLocation Find(short id)
        {
            FeederSyntheticLocation sl = null;
            if (_instance != null)
            {
                sl = _instance[id];
            }
            return sl;
        }

        /// <summary>
        /// Always throws InvalidMachineRequestException. The message names the address and the
        /// machine header and marks whichever ID failed parsing with "(invalid)". The MAC part
        /// appears only when a MAC header was sent. extraInfo goes directly before the final
        /// period, with no separator.
        /// </summary>
        public static void ThrowInvalidNodeException(
            HttpHeaderUtility.InvalidMachineReason invalidReason,
            string userHostAddress,
            string headerIdMachineName,
            string headerIdMACAddress,
            bool isMachineValid = true,
            bool isMACAddressValid = true,
            string extraInfo = null,
            bool wasInvalidRequestRecorded = false)
        {
            throw new InvalidMachineRequestException(
                invalidReason,
                string.Format(
                    CultureInfo.InvariantCulture,
                    "UserHostAddress ({0}), {1} ({2}{3}){4} is an unrecognized node{5}.",
                    userHostAddress,
                    HttpHeaderUtility.HttpHeaderIdMachineName,
                    headerIdMachineName,
                    isMachineValid ? string.Empty : " (invalid)",
                    !string.IsNullOrEmpty(headerIdMACAddress) ?
                        string.Format(
                            CultureInfo.InvariantCulture,
                            ", {0} ({1}{2})",
                            HttpHeaderUtility.HttpHeaderIdMACAddress,
                            headerIdMACAddress,
                            isMACAddressValid ? string.Empty : " (invalid)") :
                        string.Empty,
                    extraInfo),
                    wasInvalidRequestRecorded);
        }

        /// <summary>
        /// Always throws ArgumentException whose message names the address, the machine header, the
        /// MAC header when present, the node and the rejected token.
        /// </summary>
        public static void ThrowInvalidTokenException(
            string userHostAddress,
            string headerIdMachineName,
            string headerIdMACAddress,
            short syntheticLocationId,
            string token)
        {
            throw new ArgumentException(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "UserHostAddress ({0}), {1} ({2}){3} for node #{4} has an invalid token ('{5}').",
                    userHostAddress,
                    HttpHeaderUtility.HttpHeaderIdMachineName,
                    headerIdMachineName,
                    !string.IsNullOrEmpty(headerIdMACAddress) ?
                        string.Format(
                            CultureInfo.InvariantCulture,
                            ", {0} ({1})",
                            HttpHeaderUtility.HttpHeaderIdMACAddress,
                            headerIdMACAddress) :
                        string.Empty,
                    syntheticLocationId,
                    token));
        }

        /// <summary>
        /// Thin wrapper over HttpHeaderUtility.ValidateMachineIdentifier. Validity comes back
        /// through the out flag and the parsed name as the result.
        /// </summary>
        public static string GetMachineName(string headerIdMachineName, DateTime utcNow, out bool isMachineValid, ref HttpHeaderUtility.InvalidMachineReason invalidReason)
        {
            string machineName = null;
            isMachineValid = HttpHeaderUtility.ValidateMachineIdentifier(utcNow, headerIdMachineName, out machineName, ref invalidReason);
            return machineName;
        }

        /// <summary>
        /// The MAC header yields both the MAC address, returned here, and the client's token,
        /// returned through token, from a single ValidateMACAddressIdentifier call.
        /// </summary>
        public static string GetMACAddress(string headerIdMACAddress, DateTime utcNow, out bool isMACAddressValid, out string token, ref HttpHeaderUtility.InvalidMachineReason invalidReason)
        {
            string token2 = null;
            isMACAddressValid = HttpHeaderUtility.ValidateMACAddressIdentifier(utcNow, headerIdMACAddress, out token2, out token, ref invalidReason);
            return token2;
        }

        public static string GenerateToken()
        {
            // Tokens are upper-case GUID strings, which are unique but not derived from any
            // secret.
            return Guid.NewGuid().ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Sets the scheduler hash header to the Base64 text of EncryptHashMD5's result for the
        /// bytes. Nothing is set for null data or a null response.
        /// </summary>
        public static void SetResponseHeaderSchedulerHash(IHttpResponseAdapter response, byte[] data)
        {
            if (data != null && response != null)
            {
                response.SetHeader(HttpHeaderUtility.HttpHeaderSchedulerHash, Convert.ToBase64String(EncryptHashMD5.Encrypt(data)));
            }
        }

        /// <summary>
        /// String overload of the same header; an empty string also sets nothing.
        /// </summary>
        public static void SetResponseHeaderSchedulerHash(IHttpResponseAdapter response, string data)
        {
            if (!string.IsNullOrEmpty(data) && response != null)
            {
                response.SetHeader(HttpHeaderUtility.HttpHeaderSchedulerHash, Convert.ToBase64String(EncryptHashMD5.Encrypt(data)));
            }
        }

        /// <summary>
        /// Non-success codes are sent as their integer value in decimal text.
        /// </summary>
        public static void SetResponseHeaderSchedulerStatusCode(IHttpResponseAdapter response, AvailableSchedulerStatusCode statusCode)
        {
            // A success status sends no header; clients treat a missing header as success.
            if (statusCode != AvailableSchedulerStatusCode.Success)
            {
                response.SetHeader(HttpHeaderUtility.HttpHeaderSchedulerStatusCode, ((int)statusCode).ToString());
            }
        }

        /// <summary>
        /// Sends a token to the client. Nothing is set for an empty token or a null response.
        /// </summary>
        public static void SetResponseHeaderSchedulerToken(IHttpResponseAdapter response, string token)
        {
            if (!string.IsNullOrEmpty(token) && response != null)
            {
                response.SetHeader(HttpHeaderUtility.HttpHeaderSchedulerToken, token);
            }
        }

        /// <summary>
        /// Runs the base feed cycle. On MRU-caching processes it then saves and prunes the caches
        /// at most every 300 seconds, and rebuilds the machine lookup when new data arrived. With
        /// caching on in unit test mode, there is no disk I/O and the lookup is rebuilt on every
        /// call.
        /// </summary>
        public override bool DoWork()
        {
            // Reset before base.DoWork, which may call DoWorkReading and set it again.
            _hasNewData = false;
            bool b = base.DoWork();

            if (_allowMRUCaching)
            {
                if (!IsInUnitTestMode)
                {
                    DateTime utcNow = DateTime.UtcNow;
                    // The MRU caches are persisted and pruned at most once every 300 seconds, and
                    // immediately on the first run.
                    if (_lastWriteToDiskUtc.Equals(DateTime.MinValue) || (utcNow - _lastWriteToDiskUtc).TotalSeconds >= 300)
                    {
                        _lastWriteToDiskUtc = utcNow;
                        ReadWriteMostRecentlyUsedMachines(false);
                        ReadWriteMostRecentlyUsedIpAddresses(false);
                        CleanMostRecentlyFailedIpAddresses();
                    }
                    // The machine lookup is rebuilt only when this cycle read new node data,
                    // because its source is the node dictionary.
                    if (_hasNewData)
                    {
                        UpdateMachineToSyntheticLocationDictionary();
                    }
                }
                else
                {
                    UpdateMachineToSyntheticLocationDictionary();
                }
            }

            return b;
        }

        /// <summary>
        /// Checks query parameters in a fixed precedence: mrum (flush or regex search), then mruip,
        /// then machine, then the BGP views, then the enterprise views, and finally the base
        /// listing. The first one that yields a result writes the page.
        /// </summary>
        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter w = new HtmlWriter();
            MonitorFormat format = MonitorFormat.Default;
            int ict;
            string s = null, machineName = null;
            MostRecentlyUsedData mru = null;
            FeederSyntheticLocation sl = null;
            MachineSyntheticNodeData msnd;
            List<MostRecentlyUsedData> searchMatches = null;
            Regex r;
            bool isSearchCachedMru = false;
            int flushedTokenCount = 0;


            // MRU and machine parameters are ignored entirely on processes without caching.
            if (_allowMRUCaching && parameters != null)
            {
                if (_dictionaryMostRecentlyUsedMachines != null)
                {
                    if (parameters.TryGetValue(MonitorParameterMostRecentlyUsedMachine, out s) && !string.IsNullOrEmpty(s))
                    {
                        // flush_machine=1 together with mrum does an exact-name flush of that
                        // machine's tokens; otherwise mrum is used as a regex search.
                        if (parameters.TryGetValue(MonitorParameterFlushMachine, out string flushMachine) && flushMachine.Equals("1"))
                        {
                            //... Flush/remove machine's MRU data.
                            lock (_lockMostRecentlyUsedMachines)
                            {
                                if (_dictionaryMostRecentlyUsedMachines.TryGetValue(s, out mru))
                                {
                                    // Passing null flushes every token of this machine while
                                    // keeping the record itself in the cache.
                                    flushedTokenCount = mru.CleanOldTokens(null);
                                    searchMatches = new List<MostRecentlyUsedData>();
                                    searchMatches.Add(mru);
                                }
                            }
                        }
                        else
                        {
                            //... Search derived cached MRU data.
                            r = StringUtility.OptimizeRegularExpression(s, RegexOptions.IgnoreCase);
                            // When no regex comes back, searchMatches stays null and the later
                            // parameters are tried.
                            if (r != null)
                            {
                                searchMatches = new List<MostRecentlyUsedData>();
                                isSearchCachedMru = true;
                                lock (_lockMostRecentlyUsedMachines)
                                {
                                    // The whole machine cache is scanned under its lock, matching
                                    // the regex against each record's Name.
                                    foreach(var kvp in _dictionaryMostRecentlyUsedMachines)
                                    {
                                        mru = kvp.Value;
                                        if (r.Match(mru.Name).Success)
                                        {
                                            searchMatches.Add(mru);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (_listMostRecentlyUsedIPAddresses != null)
                {
                    // A mrum search that produced a regex takes precedence even when it matched
                    // nothing, because it leaves an empty list rather than null.
                    if (searchMatches == null)
                    {
                        if (parameters.TryGetValue(MonitorParameterMostRecentlyUsedIpAddress, out s) && !string.IsNullOrEmpty(s))
                        {
                            r = StringUtility.OptimizeRegularExpression(s, RegexOptions.IgnoreCase);
                            if (r != null)
                            {
                                searchMatches = new List<MostRecentlyUsedData>();
                                lock (_lockMostRecentlyUsedIPAddresses)
                                {
                                    ict = _listMostRecentlyUsedIPAddresses.Count;
                                    if (0 < ict)
                                    {
                                        // The list is re-created with the cache count as its
                                        // capacity; an empty cache leaves the empty list made
                                        // above.
                                        searchMatches = new List<MostRecentlyUsedData>(ict);
                                        for (int i = 0; i < ict; i++)
                                        {
                                            mru = _listMostRecentlyUsedIPAddresses[i];
                                            if (r.Match(mru.Name).Success)
                                            {
                                                searchMatches.Add(mru);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (searchMatches == null)
                {
                    if (parameters.ContainsKey(MonitorParameterMachineName))
                    {
                        // Machine lookups are case-insensitive because keys are stored
                        // upper-cased.
                        machineName = parameters[MonitorParameterMachineName].ToUpperInvariant();
                        lock (_lockMachines)
                        {
                            // An unknown machine leaves msnd null, and the page then falls through
                            // to the other views.
                            _dictionaryMachineToSyntheticLocation.TryGetValue(machineName, out msnd);
                        }
                        if (msnd != null)
                        {
                            sl = this[msnd.SyntheticLocationId];
                        }
                    }
                }
            }

            if (searchMatches != null)
            {
                // The title records which parameter produced the list, together with its pattern.
                w.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}:{1}={2}{3}",
                    MonitorName,
                    isSearchCachedMru ? MonitorParameterMostRecentlyUsedMachine : MonitorParameterMostRecentlyUsedIpAddress,
                    s,
                    0 < flushedTokenCount ? string.Format(
                        CultureInfo.InvariantCulture,
                        "|{0}=1",
                        MonitorParameterFlushMachine) : 
                        string.Empty)));
                // The summary table shows the match count, plus the flushed count when it is
                // positive.
                w.Table().TableKeyValueRecord("Count-Search", searchMatches.Count);
                if (0 < flushedTokenCount)
                {
                    w.TableKeyValueRecord("Flushed-Tokens", flushedTokenCount);
                }
                w.TableEnd();
                // Matching records are rendered as one pivoted table.
                w.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<MostRecentlyUsedData>(format, searchMatches));
                w.BodyEndHtmlEnd();
            }
            else if (sl != null)
            {
                w.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName + ":machine=" + machineName));
                w.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, sl));
                w.BodyEndHtmlEnd();
            }
            else if (!GetMonitorResultsBgpNodes(parameters, responseContext, w, format) && !GetMonitorResultsEnterpriseAnyOrPrivateNodes(parameters, responseContext, w, format))
            {
                // The base listing is appended only when neither the BGP view nor the enterprise
                // view handled the parameters.
                w.Append(base.GetMonitorResults(parameters, responseContext));
            }
            return w.ToString();
        }

        /// <summary>
        /// Settings appear on connected processes. Cache counts appear on non-connected processes
        /// or ones connected with a dictionary, and MRU counts only on non-connected processes with
        /// caching.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();

            bool useConnection = UseConnection;
            if (useConnection)
            {
                html.Bold("settings:").Br();
                html.Table().TableKeyValueHeader();
                html.TableKeyValueRecord("Load-Active-Only", _loadActiveOnly);
                html.TableKeyValueRecord("Load-Read-Only", _loadPaused);
                html.TableKeyValueRecord("Load-Restricted-IP-Addresses", _loadRestrictedIpAddresses);
                html.TableKeyValueRecord("Load-Restricted-Machines", _loadRestrictedMachines);
                html.TableEnd().Hr();
            }

            if (!useConnection || UseConnectionWithDictionary)
            {
                html.Bold("cache:").Br();
                html.Table().TableKeyValueHeader();
                html.TableKeyValueRecord("BGP-Nodes", string.Format("{0:n0}", CountBgpNodes));
                html.TableKeyValueRecord("BGP-Nodes-by-Division-Private", string.Format("{0:n0}", CountBgpNodesByDivisionPrivate));

                html.TableKeyValueRecord("Enterprise-Any-Or-Private-Nodes-By-Client", string.Format("{0:n0}", CountEnterpriseAnyOrPrivateNodesByClient));
                html.TableKeyValueRecord("Enterprise-Any-Or-Private-Nodes-By-Division", string.Format("{0:n0}", CountEnterpriseAnyOrPrivateNodesByDivision));
                html.TableKeyValueRecord("Enterprise-Node-Packages", string.Format("{0:n0}", CountEnterpriseNodePackages));

                lock(_lockNodesExcludedFromOutageIspData)
                {
                    html.TableKeyValueRecord("Nodes-Excluded-From-Sonar-Isp-Outages", _listNodesExcludedFromOutageIspData?.Count ?? 0);
                }
                if (_allowMRUCaching && !useConnection)
                {
                    html.TableKeyValueRecord("Machines-to-Synthetic-Locations", CountMachinesToSyntheticLocations);
                    int ict = CountMostRecentlyUsedIPAddresses;
                    if (0 < ict)
                    {
                        html.TableKeyValueRecord("MRU-IP-Addresses", CountMostRecentlyUsedIPAddresses);
                    }
                }
                html.TableEnd().Hr();
            }

            html.Append(base.GetMonitorContent(format));
            return html.ToString();
        }

        /// <summary>
        /// Applies the rebuilds that DoWorkReading and DoWork perform after new data is read, so
        /// tests see derived lookups consistent with the supplied dictionary.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<short, FeederSyntheticLocation> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            UpdateCaches();
            UpdateMachineToSyntheticLocationDictionary();
        }

        //////////
        /// Constructors.
        /// 

        protected FeederSyntheticLocationJob(bool useConnection, bool useConnectionWithDictionary, bool allowMRUCaching = true, bool allowMRUMachineCaching = false)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Matches the .gz feeder file name.
            IsCompressed = true;
            // MRU caching needs a process without a database connection. Feeder processes never
            // build the caches, and their MRU dictionaries stay null.
            _allowMRUCaching = !useConnection && allowMRUCaching;
            if (_allowMRUCaching)
            {
                // Cache size and age are read once here, for capacities and the age span; eviction
                // reads _maxMostRecentlyUsedCacheSize live later.
                _spanMostRecentlyUsedMaxAgeSec = new TimeSpan(0, 0, _maxMostRecentlyUsedAgeSec);
                // The MRU IP dictionary and list must always hold the same entries. The list order
                // is insertion order, which drives eviction.
                _dictionaryMostRecentlyUsedIPAddresses = new Dictionary<string, MostRecentlyUsedData>(1 + 2 * _maxMostRecentlyUsedCacheSize);
                if (allowMRUMachineCaching)
                {
                    // Machine token caching is optional. Code that touches
                    // _dictionaryMostRecentlyUsedMachines checks it for null.
                    _dictionaryMostRecentlyUsedMachines = new Dictionary<string, MostRecentlyUsedData>(1 + 2 * _maxMostRecentlyUsedCacheSize);
                }
                // Capacity of 1 plus the cache size leaves room for the one entry beyond the cap
                // that exists briefly before eviction trims it.
                _listMostRecentlyUsedIPAddresses = new List<MostRecentlyUsedData>(1 + _maxMostRecentlyUsedCacheSize);
                _dictionaryMachineToSyntheticLocation = new Dictionary<string, MachineSyntheticNodeData>(1 + 2 * _maxMostRecentlyUsedCacheSize);
                _dictionaryMostRecentlyFailedIPAddresses = new Dictionary<string, MostRecentlyFailedData>(1 + 2 * _maxMostRecentlyUsedCacheSize);
            }
            // The geo caches exist only on connected processes, which are the ones that run
            // DoWorkWritingQuery.
            if (useConnection)
            {
                _dictionaryAsnGlobal = new Dictionary<int, AsnGlobal>(DictionaryCapacityAsnGlobal);
                _dictionaryCountry = new Dictionary<short, Country>(DictionaryCapacityCountry);
                _dictionaryCountryState = new Dictionary<int, CountryState>(DictionaryCapacityCountryState);
                _dictionaryGeographyCity = new Dictionary<int, GeographyCity>(DictionaryCapacityGeographyCity);
                _dictionaryInternetServiceProvider = new Dictionary<int, InternetServiceProvider>(DictionaryCapacityInternetServiceProvider);
                _dictionaryLocationFacility = new Dictionary<int, LocationFacility>(DictionaryCapacityLocationFacility);
            }
        }

        /// <summary>
        /// Other jobs' singletons are captured here, so they must be initialised first. A job
        /// missing at this point stays null, and the null-conditional calls then skip it.
        /// RunFrequencySec is set before base.Initialize, and the MRU caches are loaded from disk
        /// afterwards.
        /// </summary>
        protected override void Initialize()
        {
            _feederMachineJob = FeederMachineJob.Instance;
            _feederSyntheticLocationGroupJob = FeederSyntheticLocationGroupJob.Instance;
            _synchronizerJob = SynchronizerJob.Instance;
            RunFrequencySec = _runFreqSecStatic;
            base.Initialize();
            if (_allowMRUCaching && !IsInUnitTestMode)
            {
                ReadWriteMostRecentlyUsedMachines(true);
                ReadWriteMostRecentlyUsedIpAddresses(true);
            }
        }

        /// <summary>
        /// Supplies the header object the base class uses when reading and writing the feeder file.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new MivoRia.Common.Core.IO.BaseFileHeader(19);
        }

        /// <summary>
        /// After new node data loads, the group job is notified first, and UpdateCaches then
        /// rebuilds the derived lookups from the new dictionary.
        /// </summary>
        protected override bool DoWorkReading()
        {
            _hasNewData = base.DoWorkReading();
            if (_hasNewData)
            {
                _feederSyntheticLocationGroupJob?.ResolveSyntheticLocationUpdate();
                UpdateCaches();
            }
            return _hasNewData;
        }

        /// <summary>
        /// Writes only when MachineJobUtility accepts this job. It then sends the file to the
        /// listed server groups and notifies the group job after any successful write.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            bool success = base.DoWorkWriting();
            if (success && _feederMachineJob != null)
            {
                // The flags choose which server groups receive the file; adding a group means
                // adding its flag here.
                _feederMachineJob.SendFileToServers(
                    DirectoryOutputFileName,
                    FileName,
                    FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly |
                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                    FeederMachineJob.SendToMachineFlags.AutoInstallPublishingServers |
                    FeederMachineJob.SendToMachineFlags.CaptureServersBgp |
                    FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.LogServersBgp |
                    FeederMachineJob.SendToMachineFlags.LogServersWpt |
                    FeederMachineJob.SendToMachineFlags.ScheduleServersWpt
                );
            }
            if (success)
            {
                _feederSyntheticLocationGroupJob?.ResolveSyntheticLocationUpdate();
            }
            return success;
        }

        protected override void DoWorkWritingQuery()
        {
            LoggerTimer lt = new LoggerTimer(base.Log);
            FeederSyntheticLocation sl;

            // Context for this feed; the second argument is passed through to FeederUtilityEF.
            var x = FeederUtilityEF.GetHawkDataContextEF(Connection, 120);
            IQueryable<SyntheticLocation> q1 = x.SyntheticLocation, q2;

            // A full reload runs on the first feed, on the full-feed schedule, or below whenever
            // any row changed since MaxChangeDateUtc. Otherwise the cycle loads nothing.
            bool doAllData = !IsFirstFeedComplete || IsTimeToDoFullFeed();
            DateTime utcMax = DateTime.MinValue;

            if (!doAllData)
            {
                // With no recorded change date, the incremental check is skipped, so nothing loads
                // unless a full feed is due.
                if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
                {
                    // Counts rows changed after the last recorded change date; any such row
                    // triggers a full reload rather than a partial update.
                    q2 = q1.Where(c => c.ChangeDate > MaxChangeDateUtc);
                    doAllData = 0 < q2.Count();
                }
            }

            if (doAllData)
            {
                // Chooses one of four filters from _loadActiveOnly and _loadPaused: active and not
                // private, active only, not private, or every row.
                if (_loadActiveOnly)
                {
                    if (!_loadPaused)
                    {
                        // Private nodes are excluded unless paused loading is enabled. _loadPaused
                        // widens the query rather than pausing it.
                        q2 = q1.Where(c => c.StatusTypeId == (byte)AvailableStatusType.Active && (0 == ((c.SyntheticLocationBitFlags ?? 0) & (long)AvailableSyntheticLocationFlags.Private)));
                    }
                    else
                    {
                        q2 = q1.Where(c => c.StatusTypeId == (byte)AvailableStatusType.Active);
                    }
                }
                else if (!_loadPaused)
                {
                    q2 = q1.Where(c => 0 == ((c.SyntheticLocationBitFlags ?? 0) & (long)AvailableSyntheticLocationFlags.Private));
                }
                else
                {
                    q2 = q1.Select(c => c);
                }

                // Each row becomes a FeederSyntheticLocation added through the base Add, while the
                // newest ChangeDate seen is tracked for the next incremental check.
                foreach (var sld in q2)
                {
                    if (sld.ChangeDate > utcMax)
                    {
                        utcMax = sld.ChangeDate;
                    }

                    sl = new FeederSyntheticLocation(sld);
                    Add(sl);
                }

                // When a feed returns no rows, MaxChangeDateUtc becomes DateTime.MinValue, which
                // forces a full check next time.
                MaxChangeDateUtc = utcMax;


                // Enrichment runs only when the feed produced nodes. Restricted data is attached
                // before the geography, ISP, ASN and facility names.
                if (0 < CountList)
                {
                    if (_loadRestrictedIpAddresses)
                    {
                        DoRestrictedIpAccessQuery();
                    }
                    if (_loadRestrictedMachines)
                    {
                        DoRestrictedMachinesQuery();
                    }

                    //... Clear geo dictionaries every 1 day.
                    DateTime nowUtc = DateTime.UtcNow;
                    bool isFirstUse = _nextTimeToFlushGeoCache.Equals(DateTime.MinValue);
                    // Geo lookup caches are cleared every _geoCacheCleanupFreqSec seconds so
                    // renamed cities, ISPs and other entries are picked up. The first pass only
                    // records the start time.
                    if (isFirstUse || (nowUtc - _nextTimeToFlushGeoCache).TotalSeconds >= _geoCacheCleanupFreqSec)
                    {
                        if (!isFirstUse)
                        {
                            // Entries are cleared but the dictionaries are kept, so their capacity
                            // is reused.
                            _dictionaryAsnGlobal.Clear();
                            _dictionaryCountry.Clear();
                            _dictionaryCountryState.Clear();
                            _dictionaryGeographyCity.Clear();
                            _dictionaryInternetServiceProvider.Clear();
                            _dictionaryLocationFacility.Clear();
                        }
                        // This value is the time of the last flush, despite its name, and elapsed
                        // time is measured from it.
                        _nextTimeToFlushGeoCache = nowUtc;
                    }

                    // These lookups run on every full feed that loads nodes. Cached entries,
                    // including null results, skip the database until the next flush.
                    DoGeographyCitiesQuery();
                    DoInternetServiceProvidersQuery();
                    DoAsnGlobalsQuery();
                    DoLocationFacilitiesQuery();

                    lt.Counter = CountList;
                }
            }

            lt.Stop();
        }

        /// <summary>
        /// In the default unchecked context the short cast keeps the low 16 bits, so an id of 65537
        /// looks up node 1.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return base[(short)id];
        }

        /// <summary>
        /// Adds search-form rows for the population filter and the BGP and enterprise views, plus
        /// MRU rows when caching is on and those caches have entries.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            HtmlWriter html = new HtmlWriter();
            html.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterSyntheticPopulationId, "Synthetic-Population-ID", MonitorParameter.DataType.Integer));

            html.Append(MonitorParameterShowBgpNodesObject.CreateTableRecordForSearchOnClick());
            html.Append(MonitorParameterShowBgpNodesByDivisionPrivateObject.CreateTableRecordForSearchOnClick());
            html.Append(MonitorParameterShowEnterpriseNodesByClientObject.CreateTableRecordForSearchOnClick());
            html.Append(MonitorParameterShowEnterpriseNodesByDivisionObject.CreateTableRecordForSearchOnClick());

            if (_allowMRUCaching)
            {
                html.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterMachineName, "Agent-Machine-Name", MonitorParameter.DataType.Text));
                if (0 < CountMostRecentlyUsedMachines)
                {
                    html.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterMostRecentlyUsedMachine, "MRU-Machine (regex)", MonitorParameter.DataType.Text));
                }
                if (0 < CountMostRecentlyUsedIPAddresses)
                {
                    html.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterMostRecentlyUsedIpAddress, "MRU-IP-Address (regex)", MonitorParameter.DataType.Text));
                }
            }

            return html.ToString();
        }

        /// <summary>
        /// Handles only the p parameter; a missing, non-numeric or non-positive value changes
        /// nothing. An empty result list is filled with every node in that population, a non-empty
        /// one is narrowed to it, and the title gains synthetic_population=N.
        /// </summary>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederSyntheticLocation> listItems, ref string extraTitleInfo)
        {
            int syntheticPopulationId = 0;
            string s;
            if (parameters.TryGetValue(MonitorParameterSyntheticPopulationId, out s))
            {
                int.TryParse(s, out syntheticPopulationId);
            }

            //... Only handle that parameter.
            if (0 < syntheticPopulationId)
            {
                extraTitleInfo = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}{1}synthetic_population={2}",
                    extraTitleInfo,
                    !string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":",
                    syntheticPopulationId);

                if (listItems == null)
                {
                    listItems = new List<FeederSyntheticLocation>();
                }

                FeederSyntheticLocation sl;
                int ict = listItems.Count;
                if (ict == 0)
                {
                    // The whole node dictionary is scanned under its lock.
                    lock (_lockDictionary)
                    {
                        foreach (var kvp in _dictionary)
                        {
                            sl = kvp.Value;
                            if (syntheticPopulationId == sl.SyntheticPopulationId)
                            {
                                listItems.Add(sl);
                            }
                        }
                    }
                }
                else
                {
                    // Removing at i and then stepping back keeps the index on the element that
                    // slid into position i.
                    for (int i = 0; i < ict; i++)
                    {
                        sl = listItems[i];
                        if (syntheticPopulationId != sl.SyntheticPopulationId)
                        {
                            listItems.RemoveAt(i);
                            i--;
                            ict--;
                        }
                    }
                }
            }
        }

        protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            // Three extra heading cells, matching the cells from
            // GetMonitorContentAdditionalContent.
            string sReturn = string.Format(
                CultureInfo.InvariantCulture,
                "{0}{1}{2}",
                HtmlUtility.Th("Synthetic<br/>Population"),
                HtmlUtility.Th("Monitor-Type<br/>Bit-Flags"),
                HtmlUtility.Th("Synthetic-Location<br/>Bit-Flags"));

            return sReturn;
        }

        /// <summary>
        /// The population cell links to its monitor page, and zero or missing monitor type flags
        /// are shown as ALL.
        /// </summary>
        protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederSyntheticLocation item)
        {
            string sReturn = string.Format(
                CultureInfo.InvariantCulture,
                "{0}{1}{2}",
                HtmlUtility.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticPopulationJob.Instance, item.SyntheticPopulationId)),
                HtmlUtility.Td(((item.MonitorTypeBitFlags ?? 0) == 0)
                    ? "ALL"
                    : item.MonitorTypeBitFlags.Value.GetMonitorTypeBitFlagsString()),
                HtmlUtility.Td(EnumerationUtility.GetBitFlagsString<AvailableSyntheticLocationFlags>((long)item.SyntheticLocationBitFlags, false))
            );

            return sReturn;
        }

        /// <summary>
        /// Returns the public BGP nodes merged with the division's private ones. Returns null when
        /// the division has no private nodes and no public dictionary exists.
        /// </summary>
        public Dictionary<short, FeederSyntheticLocation> GetBgpNodes(int divisionId)
        {
            Dictionary<short, FeederSyntheticLocation> dPublic = _dictionaryBgpNodesPublic;
            Dictionary<short, FeederSyntheticLocation> dPrivte = null;

            Dictionary<int, Dictionary<short, FeederSyntheticLocation>> d2 = _dictionaryBgpNodesByDivisionPrivate;
            // A missing division leaves dPrivte null.
            d2?.TryGetValue(divisionId, out dPrivte);
            int ict3 = dPrivte?.Count ?? 0;

            if (ict3 == 0)
            {
                // With no private nodes for the division, the shared public dictionary is returned
                // directly, so callers must not modify it.
                return dPublic;
            }

            int ict;
            ict = dPublic?.Count ?? 0;
            // The public set is copied before private nodes are merged in, so the shared public
            // dictionary is never changed. A private node overrides a public node with the same
            // ID.
            Dictionary<short, FeederSyntheticLocation> d = (0 < ict) ?
                new Dictionary<short, FeederSyntheticLocation>(dPublic) :
                new Dictionary<short, FeederSyntheticLocation>(ict3);

            foreach(var kvp in dPrivte)
            {
                d[kvp.Key] = kvp.Value;
            }

            return d;
        }

        /// <summary>
        /// Returns the cached inner dictionary itself, or null, so callers share it with the
        /// lookups built by UpdateCaches.
        /// </summary>
        public Dictionary<short, FeederSyntheticLocation> GetEnterpriseAnyOrPrivateNodesByClient(int clientId)
        {
            Dictionary<short, FeederSyntheticLocation> d = null;
            _dictionaryEnterpriseAnyOrPrivateNodesByClient?.TryGetValue(clientId, out d);
            return d;
        }

        /// <summary>
        /// Looks up by division ID despite the parameter name, returning the shared inner
        /// dictionary or null.
        /// </summary>
        public Dictionary<short, FeederSyntheticLocation> GetEnterpriseAnyOrPrivateNodesByDivision(int clientId)
        {
            Dictionary<short, FeederSyntheticLocation> d = null;
            _dictionaryEnterpriseAnyOrPrivateNodesByDivision?.TryGetValue(clientId, out d);
            return d;
        }

        /// <summary>
        /// Returns null on connected processes that keep no dictionary. Otherwise returns a new
        /// list of IDs copied under the dictionary lock, in dictionary order.
        /// </summary>
        public virtual IList<short> GetListSyntheticLocationIds()
        {
            if (UseConnection && !UseConnectionWithDictionary)
            {
                return null;
            }

            List<short> l = new List<short>(1 + CountDictionary);
            lock(_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach(var kvp in _dictionary)
                    {
                        l.Add(kvp.Key);
                    }
                }
            }
            return l;
        }

        //////////
        /// Validate Synthetic Location Ids.
        /// 

        public IDictionary<short, FeederSyntheticLocation> ValidateSyntheticLocationIds(
             IDictionary<short, bool> dictionarySyntheticLocationIds,
             //... result values:
             FeederDivision feederDivision,       //... Division-Packages used by the Schedule (if any).
             ITestRunSettings testRunSettings     //... TestRunSettings used by the Schedule.
             ) =>
             ValidateSyntheticLocationIds(
                 dictionarySyntheticLocationIds,
                 0,
                 null,
                 feederDivision,
                 testRunSettings
             );
        /// <summary>
        /// Keeps the requested IDs whose nodes exist, are IsActiveActual and not paused, match the
        /// network type, pass any monitor type targeting, allow scheduling when that is checked,
        /// and belong to the division when one is given. Only the input's keys are read. The
        /// shorter overload passes 0 and null, which turns off monitor type targeting and the
        /// schedule check.
        /// </summary>
        public IDictionary<short, FeederSyntheticLocation> ValidateSyntheticLocationIds(
            IDictionary<short, bool> dictionarySyntheticLocationIds,
            //... sanity check criteria:
            long monitorTypeBitFlags,
            bool? checkAllowSchedule,
            //... result values:
            FeederDivision feederDivision,       //... Division-Packages used by the Schedule (if any).
            ITestRunSettings testRunSettings     //... TestRunSettings used by the Schedule.
        )
        {
            if (dictionarySyntheticLocationIds == null)
            {
                return null;
            }
            short id;
            FeederSyntheticLocation sl;
            IDictionary<short, FeederSyntheticLocation> dictionary = new Dictionary<short, FeederSyntheticLocation>(1 + dictionarySyntheticLocationIds.Count);
            // A missing testRunSettings means network type 0.
            byte stnid = testRunSettings?.SyntheticNetworkTypeId ?? (byte)0;
            bool isMonitorTypeTargetingUsed = 0 < monitorTypeBitFlags;
            // True when the targeted flags include WebPageTest; it switches on the
            // enterprise-or-streaming-cloud requirement below.
            bool isMonitorTypeTargetingUsedWebPageTest = SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.WebPageTest));
            bool isMonitorTypeMatched, isSyntheticNetworkTypeWirelessMatched, isSyntheticNetworkTypeBgpMatched, isSyntheticNetworkTypeEnterpriseAnyOrPrivateOrWebPageTestInternalMatched;

            foreach (var n in dictionarySyntheticLocationIds)
            {
                id = n.Key;
                // Missing nodes come back null and are skipped.
                sl = this[id];
                if (sl != null &&
                    sl.IsActiveActual &&
                    !sl.IsPaused)
                {
                    // Network type 6 matches nodes of every network type.
                    if (sl.SyntheticNetworkTypeId == stnid ||
                        stnid == 6)
                    {
                        // A node with no monitor type flags accepts every monitor type.
                        isMonitorTypeMatched =
                            (sl.MonitorTypeBitFlags ?? 0) == 0 ||
                            SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(
                                monitorTypeBitFlags,
                                (long)sl.MonitorTypeBitFlags);
                        // Wireless nodes are rejected when any targeted type is one that is
                        // prevented on wireless nodes.
                        isSyntheticNetworkTypeWirelessMatched =
                            !sl.IsSyntheticNetworkTypeWireless ||
                            !SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(
                                monitorTypeBitFlags,
                                SyntheticUtility.MonitorTypeBitFlagsPreventUsageInWirelessNodes);
                        // BGP nodes are kept only when a BGP monitor type is targeted.
                        isSyntheticNetworkTypeBgpMatched =
                            !sl.IsSyntheticNetworkTypeBgp ||
                            SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(
                                monitorTypeBitFlags,
                                SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp);
                        // When WebPageTest is targeted, only enterprise-any-or-private nodes and
                        // public cloud nodes that allow streaming qualify.
                        isSyntheticNetworkTypeEnterpriseAnyOrPrivateOrWebPageTestInternalMatched =
                            !isMonitorTypeTargetingUsedWebPageTest ||
                            sl.IsSyntheticNetworkTypeEnterpriseAnyOrPrivate ||
                            (sl.IsSyntheticNetworkTypePublicCloud && sl.IsAllowedStreaming);

                        // With no monitor type targeting, only the activity, network type,
                        // schedule and division checks apply.
                        if (!isMonitorTypeTargetingUsed || (
                                isMonitorTypeMatched &&
                                isSyntheticNetworkTypeWirelessMatched &&
                                isSyntheticNetworkTypeBgpMatched &&
                                isSyntheticNetworkTypeEnterpriseAnyOrPrivateOrWebPageTestInternalMatched))
                        {
                            // Any non-null value, false included, switches on the
                            // IsAllowedSchedule check.
                            if (!checkAllowSchedule.HasValue || sl.IsAllowedSchedule)
                            {
                                // When a division is given,
                                // FeederSyntheticLocation.VerifyObjectIds must accept the node for
                                // it.
                                if (feederDivision == null || FeederSyntheticLocation.VerifyObjectIds(sl, feederDivision))
                                {
                                    dictionary.Add(id, sl);
                                }
                            }
                        }
                    }
                }
            }
            // An empty result is returned as null, never as an empty dictionary.
            if (0 >= dictionary.Count)
            {
                return null;
            }
            return dictionary;
        }

        //////////
        /// MostRecentlyUsed Data.
        /// 


        public MostRecentlyUsedData FindMostRecentlyUsedData(string machineName)
        {
            // Returns the shared cached record, not a copy, or null when machine caching is off or
            // the name is unknown. A null name with caching on makes TryGetValue throw.
            MostRecentlyUsedData mruData = null;
            lock (_lockMostRecentlyUsedMachines)
            {
                _dictionaryMostRecentlyUsedMachines?.TryGetValue(machineName, out mruData);
            }
            return mruData;
        }

        /// <summary>
        /// Returns a JSON array of Id, Name and Population objects for WebPageTest nodes, together
        /// with the set of their populations.
        /// </summary>
        public JsonObject GetWebPageTestMetadata(out HashSet<short> uniquePopulations)
        {
            // The WebPageTest metadata is built lazily and reused until UpdateCaches clears it
            // after the next data change.
            var j = _wptNodeMetadataCache;
            if (j != null)
            {
                // The returned set is the cached instance, so changes a caller makes to it show up
                // in later calls.
                uniquePopulations = _wptUniquePopulationsCache;
                return j;
            }

            // Two callers can both miss the cache and build at the same time. Each stores its own
            // result, and the last one stored is what later calls get.
            var l = new List<JsonObject>();
            uniquePopulations = new HashSet<short>();
            lock (_lockDictionary)
            {
                foreach (var sl in _dictionary.Values)
                {
                    if (sl.IsSyntheticNetworkTypeWepPageTest)
                    {
                        uniquePopulations.Add(sl.SyntheticPopulationId);

                        var d = new Dictionary<string, JsonObject>();
                        d[JsonKeyId] = new JsonObject(sl.Id);
                        d[JsonKeyName] = new JsonObject(sl.Name);
                        d[JsonKeyPopulation] = new JsonObject(sl.SyntheticPopulationId);

                        l.Add(new JsonObject(d));
                    }
                }
            }

            j = new JsonObject(l);
            _wptUniquePopulationsCache = uniquePopulations;
            _wptNodeMetadataCache = j;
            return j;
        }

        //////////
        /// GetSyntheticLocation Id.
        /// 

        public short GetSyntheticLocation(
            IHttpRequestAdapter request,
            DateTime utcNow,
            bool throwException = true,
            string userHostAddress = null)
        {
            // Only the first value of each header is used, and a missing header gives null.
            string headerIdMachineName = request.GetHeaderValues(HttpHeaderUtility.HttpHeaderIdMachineName)?.FirstOrDefault();
            string headerIdMACAddress = request.GetHeaderValues(HttpHeaderUtility.HttpHeaderIdMACAddress)?.FirstOrDefault();
            AvailableSchedulerStatusCode statusCode = AvailableSchedulerStatusCode.Success;

            // Passes no response, so tokens are checked read-only and none are issued.
            return
            GetSyntheticLocation(
                request,
                utcNow,
                throwException,
                headerIdMachineName,
                headerIdMACAddress,
                out _,
                out _,
                out _,
                out _,
                ref statusCode,
                out _,
                null,
                userHostAddress
            );
        }

        public short GetSyntheticLocation(
            IHttpRequestAdapter request,
            DateTime utcNow,
            bool throwException,
            string headerIdMachineName,
            string headerIdMACAddress)
        {
            AvailableSchedulerStatusCode statusCode = AvailableSchedulerStatusCode.Success;
            return
            GetSyntheticLocation(
                request,
                utcNow,
                throwException,
                headerIdMachineName,
                headerIdMACAddress,
                out _,
                out _,
                out _,
                out _,
                ref statusCode,
                out _,
                null,
                null
            );
        }

        public short GetSyntheticLocation(
            IHttpRequestAdapter request,
            DateTime utcNow,
            bool throwException,
            string headerIdMachineName,
            string headerIdMACAddress,
            out FeederMachine machine,
            out string machineName,
            out string macAddress,
            out string token,
            out HttpHeaderUtility.InvalidMachineReason invalidReason)
        {
            AvailableSchedulerStatusCode statusCode = AvailableSchedulerStatusCode.Success;
            return
            GetSyntheticLocation(
                request,
                utcNow,
                throwException,
                headerIdMachineName,
                headerIdMACAddress,
                out machine,
                out machineName,
                out macAddress,
                out token,
                ref statusCode,
                out invalidReason
            );
        }

        /// <summary>
        /// Resolves the node for a request and returns 0 when none matches. A failure is handed to
        /// InvalidMachineRequestJob when that job exists, together with throwException, and this
        /// method does not throw in that branch. Without the job, the method throws only when
        /// throwException is set. Passing responseToSetNewToken lets the lookup issue tokens and
        /// write them to that response.
        /// </summary>
        public short GetSyntheticLocation(
            IHttpRequestAdapter request,
            DateTime utcNow,
            //... lookup ids:
            bool throwException,
            string headerIdMachineName,
            string headerIdMACAddress,
            //... results:
            out FeederMachine machine,
            out string machineName,
            out string macAddress,
            out string token,
            ref AvailableSchedulerStatusCode statusCode,
            out HttpHeaderUtility.InvalidMachineReason invalidReason,
            //... optional parameters:
            IHttpResponseAdapter responseToSetNewToken = null,   //... use existing token or generate a new one.
            string userHostAddress = null)
        {
            // An address supplied by the caller takes precedence over request.UserHostAddress.
            if (string.IsNullOrEmpty(userHostAddress))
            {
                userHostAddress = request.UserHostAddress;
            }
            short id = GetSyntheticLocationByIpAddressOrMachine(
                userHostAddress,
                headerIdMachineName,
                headerIdMACAddress,
                utcNow,
                out machine,
                out bool isMachineValid,
                out bool isMACAddressValid,
                out machineName,
                out macAddress,
                out token,
                ref statusCode,
                out invalidReason,
                responseToSetNewToken);
            // Zero is the only failure signal; invalidReason tells why it failed.
            if (id == 0)
            {
                if (InvalidMachineRequestJob.Instance != null)
                {
                    InvalidMachineRequestJob.Instance.Add(
                        //... IP-Address.
                        userHostAddress,
                        //... machine-name.
                        machineName,
                        //... mac-address.
                        macAddress,
                        //... time.
                        utcNow,
                        //... request.
                        request.AbsoluteUrl,
                        //... Invalid Reason.
                        invalidReason,
                        //... exception.
                        throwException);
                }
                else if (throwException)
                {
                    ThrowInvalidNodeException(invalidReason, userHostAddress, headerIdMachineName, headerIdMACAddress, isMachineValid, isMACAddressValid);
                }
            }
            return id;
        }

        /// <summary>
        /// Tries the quick MRU lookup first, then a full scan of the restricted IP lists. Returns 0
        /// when MRU caching is off.
        /// </summary>
        public short GetSyntheticLocationByIpAddress(string ipString, DateTime utcNow)
        {
            //  First: check most-recently-used (MRU) list.
            //  Second: check restricted ip lists.
            short id = 0;
            if (_allowMRUCaching)
            {
                id = GetSyntheticLocationByIpAddressQuickCheck(ipString, utcNow);
                if (id == 0)
                {
                    id = GetSyntheticLocationByIpAddressFullCheck(ipString, utcNow);
                }
            }
            return id;
        }

        /// <summary>
        /// These convenience overloads fill the unused outputs with discards and start statusCode
        /// at Success.
        /// </summary>
        public short GetSyntheticLocationByIpAddressOrMachine(
            string ipString,
            string headerIdMachineName,
            string headerIdMACAddress,
            DateTime utcNow,
            out FeederMachine machine)
        {
            return
            GetSyntheticLocationByIpAddressOrMachine(
                ipString,
                headerIdMachineName,
                headerIdMACAddress,
                utcNow,
                out machine,
                out HttpHeaderUtility.InvalidMachineReason invalidReason
            );
        }

        public short GetSyntheticLocationByIpAddressOrMachine(
            string ipString,
            string headerIdMachineName,
            string headerIdMACAddress,
            DateTime utcNow,
            out FeederMachine machine,
            //... console message results:
            out HttpHeaderUtility.InvalidMachineReason invalidReason)
        {
            AvailableSchedulerStatusCode statusCode = AvailableSchedulerStatusCode.Success;
            return
            GetSyntheticLocationByIpAddressOrMachine(
                ipString,
                headerIdMachineName,
                headerIdMACAddress,
                utcNow,
                out machine,
                out _,
                out _,
                out _,
                out _,
                out _,
                ref statusCode,
                out invalidReason
            );
        }

        public short GetSyntheticLocationByIpAddressOrMachine(
            string ipString,
            string headerIdMachineName,
            string headerIdMACAddress,
            DateTime utcNow,
            out FeederMachine machine,
            out bool isMachineValid,
            out bool isMACAddressValid)
        {
            AvailableSchedulerStatusCode statusCode = AvailableSchedulerStatusCode.Success;
            return
            GetSyntheticLocationByIpAddressOrMachine(
                ipString,
                headerIdMachineName,
                headerIdMACAddress,
                utcNow,
                out machine,
                out isMachineValid,
                out isMACAddressValid,
                out _,
                out _,
                out _,
                ref statusCode,
                out HttpHeaderUtility.InvalidMachineReason invalidReason
            );
        }

        /// <summary>
        /// Main resolver. An invalid machine header fails at once unless IP-only or MAC-only
        /// identification is allowed. With a valid MAC header, the node is looked up by
        /// machine-and-MAC key, or by MAC alone, and the token is validated, or issued when a
        /// response is given. Failing that, the bare machine name is tried, and then the IP address
        /// when IP-only validation is enabled. Without MRU caching the result is always 0.
        /// </summary>
        public short GetSyntheticLocationByIpAddressOrMachine(
            string ipString,
            //... lookup machine ids:
            string headerIdMachineName,
            string headerIdMACAddress,
            DateTime utcNow,
            //... results:
            out FeederMachine machine,
            out bool isMachineValid,
            out bool isMACAddressValid,
            out string machineName,
            out string macAddress,
            out string token,
            ref AvailableSchedulerStatusCode statusCode,
            out HttpHeaderUtility.InvalidMachineReason invalidReason,
            //... optional parameters:
            IHttpResponseAdapter responseToSetNewToken = null,   //... use existing token or generate a new one.
            bool treatHeaderIdsAsNames = false,
            //... true = for machines that are using the 'CPM' header (without the 'CPID' header) ... used for capture server connections:
            bool allowMacAddressOnly = false)
        {
            short syntheticLocationId = 0;
            MachineSyntheticNodeData msnd = null;
            MostRecentlyUsedData mru;
            string machineNameMacAddressKey;
            // Tokens are issued, and token state is changed, only when a response is provided to
            // carry a new token.
            bool isValidateToken = responseToSetNewToken != null;

            // Outputs start cleared so that every return path leaves them defined.
            invalidReason = HttpHeaderUtility.InvalidMachineReason.Success;
            macAddress = null;
            machine = null;
            token = null;
            // When the header IDs are treated as names they count as valid without parsing.
            isMACAddressValid = isMachineValid = treatHeaderIdsAsNames;

            // MAC-only identification applies only when no machine name header was sent. A
            // supplied name always takes the name-and-MAC path.
            if (allowMacAddressOnly && !string.IsNullOrEmpty(headerIdMachineName))
            {
                //... Only process allowMacAddressOnly if machineName is NULL/empty.
                allowMacAddressOnly = false;
            }

            // The parsed machine name, or the raw header when header IDs are treated as names.
            machineName =
                treatHeaderIdsAsNames ?
                headerIdMachineName :
                GetMachineName(headerIdMachineName, utcNow, out isMachineValid, ref invalidReason);

            // An invalid machine ID fails at once unless IP-only validation or MAC-only mode can
            // still identify the node.
            if (!isMachineValid && !_validateByIPAddressOnly && !allowMacAddressOnly)
            {
                statusCode = AvailableSchedulerStatusCode.InvalidMachine;
                return 0;
            }

            if (_allowMRUCaching)
            {
                // Without a valid machine name this block runs only in MAC-only mode; otherwise
                // control goes straight to the IP fallback.
                if (isMachineValid || allowMacAddressOnly)
                {
                    macAddress =
                        treatHeaderIdsAsNames ?
                        headerIdMACAddress :
                        GetMACAddress(
                            headerIdMACAddress,
                            utcNow,
                            out isMACAddressValid,
                            out token,
                            ref invalidReason);

                    if (isMACAddressValid)
                    {
                        if (!allowMacAddressOnly)
                        {
                            // The machine name and MAC combine into the same key format that is
                            // used when restricted machine data is indexed.
                            machineNameMacAddressKey =
                                RestrictedIPData.GetMachineNameMACAddressKey(machineName, macAddress);
                            // A miss here records the generic Invalid reason.
                            msnd = GetSyntheticLocationByMachine(machineNameMacAddressKey, ipString, HttpHeaderUtility.InvalidMachineReason.Invalid, ref invalidReason);
                        }
                        else
                        {
                            msnd = GetSyntheticLocationByMacAddress(macAddress);
                            // In MAC-only mode the machine name comes from the matched record and
                            // is upper-cased to match MRU keys. It is null when there is no match.
                            machineName = msnd?.Machine.Name.ToUpperInvariant();
                        }

                        // Token handling needs both a resolved node and the machine cache. Without
                        // the cache a node still resolves, but no token is checked.
                        if (msnd != null && _dictionaryMostRecentlyUsedMachines != null)
                        {
                            //... Validate token.

                            bool isSync = false;
                            lock (_lockMostRecentlyUsedMachines)
                            {
                                // The cache is keyed by machine name alone, so all MACs reported
                                // by one machine share one token record.
                                if (_dictionaryMostRecentlyUsedMachines.TryGetValue(machineName, out mru))
                                {
                                    isSync = mru.ValidateToken(token, utcNow, isValidateToken, ref statusCode);
                                    // Changes are synchronised only on the token-issuing path,
                                    // because read-only validation never changes token state.
                                    isSync &= isValidateToken;
                                }
                                else
                                {
                                    // With no record yet, a supplied token cannot be known, while
                                    // an empty one is a first request.
                                    statusCode = !string.IsNullOrEmpty(token) ?
                                        AvailableSchedulerStatusCode.InvalidToken :
                                        AvailableSchedulerStatusCode.TokenRequested;
                                }

                                // A token is issued only when a response is available to carry it.
                                // Expiry, missing or invalid tokens all lead here.
                                if (isValidateToken && statusCode != AvailableSchedulerStatusCode.Success)
                                {
                                    // The first token for this machine creates its record, tied to
                                    // the node just resolved.
                                    if (mru == null)
                                    {
                                        mru = new MostRecentlyUsedData(machineName, msnd.SyntheticLocationId, utcNow);
                                        _dictionaryMostRecentlyUsedMachines[machineName] = mru;
                                    }

                                    // isNewToken means the old token is still valid but near
                                    // expiry, and isRequestForNewToken means the client sent no
                                    // token.
                                    bool isNewToken = statusCode == AvailableSchedulerStatusCode.ValidTimeHasPassed_ReplacementTokenHasBeenIssued;
                                    bool isRequestForNewToken = statusCode == AvailableSchedulerStatusCode.TokenRequested;
                                    // A replacement or a first-token request is always honoured.
                                    // Any other failure gets a new token only while the machine is
                                    // below the per-machine limit.
                                    if (isNewToken || isRequestForNewToken || mru.CountTokens < _maxTokensPerMachine)
                                    {
                                        if (!isNewToken)
                                        {
                                            // Any issue that is not a replacement is reported as a
                                            // newly issued token.
                                            statusCode = AvailableSchedulerStatusCode.ValidTimeHasPassed_NewTokenHasBeenIssued;
                                        }

                                        string newToken = GenerateToken();
                                        // For a replacement, the old token is passed as originator
                                        // so that using the new token later retires the old one.
                                        isSync = mru.AddToken(newToken, utcNow, (isNewToken || isRequestForNewToken), isNewToken ? token : null);
                                        token = newToken;
                                        // In unit test mode the token comes back only through the
                                        // token output, with no response header.
                                        if (!IsInUnitTestMode)
                                        {
                                            SetResponseHeaderSchedulerToken(responseToSetNewToken, newToken);
                                        }
                                    }
                                    else
                                    {
                                        // At the limit, the status reports no more tokens and
                                        // nothing is sent to the client.
                                        statusCode = AvailableSchedulerStatusCode.ValidTimeHasPassed_NoMoreTokens;
                                    }
                                }
                            }

                            //... Some shared cached tokens have changed, so synchronize.
                            if (isSync)
                            {
                                // The synchronizer receives the machine name so that this
                                // machine's token changes can be passed to other servers.
                                _synchronizerJob?.AddAgentTokenKey(machineName);
                            }
                        }
                    }

                    // If the name-and-MAC key found nothing, the bare machine name is tried next.
                    // A miss there records the name/MAC mismatch reason.
                    if (msnd == null && !string.IsNullOrEmpty(machineName))
                    {
                        msnd = GetSyntheticLocationByMachine(machineName, ipString, !string.IsNullOrEmpty(machineName) ? HttpHeaderUtility.InvalidMachineReason.MachineIdentifierDidNotMatchMacAddress : HttpHeaderUtility.InvalidMachineReason.Success, ref invalidReason);
                    }

                    if (msnd != null)
                    {
                        syntheticLocationId = msnd.SyntheticLocationId;
                        // Machine is null when FeederMachineJob did not know the machine at the
                        // last rebuild.
                        machine = msnd.Machine;
                    }
                }

                if (syntheticLocationId == 0)
                {
                    // The IP fallback applies to every unresolved request when IP-only validation
                    // is enabled, including requests whose machine header was invalid.
                    if (_validateByIPAddressOnly)
                    {
                        //  First: check most-recently-used (MRU) list.
                        //  Second: check restricted ip lists.
                        syntheticLocationId = GetSyntheticLocationByIpAddressQuickCheck(ipString, utcNow);
                        if (syntheticLocationId == 0)
                        {
                            syntheticLocationId = GetSyntheticLocationByIpAddressFullCheck(ipString, utcNow);
                            if (syntheticLocationId == 0)
                            {
                                statusCode = AvailableSchedulerStatusCode.InvalidMachine;
                                invalidReason |= HttpHeaderUtility.InvalidMachineReason.InvalidIPAddress;
                            }
                        }
                    }
                    else
                    {
                        // Without IP-only validation, an unresolved request ends here with
                        // InvalidMachine.
                        statusCode = AvailableSchedulerStatusCode.InvalidMachine;
                    }
                }

                // Any successful resolution clears the reasons gathered from earlier failed
                // attempts.
                if (syntheticLocationId > 0)
                {
                    // Success here replaces any reason bits gathered from earlier misses.
                    invalidReason = HttpHeaderUtility.InvalidMachineReason.Success;
                }
            }

            return syntheticLocationId;
        }

        /// <summary>
        /// Merges machine records received from a peer. Returns the number of tokens taken, counts
        /// records that added nothing in countDuplicates, and returns 0 when machine caching is
        /// off.
        /// </summary>
        public int Synchronize(List<MostRecentlyUsedData> listMachineTokenData, DateTime utcNow, ref int countDuplicates, int machineId)
        {
            if (_dictionaryMostRecentlyUsedMachines == null)
            {
                return 0;
            }

            int tokensAdded = 0;
            int countSyncToken;
            MostRecentlyUsedData mruIn, mruCached;
            string machineName;
            int inCt = listMachineTokenData?.Count ?? 0;
            lock (_lockMostRecentlyUsedMachines)
            {
                for (int i = 0; i < inCt; i++)
                {
                    mruIn = listMachineTokenData[i];
                    machineName = mruIn.Name; ;
                    // Machines not yet cached take the incoming object as-is. Known machines are
                    // merged, and a merge that adds nothing is counted as a duplicate.
                    if (!_dictionaryMostRecentlyUsedMachines.TryGetValue(machineName, out mruCached))
                    {
                        //... This is new data, so add this data:
                        _dictionaryMostRecentlyUsedMachines[machineName] = mruIn;

                        // A new machine's record is adopted by reference, so the peer's object
                        // becomes the cached one.
                        tokensAdded += mruIn.CountTokens;
                    }
                    else
                    {
                        //... This machine/token data already exists, so synchronize this data:
                        countSyncToken = mruCached.Synchronize(mruIn, utcNow, machineId);
                        if (0 < countSyncToken)
                        {
                            tokensAdded += countSyncToken;
                        }
                        else
                        {
                            // A record that merged nothing, because it was not newer or held
                            // nothing new, counts as a duplicate.
                            countDuplicates++;
                        }
                    }
                }
            }
            return tokensAdded;
        }

        /// <summary>
        /// Clears the IP, machine and failed-IP dictionaries one at a time, each under its own
        /// lock.
        /// </summary>
        public void ClearCaches()
        {
            lock(_lockMostRecentlyUsedIPAddresses)
            {
                _dictionaryMostRecentlyUsedIPAddresses?.Clear();
            }
            lock (_lockMostRecentlyUsedMachines)
            {
                _dictionaryMostRecentlyUsedMachines?.Clear();
            }
            lock (_lockMostRecentlyFailedIPAddresses)
            {
                _dictionaryMostRecentlyFailedIPAddresses?.Clear();
            }
        }

        /////////
        /// MostRecentlyUsedIp.
        /// 

        private void ReadWriteMostRecentlyUsedIpAddresses(bool read)
        {
            // On read, loads the saved list from the cache directory. In both modes it then
            // rebuilds the IP dictionary from the list, dropping entries older than
            // _spanMostRecentlyUsedMaxAgeSec, and on write it saves the pruned list. File errors
            // are logged and not rethrown, so a failed read or write does not stop the job.
            ILogger log = base.Log;
            LoggerTimer lt = new LoggerTimer(log, "(" + (read ? "read" : "write") + ")");
            DateTime utcNow = DateTime.UtcNow;
            // Entries last modified at or before this time are dropped.
            DateTime utcTooOld = utcNow - _spanMostRecentlyUsedMaxAgeSec;
            string file = FileUtility.ConcatenateDirectoryAndFile(
                FileUtility.DirectoryCache,
                MostRecentlyUsedFileNameIpAddresses);
            // The IP lock is held across the file read or write and the rebuild.
            lock (_lockMostRecentlyUsedIPAddresses)
            {
                //... If "read", first get cached data from the file.
                var l = _listMostRecentlyUsedIPAddresses;
                if (read)
                {
                    try
                    {
                        MivoRia.Common.Core.IO.BinaryFile.ReadWrite(
                            //.. read:
                            read,
                            //... fileVersion:
                            MostRecentlyUsedDataFileVersion,
                            //... fileName:
                            file,
                            //... list:
                            l,
                            //... isCompressed:
                            true,
                            //... addEndOfFileMarkerIfVersionGreateOrEqual:
                            true,
                            //... log:
                            base.Log,
                            //... lockObject:
                            _lockMostRecentlyUsedIPAddresses,
                            //... doLockObject:
                            true,
                            //... doLockMainList:
                            true);
                    }
                    catch (Exception e)
                    {
                        // Exceptions are logged when a logger exists and otherwise dropped.
                        if (log != null)
                        {
                            log.Exception(e);
                        }
                    }
                }

                //... Cache-add the data
                _dictionaryMostRecentlyUsedIPAddresses.Clear();
                // The dictionary is cleared and refilled from the list so the two stay in step.
                int ict = l.Count, i;
                MostRecentlyUsedData mru;
                for (i = 0; i < ict; i++)
                {
                    mru = l[i];
                    if (mru.LastModifiedTimeUtc > utcTooOld)
                    {
                        _dictionaryMostRecentlyUsedIPAddresses[mru.Name] = mru;
                    }
                    else
                    {
                        // Expired entries are removed from the list while it is walked. The index
                        // and count are stepped back to match.
                        l.RemoveAt(i);
                        i--;
                        ict--;
                    }
                }
                // The counter reports the entries kept after pruning.
                lt.Counter = ict;

                if (!read)
                {
                    //... now write.
                    try
                    {
                        MivoRia.Common.Core.IO.BinaryFile.ReadWrite(
                            //.. read:
                            read,
                            //... fileVersion:
                            MostRecentlyUsedDataFileVersion,
                            //... fileName:
                            file,
                            //... list:
                            l,
                            //... isCompressed:
                            true,
                            //... addEndOfFileMarkerIfVersionGreateOrEqual:
                            true,
                            //... log:
                            base.Log,
                            //... lockObject:
                            _lockMostRecentlyUsedIPAddresses,
                            //... doLockObject:
                            false,
                            //... doLockMainList:
                            true);
                    }
                    catch (Exception e)
                    {
                        if (log != null)
                        {
                            log.Exception(e);
                        }
                    }
                }
            }

            lt.Stop();
        }

        /////////
        /// MostRecentlyUsedMachines.
        /// 
        public void ReadWriteMostRecentlyUsedMachines(bool read, DateTime? utcNowOverride = null)
        {
            // Does nothing when machine caching is off. In unit test mode the file is neither read
            // nor written, but pruning still runs, and utcNowOverride lets tests fix the current
            // time. Records last changed at or before the cutoff are removed whole, and the
            // remaining records lose their tokens created at or before it.
            if (_dictionaryMostRecentlyUsedMachines == null)
            {
                return;
            }

            ILogger log = base.Log;
            LoggerTimer lt = new LoggerTimer(log, "(" + (read ? "read" : "write") + ")");
            DateTime utcNow = utcNowOverride != null ? utcNowOverride.Value : DateTime.UtcNow;
            // Machine MRU records and their tokens expire on the token lifetime, not the shorter
            // MRU IP age.
            DateTime utcTooOld = utcNow - new TimeSpan(0, 0, _maxAgeSecPerToken);
            string file = FileUtility.ConcatenateDirectoryAndFile(
                FileUtility.DirectoryCache,
                MostRecentlyUsedFileNameMachines);
            MostRecentlyUsedData mru;
            LinkedList<string> machinesTooOld = new LinkedList<string>();
            bool isUnitTestMode = IsInUnitTestMode;
            lock (_lockMostRecentlyUsedMachines)
            {
                //... If "read", first get cached data from the file.
                //... disable read if we're in unit testing mode.
                if (read && !isUnitTestMode)
                {
                    try
                    {
                        MivoRia.Common.Core.IO.BinaryFile.ReadWrite(
                            //.. read:
                            read,
                            //... fileVersion:
                            MostRecentlyUsedDataFileVersion,
                            //... fileName:
                            file,
                            //... dictionary:
                            _dictionaryMostRecentlyUsedMachines,
                            //... isCompressed:
                            true,
                            //... addEndOfFileMarkerIfVersionGreateOrEqual:
                            true,
                            //... log:
                            base.Log,
                            //... lockObject:
                            _lockMostRecentlyUsedMachines,
                            //... doLockObject:
                            true,
                            //... doLockMainList:
                            true);
                    }
                    catch (Exception e)
                    {
                        if (log != null)
                        {
                            log.Exception(e);
                        }
                    }
                }

                //... Clean-up old tokens.
                foreach (var kvp in _dictionaryMostRecentlyUsedMachines)
                {
                    mru = kvp.Value;
                    if (mru.LastModifiedTimeUtc <= utcTooOld)
                    {
                        machinesTooOld.AddLast(kvp.Key);
                    }
                    else
                    {
                        mru.CleanOldTokens(utcTooOld);
                    }
                }
                // Removal happens after the enumeration ends, because changing a dictionary during
                // foreach throws.
                if (0 < machinesTooOld.Count)
                {
                    foreach (var n in machinesTooOld)
                    {
                        _dictionaryMostRecentlyUsedMachines.Remove(n);
                    }
                }
                // The counter reports how many machine records remain.
                lt.Counter = _dictionaryMostRecentlyUsedMachines.Count;

                if (!read && !isUnitTestMode)
                {
                    //... now write.
                    try
                    {
                        MivoRia.Common.Core.IO.BinaryFile.ReadWrite(
                            //.. read:
                            read,
                            //... fileVersion:
                            MostRecentlyUsedDataFileVersion,
                            //... fileName:
                            file,
                            //... dictionary:
                            _dictionaryMostRecentlyUsedMachines,
                            //... isCompressed:
                            true,
                            //... addEndOfFileMarkerIfVersionGreateOrEqual:
                            true,
                            //... log:
                            base.Log,
                            //... lockObject:
                            _lockMostRecentlyUsedMachines,
                            //... doLockObject:
                            false,
                            //... doLockMainList:
                            true);
                    }
                    catch (Exception e)
                    {
                        if (log != null)
                        {
                            log.Exception(e);
                        }
                    }
                }
            }

            lt.Stop();
        }

        /// <summary>
        /// Clean-up data on the cached failed ip-addresses.
        /// </summary>
        private void CleanMostRecentlyFailedIpAddresses()
        {
            // Uses the timer's start as the current time and removes failed entries at or before
            // the age cutoff. The timing is logged only when something was removed.
            LoggerTimer lt = new LoggerTimer(base.Log);
            DateTime utcNow = lt.UtcStartTime;
            DateTime utcTooOld = utcNow - _spanMostRecentlyUsedMaxAgeSec;
            int i, ict;
            List<string> list = new List<string>();
            lock (_lockMostRecentlyFailedIPAddresses)
            {
                if (0 < _dictionaryMostRecentlyFailedIPAddresses.Count)
                {
                    foreach (var kvp in _dictionaryMostRecentlyFailedIPAddresses)
                    {
                        if (kvp.Value.CreateTimeUtc <= utcTooOld)
                        {
                            list.Add(kvp.Key);
                        }
                    }

                    ict = list.Count;
                    for (i = 0; i < ict; i++)
                    {
                        _dictionaryMostRecentlyFailedIPAddresses.Remove(list[i]);
                    }

                    lt.Counter = ict;
                }
            }
            if (0 < lt.Counter)
            {
                lt.Stop();
            }
        }

        /// <summary>
        /// Update the machine-to-synthetic-location dictionary.
        /// </summary>
        private void UpdateMachineToSyntheticLocationDictionary()
        {
            // Rebuilds the machine lookups from the current nodes in two passes. The first
            // collects nodes that have restricted machines. The second indexes each machine key
            // and, where FeederMachineJob knows the machine, its MAC address. When several nodes
            // list the same key, the last one indexed wins. With no restricted machines, the name
            // lookup is empty and the MAC lookup is null.
            LoggerTimer lt = new LoggerTimer(base.Log);
            bool isExternal = _feederMachineJob != null;
            FeederMachine m = null;

            int ictDictionary = base.CountDictionary;
            int ict1 = 0, ict2 = 0, ict3 = 0;
            int i;

            short syntheticLocationId;
            FeederSyntheticLocation sl;

            //... Pass #1: collect node ids that use restricted machines.
            Dictionary<short, FeederSyntheticLocation> d = new Dictionary<short, FeederSyntheticLocation>(1 + base.CountDictionary);
            Dictionary<string, MachineSyntheticNodeData> dMachineName = null;
            Dictionary<string, MachineSyntheticNodeData> dMacAddress = null;
            if (0 < ictDictionary)
            {
                lock (_lockDictionary)
                {
                    // The old MAC lookup's size seeds the capacity of the new one.
                    ict3 = _dictionaryMacAddressToNode?.Count ?? 0;

                    foreach (var kvp in _dictionary)
                    {
                        sl = kvp.Value;
                        // The larger of the two counts decides whether a node has restricted
                        // machines, so nodes with only one kind are still included.
                        ict1 = Math.Max(sl.CountRestrictedMachines, sl.CountRestrictedMachineData);
                        if (0 < ict1)
                        {
                            ict2 += ict1;
                            d.Add(kvp.Key, sl);
                        }
                    }
                }

                //... Pass #2: populate 'machine' dictionary, per node, per machine.
                if (0 < ict2)
                {
                    // A capacity of 1.5 times the restricted machine count keeps the load factor
                    // low, for example 200 machines gives 301.
                    dMachineName = new Dictionary<string, MachineSyntheticNodeData>(1 + (int)(1.50 * ict2));
                    // The MAC lookup capacity is the larger of the old MAC count and 1001.
                    dMacAddress = new Dictionary<string, MachineSyntheticNodeData>(Math.Max(ict3, DictionaryCapacityGeographyCity));

                    IList<RestrictedIPData> l;
                    RestrictedIPData rd;
                    string machineName;
                    string macAddress;
                    foreach (var kvp in d)
                    {
                        syntheticLocationId = kvp.Key;
                        sl = kvp.Value;
                        // Each node's restricted machine records supply the machine keys.
                        l = sl.GetRestrictedMachineData();
                        ict1 = l?.Count ?? 0;
                        lt.Counter += ict1;
                        for (i = 0; i < ict1; i++)
                        {
                            rd = l[i];
                            machineName = rd.MachineNameMACAddressKey;
                            // Records without a machine key are skipped.
                            if (machineName != null)
                            {
                                if (isExternal)
                                {
                                    // Without a machine feeder job, m stays null and each entry
                                    // carries no FeederMachine, so no MAC address entry is added.
                                    // When there is a job, m keeps its previous value if a later
                                    // key has no match.
                                    m = _feederMachineJob.FindByMachineNameFull(machineName, true);
                                }
                                // The same MachineSyntheticNodeData instance serves both lookups
                                // for this machine.
                                var msnd = new MachineSyntheticNodeData(syntheticLocationId, m);
                                dMachineName[machineName] = msnd;
                                macAddress = m?.MACAddress;
                                if (!string.IsNullOrEmpty(macAddress))
                                {
                                    dMacAddress[macAddress] = msnd;
                                }
                            }
                        }
                    }

                }
            }

            // An empty name lookup replaces null, so that later TryGetValue calls on it do not
            // fail.
            if (dMachineName == null)
            {
                dMachineName = new Dictionary<string, MachineSyntheticNodeData>();
            }
            // Both lookups are replaced together by swapping references, so readers see either the
            // old pair or the new pair, never a half-built dictionary.
            lock (_lockMachines)
            {
                _dictionaryMachineToSyntheticLocation = dMachineName;
                _dictionaryMacAddressToNode = dMacAddress;
            }

            lt.Stop();
        }

        /// <summary>
        /// Cache-only lookup of an IP address. Returns 0 for a null address, a miss or an expired
        /// entry.
        /// </summary>
        private short GetSyntheticLocationByIpAddressQuickCheck(string ipString, DateTime utcNow)
        {
            if (ipString == null)
            {
                return 0;
            }

            short syntheticLocationId = 0;
            lock (_lockMostRecentlyUsedIPAddresses)
            {
                if (_dictionaryMostRecentlyUsedIPAddresses.TryGetValue(ipString, out MostRecentlyUsedData mru))
                {
                    // An IP entry expires _spanMostRecentlyUsedMaxAgeSec after it was cached (900
                    // seconds by default) and is removed from both collections, keeping them in
                    // step.
                    if (mru.LastModifiedTimeUtc <= utcNow - _spanMostRecentlyUsedMaxAgeSec)
                    {
                        //... Remove outdated data.
                        _dictionaryMostRecentlyUsedIPAddresses.Remove(ipString);
                        _listMostRecentlyUsedIPAddresses.Remove(mru);
                    }
                    else
                    {
                        syntheticLocationId = mru.SyntheticLocationId;
                    }
                }
            }
            return syntheticLocationId;
        }

        /// <summary>
        /// Looks up a machine key. When that node demands IP validation, the request address must
        /// be in the node's restricted IP list. A miss ORs defaultInvalidReason into invalidReason,
        /// and a failed IP check ORs InvalidIPAddress and returns null.
        /// </summary>
        private MachineSyntheticNodeData GetSyntheticLocationByMachine(string machineName, string ipString, HttpHeaderUtility.InvalidMachineReason defaultInvalidReason, ref HttpHeaderUtility.InvalidMachineReason invalidReason)
        {
            MachineSyntheticNodeData mru = null;
            lock (_lockMachines)
            {
                // Only the lookup itself is under _lockMachines; the node and IP list checks run
                // after the lock is released.
                _dictionaryMachineToSyntheticLocation.TryGetValue(machineName, out mru);
            }
            if (mru != null)
            {
                var sl = this[mru.SyntheticLocationId];
                //... If the node requires IP-Address validation, then ensure IP Address is whitelisted:
                if (sl?.DoValidateIPAddress == true && !sl.IsInRestrictedIPList(ipString))
                {
                    invalidReason |= HttpHeaderUtility.InvalidMachineReason.InvalidIPAddress;
                    mru = null;
                }
            }
            else
            {
                invalidReason |= defaultInvalidReason;
            }
            return mru;
        }

        /// <summary>
        /// The address is upper-cased before the lookup, so stored keys must be upper-case to
        /// match.
        /// </summary>
        private MachineSyntheticNodeData GetSyntheticLocationByMacAddress(string macAddress)
        {
            MachineSyntheticNodeData mru = null;
            // This lookup uses _lockDictionary, not _lockMachines, which guards the reference
            // swap.
            lock (_lockDictionary)
            {
                _dictionaryMacAddressToNode?.TryGetValue(macAddress.ToUpperInvariant(), out mru);
            }
            return mru;
        }

        /// <summary>
        /// Scans every node's restricted IP ranges for the address. A hit is cached in the MRU IP
        /// collections. A miss, including an unparseable address, is recorded as failed while the
        /// failed cache has room. A recent failure returns 0 without scanning.
        /// </summary>
        private short GetSyntheticLocationByIpAddressFullCheck(string ipString, DateTime utcNow)
        {
            if (ipString == null)
            {
                return 0;
            }

            short syntheticLocationId = 0;
            MostRecentlyUsedData mru = null;

            lock(_lockMostRecentlyFailedIPAddresses)
            {
                if (_dictionaryMostRecentlyFailedIPAddresses.TryGetValue(ipString, out MostRecentlyFailedData mf))
                {
                    // A failed IP is not rescanned against the restricted lists until the same age
                    // has passed. This limits repeated full scans of every node.
                    if (mf.CreateTimeUtc <= utcNow - _spanMostRecentlyUsedMaxAgeSec)
                    {
                        //... Remove outdated data.
                        _dictionaryMostRecentlyFailedIPAddresses.Remove(ipString);
                    }
                    else
                    {
                        //... Not enough time has passed since the last failure.
                        return syntheticLocationId;
                    }
                }
            }

            IList<RestrictedIPData> l;
            // An unparseable address skips the scan and is recorded as failed below.
            if (IPAddress.TryParse(ipString, out IPAddress ip))
            {
                lock(_lockDictionary)
                {
                    if (_dictionary != null)
                    {
                        foreach (var kvp in _dictionary)
                        {
                            l = kvp.Value.ListRestrictedIPData;
                            if (l != null)
                            {
                                foreach (var r in l)
                                {
                                    // The first node whose restricted IP list matches wins. When
                                    // several nodes share a range, the result depends on
                                    // dictionary enumeration order.
                                    if (r.IsMatch(ip))
                                    {
                                        syntheticLocationId = kvp.Key;
                                        mru = new MostRecentlyUsedData(ipString, kvp.Key, utcNow);
                                        break;
                                    }
                                }

                                if (0 < syntheticLocationId)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (0 < syntheticLocationId)
            {
                lock (_lockMostRecentlyUsedIPAddresses)
                {
                    // Add throws if the IP is already present, for example when two requests race
                    // after both missed the quick check.
                    _dictionaryMostRecentlyUsedIPAddresses.Add(ipString, mru);
                    _listMostRecentlyUsedIPAddresses.Add(mru);
                    // FIFO eviction: the oldest-inserted entries leave first, and lookups do not
                    // refresh their position.
                    while (_listMostRecentlyUsedIPAddresses.Count > _maxMostRecentlyUsedCacheSize)
                    {
                        _dictionaryMostRecentlyUsedIPAddresses.Remove(_listMostRecentlyUsedIPAddresses[0].Name);
                        _listMostRecentlyUsedIPAddresses.RemoveAt(0);
                    }
                }
            }
            else
            {
                lock (_lockMostRecentlyFailedIPAddresses)
                {
                    // Failed IP entries stop being recorded once the cache is full, instead of
                    // evicting older ones, until cleanup removes expired entries.
                    if (_dictionaryMostRecentlyFailedIPAddresses.Count < _maxMostRecentlyUsedCacheSize)
                    {
                        // Recording the time makes later full checks of this address return 0
                        // until the age span has passed.
                        _dictionaryMostRecentlyFailedIPAddresses[ipString] = new MostRecentlyFailedData(ipString, utcNow);
                    }
                }
            }

            return syntheticLocationId;
        }

        /// <summary>
        /// Rebuilds the lookups derived from active nodes: public BGP nodes, private BGP nodes by
        /// owning division, non-public enterprise nodes by owning client or division, the
        /// node-to-package map and the outage exclusion list. Inactive nodes appear in none of
        /// them, and enterprise nodes owned by other object types are skipped.
        /// </summary>
        private void UpdateCaches()
        {
            // Cleared first, even when the method returns early, so the WebPageTest metadata is
            // rebuilt on its next use.
            _wptNodeMetadataCache = null;
            Dictionary<short, FeederSyntheticLocation> d;
            Dictionary<int, Dictionary<short, FeederSyntheticLocation>> d1, d2, d3;

            FeederSyntheticMonitorPackageJob fspJob = FeederSyntheticMonitorPackageJob.Instance;
            int ict = 0;
            int? intPackageId;

            // Package lookups are collected only when the package job exists, and are resolved
            // after the node lock is released.
            LinkedList<FeederSyntheticLocation> ll = (fspJob != null ? new LinkedList<FeederSyntheticLocation>() : null);

            List<long> ll2;
            lock (_lockNodesExcludedFromOutageIspData)
            {
                // Capacity is the larger of the previous list size and 101.
                ll2 = new List<long>(Math.Max(_listNodesExcludedFromOutageIspData?.Count ?? 0, ListCapacityNodesExcludedFromOutageIspData));
            }

            Dictionary<int, FeederSyntheticMonitorPackage> dPackgs;
            // The node dictionary is walked once under its lock to fill all the new lookups.
            lock (_lockDictionary)
            {
                // An empty node set clears every derived cache. The outage exclusion list keeps
                // its previous contents because the method returns early.
                if (CountDictionary == 0)
                {
                    _dictionaryBgpNodesPublic = null;
                    _dictionaryBgpNodesByDivisionPrivate = null;

                    _dictionaryEnterpriseAnyOrPrivateNodesByClient = null;
                    _dictionaryEnterpriseAnyOrPrivateNodesByDivision = null;

                    _dictionaryEnterpriseNodePackages = null;
                    return;
                }
                // Each new dictionary starts with a capacity of at least 17, or the previous size
                // if that is larger.
                d = new Dictionary<short, FeederSyntheticLocation>(Math.Max(17, _dictionaryBgpNodesPublic?.Count ?? 0));
                d1 = new Dictionary<int, Dictionary<short, FeederSyntheticLocation>>(Math.Max(17, _dictionaryBgpNodesByDivisionPrivate?.Count ?? 0));
                d2 = new Dictionary<int, Dictionary<short, FeederSyntheticLocation>>(Math.Max(17, _dictionaryEnterpriseAnyOrPrivateNodesByClient?.Count ?? 0));
                d3 = new Dictionary<int, Dictionary<short, FeederSyntheticLocation>>(Math.Max(17, _dictionaryEnterpriseAnyOrPrivateNodesByDivision?.Count ?? 0));

                foreach (var kvp in _dictionary)
                {
                    FeederSyntheticLocation sl = kvp.Value;
                    // Only active nodes feed any derived lookup, including the outage list.
                    if (sl.IsActiveActual)
                    {
                        if (ll != null)
                        {
                            intPackageId = sl.SyntheticMonitorPackageId;
                            if (intPackageId != null)
                            {
                                ict++;
                                ll.AddLast(sl);
                            }
                        }
                        if (sl.IsSyntheticNetworkTypeBgp)
                        {
                            if (sl.IsPublic)
                            {
                                d[kvp.Key] = sl;
                            }
                            else if (sl.ObjectType == AvailableObjectType.Division && sl.ObjectId > 0)
                            {
                                // Private BGP nodes are grouped only when owned by a division with
                                // a positive ID; other private BGP nodes are left out.
                                int id2 = sl.ObjectId;
                                Dictionary<short, FeederSyntheticLocation> d4;
                                if (!d1.TryGetValue(id2, out d4))
                                {
                                    d4 = new Dictionary<short, FeederSyntheticLocation>();
                                    d1.Add(id2, d4);
                                }
                                d4[kvp.Key] = sl;
                            }
                        }
                        else if (sl.IsSyntheticNetworkTypeEnterpriseAnyOrPrivate && !sl.IsPublic)
                        {
                            // Non-public enterprise nodes are filed under the owning client or
                            // division ID; other owner types are not filed.
                            int id2 = sl.ObjectId;
                            Dictionary<short, FeederSyntheticLocation> d4;
                            switch (sl.ObjectType)
                            {
                                case AvailableObjectType.Client:
                                    if (!d2.TryGetValue(id2, out d4))
                                    {
                                        d4 = new Dictionary<short, FeederSyntheticLocation>();
                                        d2.Add(id2, d4);
                                    }
                                    // Add throws on a duplicate ID, which cannot happen because
                                    // node IDs are unique keys of _dictionary.
                                    d4.Add(sl.Id, sl);
                                    break;
                                case AvailableObjectType.Division:
                                    if (!d3.TryGetValue(id2, out d4))
                                    {
                                        d4 = new Dictionary<short, FeederSyntheticLocation>();
                                        d3.Add(id2, d4);
                                    }
                                    d4.Add(sl.Id, sl);
                                    break;
                            }
                        }
                        // The outage exclusion applies to active nodes of every network type.
                        if (sl.IsExcludedFromSonarIspOutages)
                        {
                            ll2.Add(kvp.Key);
                        }
                    }
                }
            }
            // New lookups replace the old ones by reference swap, so readers never see a partly
            // filled dictionary.
            _dictionaryBgpNodesPublic = d;
            _dictionaryBgpNodesByDivisionPrivate = d1;
            _dictionaryEnterpriseAnyOrPrivateNodesByClient = d2;
            _dictionaryEnterpriseAnyOrPrivateNodesByDivision = d3;

            // Packages are resolved outside the node lock, and nodes whose package is unknown to
            // the package job are left out.
            dPackgs = (0 < ict ? new Dictionary<int, FeederSyntheticMonitorPackage>(1 + 2 * ict) : null);
            if (dPackgs != null)
            {
                FeederSyntheticMonitorPackage fspd;
                foreach (FeederSyntheticLocation sl in ll)
                {
                    intPackageId = sl.SyntheticMonitorPackageId;
                    if (intPackageId != null)
                    {
                        fspd = fspJob[intPackageId.Value];
                        if(fspd != null)
                        {
                            dPackgs[sl.Id] = fspd;
                        }
                    }
                }
            }
            _dictionaryEnterpriseNodePackages = dPackgs;

            lock (_lockNodesExcludedFromOutageIspData)
            {
                // The list is swapped under its own lock, so ArrayNodesExcludedFromSonarIspOutages
                // copies either the old list or the new one.
                _listNodesExcludedFromOutageIspData = ll2;
            }
        }

        /// <summary>
        /// Attaches each node's active restricted IP ranges, which are rows whose object type is
        /// Mesh and whose object ID equals the node ID.
        /// </summary>
        private void DoRestrictedIpAccessQuery()
        {
            ILogger log = base.Log;
            LoggerTimer lt = new LoggerTimer(log);
            short syntheticLocationId = 0;

            var x = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);

            // EF captures syntheticLocationId by reference, so each enumeration of q1 below
            // re-runs the query with the current node's ID. That means one database round trip per
            // node.
            IQueryable<RestrictedIPAccess> q1 = x.RestrictedIPAccess.Where(c =>
                (c.ObjectTypeId ?? 0) == (int)AvailableObjectType.Mesh &&
                (c.ObjectId ?? 0) == syntheticLocationId &&
                c.StatusTypeId == (byte)AvailableStatusType.Active);
            int ict = _list.Count;
            int i = 0;
            FeederSyntheticLocation sl;
            while (i < ict)
            {
                sl = _list[i++];
                syntheticLocationId = sl.Id;

                foreach (var rip in q1)
                {
                    // The counter counts the ranges AddRestrictedIPData reports as added.
                    bool b = sl.AddRestrictedIPData(rip.IpCidrOrDomain);
                    if (b)
                    {
                        lt.Counter++;
                    }
                }
            }

            lt.Stop();
        }

        /// <summary>
        /// Loads all active machines assigned to a node in one query and attaches each one to its
        /// node, skipping machines whose node is not in the current list.
        /// </summary>
        private void DoRestrictedMachinesQuery()
        {
            ILogger log = base.Log;
            LoggerTimer lt = new LoggerTimer(log);
            short syntheticLocationId = 0;

            var x = FeederUtilityEF.GetHawkDataContextEF(Connection, 150);

            IQueryable<Machine> q1 = x.Machine.Where(c =>
                (c.SyntheticLocationId ?? 0) > 0 &&
                c.StatusTypeId == (byte)AvailableStatusType.Active);

            int ict = _list.Count;
            int i = 0;
            FeederSyntheticLocation sl;
            // The ID map is built once, so each machine row finds its node without scanning the
            // list.
            Dictionary<short, FeederSyntheticLocation> d = new Dictionary<short, FeederSyntheticLocation>(1 + ict);
            for (i = 0; i < ict; i++)
            {
                sl = _list[i];
                d[sl.Id] = sl;
            }

            foreach (var machine in q1)
            {
                syntheticLocationId = machine.SyntheticLocationId ?? 0;
                if (d.TryGetValue(syntheticLocationId, out sl))
                {
                    bool b = sl.AddRestrictedMachineData(new RestrictedIPData(RestrictedIPData.RestrictedType.Machine, machine.Name, machine.MACAddress));
                    if (b)
                    {
                        lt.Counter++;
                    }
                }
            }

            lt.Stop();
        }

        /// <summary>
        /// Fills city, country and state data for each node, caching every lookup by ID, so each
        /// city, country or state is queried at most once per geo cache flush.
        /// </summary>
        private void DoGeographyCitiesQuery()
        {
            ILogger log = base.Log;
            LoggerTimer lt = new LoggerTimer(log);

            int ict = _list.Count;
            int i = 0;
            int geoCityId = 0;
            int countryStateId = 0;
            short countryId = 0;
            Country c;
            CountryState cs;
            GeographyCity gc;

            FeederSyntheticLocation sl;

            var x = FeederUtilityEF.GetHawkDataContextEF(Connection, 150);
            // These queries close over the local IDs and are re-run by FirstOrDefault with
            // whatever value the variable holds at that moment. Each variable must be set before
            // its query runs.
            IQueryable<GeographyCity> q1 = x.GeographyCity.Where(r => r.Id == geoCityId);
            IQueryable<Country> q2 = x.Country.Where(r => r.Id == countryId);
            IQueryable<CountryState> q3 = x.CountryState.Where(r => r.Id == countryStateId);

            while (i < ict)
            {
                sl = _list[i++];

                geoCityId = sl.GeographyCityId;

                if (0 < geoCityId)
                {
                    if (!_dictionaryGeographyCity.TryGetValue(geoCityId, out gc))
                    {
                        gc = q1.FirstOrDefault();
                        // Null results are cached as well, so a missing city is not queried again
                        // until the next geo cache flush.
                        _dictionaryGeographyCity[geoCityId] = gc;
                    }
                    if (gc != null)
                    {
                        lt.Counter++;
                        sl.AssignGeographyCity(gc);

                        countryId = gc.CountryId;
                        if (0 < countryId)
                        {
                            if (!_dictionaryCountry.TryGetValue(countryId, out c))
                            {
                                c = q2.FirstOrDefault();
                                _dictionaryCountry[countryId] = c;
                            }
                            if (c != null)
                            {
                                sl.AssignCountry(c);

                                countryStateId = gc.StateId ?? 0;
                                // StateId is stored as a short, so state IDs above short.MaxValue
                                // are skipped rather than truncated.
                                if (0 < countryStateId && countryStateId <= short.MaxValue)
                                {
                                    sl.StateId = (short)countryStateId;
                                    if (!_dictionaryCountryState.TryGetValue(countryStateId, out cs))
                                    {
                                        cs = q3.FirstOrDefault();
                                        _dictionaryCountryState[countryStateId] = cs;
                                    }
                                    if (cs != null)
                                    {
                                        sl.StateName = cs.Name;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The log suffix reports cache sizes, not the number of nodes updated.
            lt.Suffix = string.Format("countries={0}, states={1}", _dictionaryCountry.Count, _dictionaryCountryState.Count);

            lt.Stop();
        }

        /// <summary>
        /// Fills the ISP name from a per-ID cache, querying the database only for IDs not yet
        /// cached.
        /// </summary>
        private void DoInternetServiceProvidersQuery()
        {
            ILogger log = base.Log;
            LoggerTimer lt = new LoggerTimer(log);

            int ict = _list.Count;
            int i = 0, id = 0;
            InternetServiceProvider isp;
            FeederSyntheticLocation sl;

            var x = FeederUtilityEF.GetHawkDataContextEF(Connection, 150);
            IQueryable<InternetServiceProvider> q1 = x.InternetServiceProvider.Where(c => c.Id == id);

            while (i < ict)
            {
                sl = _list[i++];

                id = sl.InternetServiceProviderId;

                if (0 < id)
                {
                    if (!_dictionaryInternetServiceProvider.TryGetValue(id, out isp))
                    {
                        isp = q1.FirstOrDefault();
                        _dictionaryInternetServiceProvider[id] = isp;
                    }
                    if (isp != null)
                    {
                        lt.Counter++;
                        sl.InternetServiceProviderName = isp.Name;
                    }
                }
            }

            lt.Suffix = string.Format("isps={0}", _dictionaryInternetServiceProvider.Count);
            lt.Stop();
        }

        /// <summary>
        /// Same pattern for the ASN name, keyed by the node's ASN value; a null ASN counts as 0 and
        /// is skipped.
        /// </summary>
        private void DoAsnGlobalsQuery()
        {
            ILogger log = base.Log;
            LoggerTimer lt = new LoggerTimer(log);

            int ict = _list.Count;
            int i = 0, id = 0;
            AsnGlobal asn;
            FeederSyntheticLocation sl;

            var x = FeederUtilityEF.GetHawkDataContextEF(Connection, 150);
            IQueryable<AsnGlobal> q1 = x.AsnGlobal.Where(c => c.Id == id);

            while (i < ict)
            {
                sl = _list[i++];

                id = sl.AsnValue ?? 0;

                if (0 < id)
                {
                    if (!_dictionaryAsnGlobal.TryGetValue(id, out asn))
                    {
                        asn = q1.FirstOrDefault();
                        _dictionaryAsnGlobal[id] = asn;
                    }
                    if (asn != null)
                    {
                        lt.Counter++;
                        sl.AsnName = asn.Name;
                    }
                }
            }

            lt.Suffix = string.Format("asn_globals={0}", _dictionaryAsnGlobal.Count);
            lt.Stop();
        }

        /// <summary>
        /// Same pattern for the location facility name.
        /// </summary>
        private void DoLocationFacilitiesQuery()
        {
            ILogger log = base.Log;
            LoggerTimer lt = new LoggerTimer(log);

            int ict = _list.Count;
            int i = 0, id = 0;
            LocationFacility lf;
            FeederSyntheticLocation sl;

            var x = FeederUtilityEF.GetHawkDataContextEF(Connection, 150);
            IQueryable<LocationFacility> q1 = x.LocationFacility.Where(c => c.Id == id);

            while (i < ict)
            {
                sl = _list[i++];

                id = sl.LocationFacilityId;

                if (0 < id)
                {
                    if (!_dictionaryLocationFacility.TryGetValue(id, out lf))
                    {
                        lf = q1.FirstOrDefault();
                        _dictionaryLocationFacility[id] = lf;
                    }
                    if (lf != null)
                    {
                        lt.Counter++;
                        sl.LocationFacilityName = lf.Name;
                    }
                }
            }

            lt.Suffix = string.Format("location_facilities={0}", _dictionaryLocationFacility.Count);
            lt.Stop();
        }

        /// <summary>
        /// show_bgp=1 lists the public BGP nodes when there are any. Otherwise
        /// show_bgp_division_private=N lists that division's private ones. Returns false when
        /// neither applies, so the caller tries the next view.
        /// </summary>
        private bool GetMonitorResultsBgpNodes(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext, HtmlWriter w, MonitorFormat format)
        {
            string title = MonitorName;
            string v;
            Dictionary<short, FeederSyntheticLocation> d = null;
            if (parameters != null && parameters.TryGetValue(MonitorParameterShowBgpNodes, out v) && v.Equals("1") && 0 < CountBgpNodes)
            {
                d = _dictionaryBgpNodesPublic;
                title += ":" + MonitorParameterShowBgpNodes;
            }
            else if (parameters != null && parameters.TryGetValue(MonitorParameterShowBgpNodesByDivisionPrivate, out v))
            {
                int d1;
                // A non-numeric or non-positive division ID, or an unknown division, leaves d
                // null.
                if (int.TryParse(v, out d1) && 0 < d1 && 0 < CountBgpNodesByDivisionPrivate)
                {
                    if (_dictionaryBgpNodesByDivisionPrivate?.TryGetValue(d1, out d) ?? false)
                    {
                        title += string.Format(":{0}={1}", MonitorParameterShowBgpNodesByDivisionPrivate, d1);
                    }
                }
            }

            bool b = d != null;
            if (b)
            {
                GetMonitorResultsNodes(parameters, responseContext, w, format, title, d);
            }
            return b;
        }

        /// <summary>
        /// The JSON format lists each node as an object with Id and Name. Other formats render a
        /// titled table sorted by ID, with a link to each node.
        /// </summary>
        private void GetMonitorResultsNodes(
            IDictionary<string, string> parameters,
            IMonitorQueryResponseContext responseContext,
            HtmlWriter w,
            MonitorFormat format,
            string title,
            Dictionary<short, FeederSyntheticLocation> dictionaryNodes)
        {
            // ParseParametersFormat may change format from the request before the branch below.
            ParseParametersFormat(parameters, responseContext, ref format);

            if (format == MonitorFormat.Json)
            {
                int ictN = dictionaryNodes?.Count ?? 0;
                var l = new List<JsonObject>(ictN);
                foreach (var sl in dictionaryNodes.Values)
                {
                    var dd = new Dictionary<string, JsonObject>(3);
                    dd[JsonKeyId] = new JsonObject(sl.Id);
                    dd[JsonKeyName] = new JsonObject(sl.Name);

                    l.Add(new JsonObject(dd));
                }

                var d = new JsonObject(l);
                w.Append(d.ToString());
            }
            else
            {
                w.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, title));
                // IDs are sorted so the HTML table has a stable order.
                var sortedIds = dictionaryNodes.Keys.ToList();
                sortedIds.Sort();
                w
                    .Table()
                    .Tr()
                    .Th("ID")
                    .Th(JsonKeyName)
                    .TrEnd();
                FeederSyntheticLocation sl;
                foreach (var id in sortedIds)
                {
                    sl = dictionaryNodes[id];
                    w.TableKeyValueRecord(MonitorQuerySingleton.GetMonitorAnchor(this, id), sl?.Name);
                }
                w.TableEnd();
            }
            w.BodyEndHtmlEnd();
        }
        
        /// <summary>
        /// Lists nodes by owner. show_enterprise_clients=1 or show_enterprise_divisions=1 lists
        /// owner IDs with node counts, while enterprise_client=N or enterprise_division=N lists one
        /// owner's nodes. Returns false when no parameter applies or the ID is unknown.
        /// </summary>
        private bool GetMonitorResultsEnterpriseAnyOrPrivateNodes(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext, HtmlWriter w, MonitorFormat format)
        {
            string title = MonitorName;
            string v;
            Dictionary<int, Dictionary<short, FeederSyntheticLocation>> nodesByOwnerId = null;
            Dictionary<short, FeederSyntheticLocation> ownerNodes = null;
            bool isClient = false;
            if (parameters != null && parameters.TryGetValue(MonitorParameterShowEnterpriseNodesByClient, out v) && v.Equals("1") && 0 < CountEnterpriseAnyOrPrivateNodesByClient)
            {
                nodesByOwnerId = _dictionaryEnterpriseAnyOrPrivateNodesByClient;
                title += ":" + MonitorParameterShowEnterpriseNodesByClient;
                isClient = true;
            }
            else if (parameters != null && parameters.TryGetValue(MonitorParameterShowEnterpriseNodesByDivision, out v) && v.Equals("1") && 0 < CountEnterpriseAnyOrPrivateNodesByDivision)
            {
                nodesByOwnerId = _dictionaryEnterpriseAnyOrPrivateNodesByDivision;
                title += ":" + MonitorParameterShowEnterpriseNodesByDivision;
            }
            else
            {
                int id;
                if (parameters != null && parameters.TryGetValue(MonitorParameterShowEnterpriseNodesByClientById, out v) &&
                    int.TryParse(v, out id) && 0 < CountEnterpriseAnyOrPrivateNodesByClient &&
                    (_dictionaryEnterpriseAnyOrPrivateNodesByClient?.TryGetValue(id, out ownerNodes) ?? false))
                {
                    title += string.Format(":{0}={1}", MonitorParameterShowEnterpriseNodesByClientById, id);
                }
                else if (parameters != null && parameters.TryGetValue(MonitorParameterShowEnterpriseNodesByDivisionById, out v) &&
                    int.TryParse(v, out id) && 0 < CountEnterpriseAnyOrPrivateNodesByDivision &&
                    (_dictionaryEnterpriseAnyOrPrivateNodesByDivision?.TryGetValue(id, out ownerNodes) ?? false))
                {
                    title += string.Format(":{0}={1}", MonitorParameterShowEnterpriseNodesByDivisionById, id);
                }
                else
                {
                    return false;
                }
            }

            // A single owner's nodes reuse the node list view; the all-owners view shows counts
            // only.
            if (ownerNodes != null)
            {
                GetMonitorResultsNodes(parameters, responseContext, w, format, title, ownerNodes);
            }
            else
            {
                w.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, title));
                var sortedIds = nodesByOwnerId.Keys.ToList();
                sortedIds.Sort();
                string idKey = isClient ? MonitorParameterShowEnterpriseNodesByClientById : MonitorParameterShowEnterpriseNodesByDivisionById;
                w
                    .Table()
                    .Tr()
                    .Th((isClient ? "Client" : "Division") + "-ID")
                    .Th("Count<br/>Enterprise-Any-Or-Private<br/>Nodes")
                    .TrEnd()
                ;
                foreach (var id in sortedIds)
                {
                    if (nodesByOwnerId.TryGetValue(id, out ownerNodes))
                    {
                        // Each owner ID links back to this monitor with the matching by-ID
                        // parameter.
                        w.TableKeyValueRecord(
                            MonitorQuerySingleton.GetMonitorAnchor(this, string.Format("{0}={1}", idKey, id), string.Format("{0}", id)),
                            ownerNodes.Count);
                    }
                }
                w.TableEnd();
            }
            return true;
        }
    }
}
