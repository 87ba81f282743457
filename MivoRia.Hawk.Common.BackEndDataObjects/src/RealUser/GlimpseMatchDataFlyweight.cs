/*
 * Keeps one normalized string, a page URL or a user agent, together with a hash computed from it,
 * and reads and writes it as a versioned binary record. Setting Data runs the input through
 * PrepareUrlForHash or PrepareUserAgentForHash, stores the prepared text and fills one hash field.
 * Version 1 fills the _hashMD5 byte array through EncryptHashMD5. Later versions keep a match type
 * plus a 64-bit DJB2 value for page URLs or a 32-bit SDBM value for user agents. Version and match
 * type must be in place before Data is set, because the setter branches on both. The binary layout
 * and the hash code branch the same way, and the key and ordering use whichever hash is set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Instances are keyed and ordered by match type and hash, not by the text, so two different
    /// strings with the same hash share a key.
    /// </summary>
    [
        Serializable,
        DataContract,
        SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Required."),
        SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification="Required.")
    ]
    public class GlimpseMatchDataFlyweight
        :
        BaseVersionedData,
        IBinaryReaderWriterNoEndOfRecord,
        ICloneable,
        IComparable<GlimpseMatchDataFlyweight>,
        IEquatable<GlimpseMatchDataFlyweight>,
        IKey,
        IMonitorHeaderContentFooterPivoted,
        IRandomize
    {
        #region Constructors and Destructor

        public GlimpseMatchDataFlyweight()
            :
            base()
        {
        }
        /// <summary>
        /// Stores the data and hash exactly as given, with no preparation and no check that the
        /// hash fits the data; the match type stays at its default, PageUrl.
        /// </summary>
        public GlimpseMatchDataFlyweight(String data, Byte[] hashMD5)
            :
            this()
        {
            _data = data;
            _hashMD5 = hashMD5;
        }
        /// <summary>
        /// Like the MD5 constructor: data and DJB2 value are stored as given, and the match type
        /// stays PageUrl.
        /// </summary>
        public GlimpseMatchDataFlyweight(String data, UInt64 hashDJB2)
            :
            this()
        {
            _data = data;
            _hashDJB2 = hashDJB2;
        }
        /// <summary>
        /// The only constructor that sets UserAgent, so the SDBM value is the one the binary layout
        /// and GetHashCode use for version 2 and above.
        /// </summary>
        public GlimpseMatchDataFlyweight(String data, UInt32 hashSDBM)
            :
            this()
        {
            _matchType = MatchType.UserAgent;
            _data = data;
            _hashSDBM = hashSDBM;
        }
        public GlimpseMatchDataFlyweight(GlimpseMatchDataFlyweight copyFrom)
            :
            base(copyFrom)
        {
            _data = copyFrom._data;
            _matchType = copyFrom._matchType;
            _hashDJB2 = copyFrom._hashDJB2;
            _hashSDBM = copyFrom._hashSDBM;

            // The MD5 array is copied, not shared, so a later change to one instance's array
            // cannot show up in the other.
            if(null != copyFrom._hashMD5)
            {
                _hashMD5 = new Byte[copyFrom._hashMD5.Length];
                Array.Copy(copyFrom._hashMD5, _hashMD5, _hashMD5.Length);
            }
        }
        #endregion

        #region IBinaryReaderWriterNoEndOfRecord Members
        public int BinarySize
        {
            get
            {
                // Sums the base part, the hash part for the version, and the data part; e.g. a
                // version-2 user agent with 100 characters of data gives 2 + (1 + 4) + (2 + 100) =
                // 109.
                int result = 2
                        + (Version > 1 ? 1 + (_matchType == MatchType.UserAgent ? 4 : 8) : 1 + (_hashMD5 != null ? _hashMD5.Length : 0))
                        + (2 + (_data != null ? _data.Length : 0));

                return result;
            }
        }

        public override void Write(BinaryWriter writer)
        {
            WriteNoEndOfRecord(writer);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Writes the base part, then either a match-type byte followed by the DJB2 or SDBM value
        /// (version 2 and above) or the _hashMD5 array through WriteVarBinary1 (version 1), then
        /// the data; ReadNoEndOfRecord reads the same fields in the same order, so both must change
        /// together.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);

            byte version = Version;

            if(1 < version)
            {
                writer.Write((byte)_matchType);

                // Any type other than UserAgent writes the 8-byte DJB2 value, so a version-2 page
                // URL takes 8 bytes here and a user agent 4.
                if(_matchType != MatchType.UserAgent)
                    writer.Write(_hashDJB2);
                else
                    writer.Write(_hashSDBM);
            }
            else
                BinaryFileUtility.WriteVarBinary1(writer, _hashMD5);

            BinaryFileUtility.WriteVarString2(writer, _data);
        }

        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// The branch uses Version as base.Read leaves it, and the hash fields that are not read
        /// are reset, so no value from an earlier record survives in a reused instance.
        /// </summary>
        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;

            if(1 < version)
            {
                _matchType = (MatchType) reader.ReadByte();
                if(MatchType.UserAgent != _matchType)
                {
                    _hashDJB2 = reader.ReadUInt64();
                    _hashSDBM = 0;
                }
                else
                {
                    _hashSDBM = reader.ReadUInt32();
                    _hashDJB2 = 0;
                }
                _hashMD5 = null;
            }
            else
            {
                BinaryFileUtility.ReadVarBinary1(reader, ref _hashMD5, true);
                _hashDJB2 = 0;
                _hashSDBM = 0;
                // Version-1 records carry no type byte, so they are always read as page URLs.
                _matchType = MatchType.PageUrl;
            }

            // The data is assigned directly, not through the Data setter, so the stored text is
            // not prepared or hashed again.
            BinaryFileUtility.ReadVarString2(reader, ref _data);
        }

        /// <summary>
        /// Resets the hashes and data but leaves _matchType; once every hash is zero or null,
        /// MatchTypeValue accepts a new type again.
        /// </summary>
        public virtual void Clear()
        {
            _hashMD5 = null;
            _hashDJB2 = 0;
            _hashSDBM = 0;
            _data = null;
        }

        public override Byte CurrentVersion { get { return CurrentVersionValue; } }

        /// <summary>
        /// Class name controlling parameter.
        /// </summary>
        public const String ClassName = "GlimpseMatchDataFlyweight";
        /// <summary>
        /// Base versioning controlling parameter.
        /// </summary>
        public const Byte CurrentVersionValue = (Byte)2;

        /// <summary>
        /// Retrieves the hash key.
        /// </summary>
        public String KeyString { get { return String.Format(CultureInfo.InvariantCulture, "{0},{1}", (byte)_matchType, (0 < _hashDJB2) ? _hashDJB2 : _hashSDBM); } }

        /// <summary>
        /// KeyString joins the match type number and whichever of DJB2 or SDBM is nonzero, e.g. a
        /// user agent with SDBM 12345 gives "1,12345"; a version-1 record has both at zero, so its
        /// key is "0,0" whatever its MD5 array holds.
        /// </summary>
        public Object Key { get { return KeyString; } }


        #endregion

        #region IMonitorHeaderContentFooter Members
        /// <summary>
        /// Opens a table and writes the header row whose columns line up with the cells of
        /// GetMonitorContentPivoted.
        /// </summary>
        public String GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer
                .Table()
                    .Tr()
                        .Th("Hash-Code")
                        .Th("Data")
                        .Append(
                            GetMonitorHeaderPivotedAdditional(format)
                        )
                    .TrEnd()
            ;

            return writer.ToString();
        }

        /// <summary>
        /// Hook for extra header cells; it must add as many cells as
        /// GetMonitorContentPivotedAdditional does, or the pivoted rows no longer line up with the
        /// header.
        /// </summary>
        protected virtual string GetMonitorHeaderPivotedAdditional(MonitorFormat format)
        {
            return string.Empty;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // Shows whichever hash is set, DJB2 first; a version-1 record with only an MD5 array
            // gets no hash row.
            if (0 < this._hashDJB2)
                writer.TableKeyValueRecord("Hash-Code (DJB2)", this._hashDJB2);
            else if (0 < this._hashSDBM)
                writer.TableKeyValueRecord("Hash-Code (SDBM)", this._hashSDBM);

            // The &nbsp; keeps the data cell from rendering empty when no data is set.
            writer.TableKeyValueRecord("Data", _data ?? "&nbsp;");

            return writer.ToString();
        }

        public String GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // One row per instance; the hash cell falls back to SDBM when DJB2 is zero, as
            // KeyString does.
            writer
                .Tr()
                    .Td((0 < _hashDJB2) ? _hashDJB2 : _hashSDBM)
                    .Td(_data)
                    .Append(
                        GetMonitorContentPivotedAdditional(format)
                    )
                .TrEnd()
            ;

            return writer.ToString();
        }

        protected virtual string GetMonitorContentPivotedAdditional(MonitorFormat format)
        {
            return string.Empty;
        }

        #endregion

        #region IComparable<(Of <(T>)>) Members

        /// <summary>
        /// Orders by match type, then DJB2, then SDBM; neither the data text nor the MD5 array
        /// takes part, so version-1 records that differ only in MD5 compare as equal.
        /// </summary>
        public int CompareTo(GlimpseMatchDataFlyweight other)
        {
            int result = this._matchType.CompareTo(other._matchType);
            if (result == 0)
            {
                result = this._hashDJB2.CompareTo(other._hashDJB2);
                if (result == 0)
                {
                    result = this._hashSDBM.CompareTo(other._hashSDBM);
                }
            }
            return result;
        }
        #endregion

        #region IEquatable<(Of <(T>)>) Members

        /// <summary>
        /// Compares the base part, DJB2, the MD5 content (both null, or the same bytes compared as
        /// hex text) and the data text; one null MD5 array against a non-null one is unequal, and
        /// SDBM is not compared on its own.
        /// </summary>
        public bool Equals(GlimpseMatchDataFlyweight other)
        {
            Boolean isEqual =
                base.Equals(other)
            &&
                this._hashDJB2.Equals(other._hashDJB2)
            &&
                (
                    (null == this._hashMD5 && null == other._hashMD5)
                    ||
                    (
                        null != this._hashMD5 && null != other._hashMD5
                        &&
                        String.Equals(
                            StringUtility.ConvertByteArrayToHexString(this._hashMD5),
                            StringUtility.ConvertByteArrayToHexString(other._hashMD5)
                        )
                    )
                )
            &&
                String.Equals(this._data, other._data);

            return isEqual;
        }
        #endregion

        #region IRandomize Members
        /// <summary>
        /// Its only listed value is CurrentVersionValue.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey,
            new Int64[] {
                CurrentVersionValue
            }
        );
        /// <summary>
        /// Base versioning controlling parameter.
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseMatchDataFlyweight.Version";

        /// <summary>
        /// The bounds 0 and 1 are the numeric values of PageUrl and UserAgent.
        /// </summary>
        static readonly RandomizeParameter RandomizeMatchType = new RandomizeParameter(
            RandomizeMatchTypeKey,
            0, 1
            );
        /// <summary>
        /// Base versioning controlling parameter.
        /// </summary>
        public const string RandomizeMatchTypeKey = "GlimpseMatchDataFlyweight.MatchType";

        static readonly RandomizeParameter RandomizeData = new EnglishStringRandomizeParameter(
            RandomizeDataKey,
            RandomizeStringCase.NoPreference, 32, 128
            );
        /// <summary>
        /// Base versioning controlling parameter.
        /// </summary>
        public const string RandomizeDataKey = "GlimpseMatchDataFlyweight.Url";

        /// <summary>
        /// For each public property defines the randomization
        /// parameters on how to randomize.
        /// </summary>
        /// <param name="parameters">
        /// An optional dictionary describing the parameters
        /// by name of the public property and the randomization
        /// parameters to associate with that class property
        /// when randomly generating data.
        /// </param>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        /// <summary>
        /// Version, then match type, then Data: the Data setter reads the first two to choose how
        /// to prepare and which hash to fill. Version 1 always gets PageUrl. _matchType is assigned
        /// directly, bypassing the guard in MatchTypeValue, and hash fields from an earlier value
        /// are not reset here; GlimpseMatchRecord.Randomize calls Clear before this.
        /// </summary>
        public virtual void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            byte v = Version;
            _matchType = MatchType.PageUrl;
            if(1 < v)
                _matchType = (MatchType) RandomizeUtility.RandomByte(parameters, RandomizeMatchType);

            // Random text goes through the Data setter, so it is normalized and hashed like real
            // input.
            Data = RandomizeUtility.RandomString(parameters, RandomizeData);
        }
        #endregion

        public static string PrepareUrlForHash(String url, int maxUrlLength = 1000, bool preventTruncatedUrls = false, Func<string, string> fnCustomUrlTruncation = null, bool keepUrlParameters = false)
        {
            if (url == null) return null;

            string s = url.Trim();

            int idx;

            bool startsWithHttpOrHttps = UrlUtility.DoesUrlStartWithHttpOrHttps(s);
            if (startsWithHttpOrHttps)
            {
                idx = s.IndexOf("//");
                if (-1 != idx)
                    s = s.Substring(idx + 2);
            }

            string domainName = string.Empty;
            // The lazy match captures everything before the first slash as the host; with no slash
            // the match fails, the host stays empty and the whole string is treated as the path.
            Match m1 = RegexDomainNameOnly.Match(s);
            if (m1.Success)
            {
                domainName = m1.Groups[1].ToString().Trim();
                if (startsWithHttpOrHttps && string.IsNullOrEmpty(domainName))
                    return null;

                // A bare "." host returns null when a scheme was given and is otherwise dropped.
                if (string.Equals(domainName, "."))
                {
                    if (startsWithHttpOrHttps)
                        return null;
                    else
                        domainName = string.Empty;
                }

                // From here s holds the path from the first slash on, slash included.
                idx = s.IndexOf("/");
                if (-1 != idx)
                    s = s.Substring(idx, s.Length - idx).Trim();
            }

            if (!keepUrlParameters)
            {
                idx = s.IndexOfAny(RemovableCharacters);
                if (-1 != idx)
                    s = s.Substring(0, idx).Trim();
            }

            // The trailing strip is skipped only when the result would be a lone "/" with no host,
            // so "/" survives as the root path while "example.com/" becomes "example.com";
            // checking the length first keeps s[0] from running on an empty string.
            if (s.Length + domainName.Length != 1 || s[0] != '/')
            {
                Match m2 = RegexTrailingRemovableCharacters.Match(s);
                if (m2.Success)
                    s = m2.Groups[1].ToString().Trim();
            }

            // Null is returned when neither a path nor a host is left, e.g. for "?x".
            if (string.IsNullOrEmpty(s) && string.IsNullOrEmpty(domainName))
                return null;

            // When a host was split off, this masks the path alone, so digits in the host are
            // kept.
            if (!preventTruncatedUrls)
                s = ValidateUrl(s);

            if (!string.IsNullOrEmpty(domainName))
                s = domainName + s;

            // The cap counts host plus path, and the custom function sees the already capped
            // string.
            if (s.Length > maxUrlLength)
                s = s.Substring(0, maxUrlLength).Trim();

            if (fnCustomUrlTruncation != null)
                s = fnCustomUrlTruncation(s);

            return s;
        }

        /// <summary>
        /// Replaces the text of capture group 1 in every match with a single "*", keeping the text
        /// between matches. Null or empty input, no match, or a regex without a capture group
        /// returns the input unchanged.
        /// </summary>
        public static string ReplaceFirstPatternGroupWithAsterisk(string data, Regex regex)
        {
            if (string.IsNullOrEmpty(data))
                return data;
            MatchCollection replaceMatches = regex.Matches(data);
            if (replaceMatches.Count == 0)
                return data;

            int endOfPrevious = 0;
            string ret = string.Empty;

            foreach (Match m in replaceMatches)
            {
                GroupCollection groups = m.Groups;
                if (groups.Count <= 1)
                    break;
                Group group = groups[1];
                int i = group.Index;
                // Text from the end of the previous group up to this one is kept before the "*";
                // for "a12345b678" with (\d{3,}) the first pass adds "a*" and sets endOfPrevious
                // to 6, the second adds "b*", giving "a*b*".
                ret = ret +
                    ((0 < i) ? data.Substring(endOfPrevious, i - endOfPrevious) : string.Empty)
                    +
                    "*";

                endOfPrevious = i + group.Length;
            }

            // endOfPrevious still at zero means nothing was replaced; otherwise the tail after the
            // last group is appended.
            if (endOfPrevious == 0)
                ret = data;
            else
            {
                int leftover = data.Length - endOfPrevious;
                if (leftover > 0)
                    ret += data.Substring(endOfPrevious, leftover);
            }

            return ret;
        }

        public static string ValidateUrl(string name)
        {
            return ReplaceFirstPatternGroupWithAsterisk(name, RegexTooManyConsecutiveDigitsUrl);
        }

        /// <summary>
        /// Uses PrepareUrlForHash with its defaults; a null prepared URL leaves hashMD5 null.
        /// </summary>
        public static string PrepareUrlForHashMD5(String url, out Byte[] hashMD5)
        {
            String urlPrepared = PrepareUrlForHash(url);
            if (null != urlPrepared)
                hashMD5 = EncryptHashMD5.Encrypt(urlPrepared);
            else
                hashMD5 = null;
            return urlPrepared;
        }

        /// <summary>
        /// Takes the URL options from the site: the custom truncation only when
        /// HasCustomTruncatedUrlsRegex is true, and both flags false when site is null.
        /// </summary>
        public static string PrepareUrlForHashDJB2(String url, FeederGlimpseSite site, out UInt64 hashDJB2, int maxUrlLength = 1000)
        {
            Func<string, string> fnCustomUrlTruncation = null;
            if (site != null)
            {
                if (site.HasCustomTruncatedUrlsRegex == true)
                    fnCustomUrlTruncation = site.ValidateByCustomTruncateUrls;
            }
            return PrepareUrlForHashDJB2(url, out hashDJB2, maxUrlLength, site != null ? site.DoPreventTruncatedUrls : false, fnCustomUrlTruncation, site != null ? site.DoKeepUrlParameters : false);
        }

        /// <summary>
        /// A null prepared URL gives 0, which KeyString and HashDJB2OrSDBM read as no DJB2 hash.
        /// </summary>
        public static string PrepareUrlForHashDJB2(String url, out UInt64 hashDJB2, int maxUrlLength = 1000, bool preventTruncatedUrls = false, Func<string, string> fnCustomUrlTruncation = null, bool keepUrlParameters = false)
        {
            String urlPrepared = PrepareUrlForHash(url, maxUrlLength, preventTruncatedUrls, fnCustomUrlTruncation, keepUrlParameters);
            if (null != urlPrepared)
                hashDJB2 = HashUtility.DJB2_64(urlPrepared);
            else
                hashDJB2 = 0;
            return urlPrepared;
        }

        /// <summary>
        /// Trims, collapses each run of two or more whitespace characters to one space, cuts to
        /// maxUserAgentLength and trims again, then masks through ValidateUserAgent. E.g. "
        /// Mozilla/5.0   (X11) 1234567 " becomes "Mozilla/5.0 (X11) *". Null, empty or
        /// all-whitespace input gives null.
        /// </summary>
        public static String PrepareUserAgentForHash(String userAgent, int maxUserAgentLength = MaxUserAgentLength)
        {
            string userAgentPrepared = null;

            if (!string.IsNullOrEmpty(userAgent))
            {
                userAgentPrepared = userAgent.Trim();

                if (!string.IsNullOrEmpty(userAgentPrepared))
                {
                    // Remove Multiple-Whitespace.
                    userAgentPrepared = RegexReplaceMultipleWhitespaceWithSingle.Replace(userAgentPrepared, " ");
                    // Check Length.
                    if (userAgentPrepared.Length > maxUserAgentLength)
                        userAgentPrepared = userAgentPrepared.Substring(0, maxUserAgentLength).Trim();

                    userAgentPrepared = ValidateUserAgent(userAgentPrepared);
                }
                else
                    userAgentPrepared = null;
            }

            return userAgentPrepared;
        }

        public static string ValidateUserAgent(string name)
        {
            string user_agent = ReplaceFirstPatternGroupWithAsterisk(name, RegexTooManyConsecutiveDigitsUserAgent);

            if (!String.IsNullOrEmpty(user_agent))
            {
                if (!String.IsNullOrEmpty(user_agent))
                {
                    for (int i = 0 ; i < MaxOtherUserAgentAdjustments ; i++)
                    {
                        System.Text.RegularExpressions.Match users_match = RegexOtherUserAgentAdjustments[i].Match(user_agent);
                        if (users_match.Success)
                        {
                            System.Text.RegularExpressions.Group users_group = users_match.Groups[2];
                            int users_group_index = users_group.Index;

                            user_agent = string.Format(
                                System.Globalization.CultureInfo.InvariantCulture,
                                "{0}*{1}",
                                    0 < users_group_index ? user_agent.Substring(0, users_group_index) : string.Empty,
                                    user_agent.Substring(users_group_index + users_group.Length)
                                );
                        }
                    }
                }
            }

            return user_agent;
        }

        /// <summary>
        /// Same preparation as PrepareUserAgentForHash, then a 32-bit SDBM value, or 0 when the
        /// prepared text is null.
        /// </summary>
        public static String PrepareUserAgentForHashSDBM(String userAgent, out UInt32 hashSDBM, int maxUserAgentLength = MaxUserAgentLength)
        {
            String userAgentPrepared = PrepareUserAgentForHash(userAgent, maxUserAgentLength);
            if (null != userAgentPrepared)
                hashSDBM = HashUtility.SDBM(userAgentPrepared);
            else
                hashSDBM = 0;
            return userAgentPrepared;
        }

        /// <summary>
        /// Same preparation, hashed with the 64-bit DJB2 instead; 0 when the prepared text is null.
        /// </summary>
        public static String PrepareUserAgentForHashDJB2(String userAgent, out UInt64 hashDJB2, int maxUserAgentLength = MaxUserAgentLength)
        {
            String userAgentPrepared = PrepareUserAgentForHash(userAgent, maxUserAgentLength);
            if (null != userAgentPrepared)
                hashDJB2 = HashUtility.DJB2_64(userAgentPrepared);
            else
                hashDJB2 = 0;
            return userAgentPrepared;
        }

        public static String GetHashMD5Key(Byte[] hashMD5)
        {
            if (null == hashMD5)
                return null;

            return Convert.ToBase64String(hashMD5);
        }

        /// <summary>
        /// Unlike GetHashMD5Key, null goes straight to Convert.ToBase64String, which throws
        /// ArgumentNullException.
        /// </summary>
        public static String GetHashMD5KeyWithoutNullCheck(Byte[] hashMD5)
        {
            return Convert.ToBase64String(hashMD5);
        }

        public virtual object Clone()
        {
            return new GlimpseMatchDataFlyweight(this);
        }

        /// <summary>
        /// Uses the hash field that version and match type make active: for version 1, the MD5
        /// bytes decoded as UTF-8 text and hashed (0 when null); otherwise SDBM for user agents and
        /// DJB2 for any other type, cast to int.
        /// </summary>
        public override int GetHashCode()
        {
            if (Version <= 1)
            {
                if (_hashMD5 == null)
                    return 0;

                return Encoding.UTF8.GetString(_hashMD5).GetHashCode();
            }

            if (_matchType == MatchType.UserAgent)
                return (int)_hashSDBM;
            return (int)_hashDJB2;
        }

        /// <summary>
        /// A data-contract read skips the constructors, so the version is set here as the
        /// parameterless constructor does, before Data recomputes the hash.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingGlimpseMatchDataFlyweight(StreamingContext context)
        {
            Version = CurrentVersionValue;
        }

        // Order puts Data after MatchTypeValue in a data-contract read.
        [DataMember(Order = 1)]
        public String Data
        {
            get
            {
                return _data;
            }
            // The value is prepared and hashed before it is stored, so _data holds the normalized
            // form, e.g. "  Mozilla   5.0 " on a user agent is stored as "Mozilla 5.0". Input that
            // prepares to null stores null with a zero or null hash. Page URLs here use the
            // PrepareUrlForHashDJB2 defaults, not any site settings.
            set
            {
                if (Version > 1)
                {
                    if (_matchType != MatchType.UserAgent)
                    {
                        _data = PrepareUrlForHashDJB2(value, out _hashDJB2);
                        return;
                    }

                    _data = PrepareUserAgentForHashSDBM(value, out _hashSDBM);
                    return;
                }

                _data = PrepareUrlForHashMD5(value, out _hashMD5);
            }
        }

        /// <summary>
        /// The empty setter drops any deserialized value; the hash is rebuilt when Data is set.
        /// </summary>
        [DataMember]
        public UInt64 HashDJB2 { get { return _hashDJB2; } set { } }
        /// <summary>
        /// Nonzero DJB2 wins, otherwise SDBM; 0 when neither is set.
        /// </summary>
        public UInt64 HashDJB2OrSDBM { get { return 0 < _hashDJB2 ? _hashDJB2 : _hashSDBM; } }

        /// <summary>
        /// Setter ignored as for HashDJB2.
        /// </summary>
        [DataMember]
        public Byte[] HashMD5 { get { return _hashMD5; } set { } }
        public String HashMD5Key { get { return GetHashMD5Key(_hashMD5); } }

        [DataMember]
        public UInt32 HashSDBM { get { return _hashSDBM; } set { } }

        /// <summary>
        /// Written as one byte in the binary layout, and its numeric value leads KeyString.
        /// </summary>
        public enum MatchType
        {
            PageUrl,
            UserAgent
        }

        /// <summary>
        /// The setter only takes effect while every hash is unset, so the type cannot change under
        /// an already hashed value; set it before Data or call Clear first.
        /// </summary>
        [DataMember]
        public MatchType MatchTypeValue { get { return _matchType; } set { if (null == _hashMD5 && 0 == _hashDJB2 && 0 == _hashSDBM) _matchType = value; } }
        /// <summary>
        /// False when no data is set; otherwise true when the regex matches anywhere in the
        /// normalized text.
        /// </summary>
        public bool IsMatch(Regex regex)
        {
            return _data != null && regex.Match(_data).Success;
        }

        /// <summary>
        /// Maximum length of User-Agents.
        /// </summary>
        public const int MaxUserAgentLength = 255;

        /// <summary>
        /// There is an odd case where users add a square bracket char, followed by "FBAN" and a path character,
        /// that do not match any of the set expressions.
        /// </summary>
        private const int MaxOtherUserAgentAdjustments = 1;

        /// <summary>
        /// Filled only for version-1 records; Read sets it to null for later versions.
        /// </summary>
        private Byte[] _hashMD5;

        /// <summary>
        /// Defaults to PageUrl; version-1 reads force PageUrl.
        /// </summary>
        MatchType _matchType;

        /// <summary>
        /// User-agent hash for version 2 and above; 0 means unset.
        /// </summary>
        UInt32 _hashSDBM;

        /// <summary>
        /// Page-URL hash for version 2 and above; 0 means unset.
        /// </summary>
        UInt64 _hashDJB2;

        /// <summary>
        /// Glimpse type string value.
        /// </summary>
        String _data;

        private static readonly EncryptUtility EncryptHashMD5 = new EncryptUtility();

        /// <summary>
        /// The first of these marks where the kept part of a URL ends unless keepUrlParameters is
        /// set.
        /// </summary>
        private static readonly char[] RemovableCharacters = new char[] { '?', '#', ';' };

        private static readonly Regex RegexDomainNameOnly = new Regex(@"(.*?)/", RegexOptions.Compiled);

        private static readonly Regex RegexReplaceMultipleWhitespaceWithSingle = new Regex(@"\s{2,}", RegexOptions.Compiled);

        /// <summary>
        /// Captures the text before a trailing run of whitespace and slashes, e.g. "/a/b// " gives
        /// "/a/b".
        /// </summary>
        private static readonly Regex RegexTrailingRemovableCharacters = new Regex(@"^(.*?)[\s/]+$", RegexOptions.Compiled);

        /// <summary>
        /// URLs mask three digits in a row; user agents need six, in the regex below.
        /// </summary>
        private static readonly Regex RegexTooManyConsecutiveDigitsUrl = new Regex(@"(\d{3,})", RegexOptions.Compiled);

        private static readonly Regex RegexTooManyConsecutiveDigitsUserAgent = new Regex(@"(\d{6,})", RegexOptions.Compiled);

        /// <summary>
        /// There is an odd case where users add a square bracket char, followed by "FBAN" and a path character,
        /// that do not match any of the set expressions.
        /// </summary>
        private static readonly Regex[] RegexOtherUserAgentAdjustments = new Regex[MaxOtherUserAgentAdjustments]
        { 
            new Regex(@"(\[FBAN\/)([^\]]+)", RegexOptions.Compiled) 
        };
    }
}
