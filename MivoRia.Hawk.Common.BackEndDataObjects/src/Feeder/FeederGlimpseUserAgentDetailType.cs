/*
 * Holds one user-agent detail record (ids, category, ordering, name, regex pattern text, regex
 * flags, site-type bits) and turns its pattern text into compiled regexes grouped by priority. The
 * record can be filled from an entity-framework row, a JSON dictionary, a versioned binary stream
 * or random test parameters; each path ends by rebuilding the regex groups from the pattern after
 * the flags are known. The pattern text may be a plain regex, a JSON array of regexes, or a JSON
 * object mapping priority keys to arrays. PrioritizedRegexGroupContainer gathers the groups of
 * many records by priority and matches a user agent against them, lowest priority number first. It
 * returns the first record that matches and the first capture group of the matching regex.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using DataObjects = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Persisted detail-type record. Equality, ordering and serialization cover the stored fields
    /// only; the compiled regex group is derived state that is rebuilt whenever the pattern or its
    /// source changes.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FeederGlimpseUserAgentDetailType : BaseVersionedData, IComparable<FeederGlimpseUserAgentDetailType>, IDataValidator, IEquatable<FeederGlimpseUserAgentDetailType>, IIsActive, IKey, IName, IRandomize
    {
        #region Nested types, Classes

        /// <summary>
        /// A list of compiled regexes that belong to one detail type at one priority. A match is
        /// tried against each regex in list order.
        /// </summary>
        public class RegexGroup : IMonitorHeaderContentFooter
        {
            #region Properties

            public int CountPatterns
            {
                get
                {
                    return (_listRegex.Count);
                }
            }

            public FeederGlimpseUserAgentDetailType DetailType
            {
                get
                {
                    return (_detailType);
                }
            }

            internal List<Regex> ListRegex
            {
                get
                {
                    return (_listRegex);
                }
            }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Wraps a single regex in a new one-item list that this group owns.
            /// </summary>
            public RegexGroup(FeederGlimpseUserAgentDetailType detailType, Regex regex)
            {
                _detailType = detailType;

                _listRegex = new List<Regex>(1);
                _listRegex.Add(regex);
            }

            /// <summary>
            /// Keeps the caller's list object itself, so later AddRange calls through ListRegex
            /// also change the list the caller passed in.
            /// </summary>
            public RegexGroup(FeederGlimpseUserAgentDetailType detailType, List<Regex> listRegex)
            {
                _detailType = detailType;
                _listRegex = listRegex;
            }

            public string GetMonitorHeader(MonitorFormat format)
            {
                return (MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
            }

            /// <summary>
            /// Writes a row with the regex count and, if there is at least one regex, a nested
            /// table with one HTML-encoded pattern per row. For an empty list only the count row is
            /// written.
            /// </summary>
            public string GetMonitorContent(MonitorFormat format)
            {
                var sb = new HtmlWriter();

                int count = _listRegex.Count;
                sb.TableKeyValueRecord("Count Regular Expressions", count);

                if (0 < count)
                {
                    sb.Tr().Td("Regular Expressions").Td().Table();

                    foreach (var listRegex in _listRegex)
                    {
                        sb.Tr().Td(System.Web.HttpUtility.HtmlEncode(listRegex.ToString())).TrEnd();
                    }

                    sb.TableEnd().TdEnd().TrEnd();
                }

                return (sb.ToString());
            }

            public string GetMonitorFooter(MonitorFormat format)
            {
                return (HtmlUtility.TableEnd());
            }

            /// <summary>
            /// Returns true on the first regex in list order that matches, and stops there. On a
            /// match, firstGroup becomes the trimmed text of capture group 1, or null if the regex
            /// has no capture group. On no match, firstGroup keeps the caller's value and
            /// matchedRegex is null. Example: the pattern "Android ([\d.]+)" against "...Android
            /// 10)" sets firstGroup to "10".
            /// </summary>
            public bool IsMatch(string userAgent, ref string firstGroup, out Regex matchedRegex)
            {// thread-safe
                bool isMatch = false;
                matchedRegex = null;

                Match match;
                foreach (Regex regex in _listRegex)
                {// thread-safe
                    match = regex.Match(userAgent);

                    if (match.Success)
                    {
                        matchedRegex = regex;
                        isMatch = true;

                        // Groups always holds group 0, the whole match, so a count above 1 means
                        // the regex defines at least one capture group.
                        if (1 < match.Groups.Count)
                        {
                            firstGroup = match.Groups[1].ToString().Trim();
                            break;
                        }

                        firstGroup = null;
                        break;
                    }
                }

                return (isMatch);
            }

            #endregion Methods

            #region Fields
            private FeederGlimpseUserAgentDetailType _detailType;

            /// <summary>
            /// This may be the same list object that was passed to the constructor, and
            /// PrioritizedRegexGroup.Add can append to it.
            /// </summary>
            private List<Regex> _listRegex; // *** REGEX CAR NOT BE MODIFIED WHILE IsMatch IS RUNNING ***

            #endregion Fields
        }

        /// <summary>
        /// Regex groups of one detail type keyed by priority byte. SortedDictionary enumerates keys
        /// in ascending order, so lower numbers are tried first.
        /// </summary>
        public class PrioritizedRegexGroup : IMonitorHeaderContentFooter
        {
            #region Properties

            /// <summary>
            /// Total number of regexes summed over all priorities. It is recomputed on each read.
            /// </summary>
            public int CountPatterns
            {
                get
                {
                    int count = 0;

                    foreach (var kvp in _dictionary)
                    {
                        count += kvp.Value.CountPatterns;
                    }

                    return (count);
                }
            }

            public int CountPriorities
            {
                get
                {
                    return (_dictionary.Count);
                }
            }

            public SortedDictionary<byte, RegexGroup> Dictionary
            {
                get
                {
                    return (_dictionary);
                }
            }
            #endregion Properties

            #region Methods

            /// <summary>
            /// The first regex always goes under HighestPriority (1), whatever priority the source
            /// text gave it.
            /// </summary>
            public PrioritizedRegexGroup(FeederGlimpseUserAgentDetailType detailType, Regex regex)
            {
                _dictionary.Add(HighestPriority, new RegexGroup(detailType, regex));
            }

            /// <summary>
            /// Same as above, but for a list of regexes; the list object is kept as passed.
            /// </summary>
            public PrioritizedRegexGroup(FeederGlimpseUserAgentDetailType detailType, List<Regex> listRegex)
            {
                _dictionary.Add(HighestPriority, new RegexGroup(detailType, listRegex));
            }

            public string GetMonitorHeader(MonitorFormat format)
            {
                return (MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
            }

            /// <summary>
            /// Writes a priority count row, then a nested table with one row per priority in
            /// ascending order, each showing that group's own monitor output.
            /// </summary>
            public string GetMonitorContent(MonitorFormat format)
            {
                var sb = new HtmlWriter();

                int count = _dictionary.Count;
                sb.TableKeyValueRecord("Count Priorities", count);

                if (0 < count)
                {
                    sb.Tr().Td("Priorities").Td().Table().Tr().Th("Priority").Th("Regex-Group").TrEnd();

                    foreach (var kvp in _dictionary)
                    {
                        sb.Tr().Td(kvp.Key).Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, kvp.Value)).TrEnd();
                    }

                    sb.TableEnd().TdEnd().TrEnd();
                }

                return (sb.ToString());
            }

            public string GetMonitorFooter(MonitorFormat format)
            {
                return (HtmlUtility.TableEnd());
            }

            /// <summary>
            /// Overload for callers that do not need the matching regex.
            /// </summary>
            public bool IsMatch(string userAgent, ref string firstGroup)
            {// thread-safe
                Regex matchedRegex;
                return (IsMatch(userAgent, ref firstGroup, out matchedRegex));
            }

            /// <summary>
            /// Walks priorities in ascending order and returns at the first group that matches.
            /// firstGroup and matchedRegex come from that group's IsMatch. If nothing matches,
            /// matchedRegex is null and firstGroup keeps the caller's value.
            /// </summary>
            public bool IsMatch(string userAgent, ref string firstGroup, out Regex matchedRegex)
            {// thread-safe
                bool isMatch = false;
                matchedRegex = null;

                foreach (var kvp in _dictionary)
                {// thread-safe
                    if (kvp.Value.IsMatch(userAgent, ref firstGroup, out matchedRegex))
                    {
                        isMatch = true;
                        break;
                    }
                }

                return (isMatch);
            }

            /// <summary>
            /// For a new priority, creates a group around listRegex. For an existing priority,
            /// appends the regexes to that group's list, and detailType is not used. Example:
            /// Add(d, [r3], 2) followed by Add(d, [r4], 2) leaves one group at key 2 holding r3
            /// then r4.
            /// </summary>
            public void Add(FeederGlimpseUserAgentDetailType detailType, List<Regex> listRegex, byte priority)
            {
                // add groups
                if (!_dictionary.TryGetValue(priority, out var regexGroup))
                {
                    _dictionary.Add(priority, new RegexGroup(detailType, listRegex));
                    return;
                }

                regexGroup.ListRegex.AddRange(listRegex);
            }

            #endregion Methods

            private SortedDictionary<byte, RegexGroup> _dictionary = new SortedDictionary<byte, RegexGroup>();
        }

        /// <summary>
        /// Combines the prioritized groups of many detail types into a single lookup: for each
        /// priority byte, a list of RegexGroup objects in the order they were added.
        /// </summary>
        public class PrioritizedRegexGroupContainer
        {
            #region Properties

            /// <summary>
            /// Counts RegexGroup objects across all priorities, not individual regexes.
            /// </summary>
            public int CountGroups
            {
                get
                {
                    int count = 0;

                    foreach (var kvp in _dictionary)
                    {
                        count += kvp.Value.Count;
                    }

                    return (count);
                }
            }

            #endregion Properties

            #region Methods

            public PrioritizedRegexGroupContainer()
            {
                _dictionary = new SortedDictionary<byte, List<RegexGroup>>();
            }

            /// <summary>
            /// Tries priorities in ascending order; within a priority, groups are tried in the
            /// order Add stored them. The first matching group sets detailType and stops both
            /// loops. Example: if records A and B both match at priority 2 and A was added first, A
            /// is returned. On no match, detailType and firstGroup keep the caller's values and
            /// matchedRegex is null.
            /// </summary>
            public bool IsMatch(string userAgent, ref string firstGroup, ref FeederGlimpseUserAgentDetailType detailType, out Regex matchedRegex)
            {
                matchedRegex = null;

                bool isMatch = false;

                List<RegexGroup> listRegexGroup;
                foreach (var kvp in _dictionary)
                {// thread-safe
                    listRegexGroup = kvp.Value;

                    foreach (var regexGroup in listRegexGroup)
                    {
                        if (regexGroup.IsMatch(userAgent, ref firstGroup, out matchedRegex))
                        {
                            detailType = regexGroup.DetailType;
                            isMatch = true;
                            break;
                        }
                    }

                    if (isMatch)
                    {
                        break;
                    }
                }

                return (isMatch);
            }

            public void Add(FeederGlimpseUserAgentDetailType detailType)
            {
                // Reads the private group field directly. A record whose pattern produced no regex
                // has a null group and adds nothing.
                var prg = detailType._prioritizedRegexGroup;
                var dictionary = (prg != null) ? prg.Dictionary : null;

                if (dictionary != null)
                {
                    List<RegexGroup> listRegexGroup;
                    byte priority;
                    // Each priority of the record is appended to the container's list for the same
                    // priority, so the order of Add calls decides which record wins ties within a
                    // priority.
                    foreach (var kvp in dictionary)
                    {
                        priority = kvp.Key;

                        // add groups
                        if (!_dictionary.TryGetValue(priority, out listRegexGroup))
                        {
                            listRegexGroup = new List<RegexGroup>(100);
                            _dictionary.Add(priority, listRegexGroup);
                        }

                        // Stores the record's own RegexGroup instance rather than a copy.
                        listRegexGroup.Add(kvp.Value);
                    }
                }
            }

            #endregion Methods

            private SortedDictionary<byte, List<RegexGroup>> _dictionary;
        }

        #endregion Nested types, Classes

        #region Properties

        [DataMember]
        public byte CategoryId
        {
            get
            {
                return (_categoryId);
            }
            set
            {
                _categoryId = value;
            }
        }

        [DataMember]
        public DateTime ChangeDate
        {
            get
            {
                return (_changeDate);
            }
            set
            {
                _changeDate = value;
            }
        }

        [DataMember]
        public byte DetailId
        {
            get
            {
                return (_detailId);
            }
            set
            {
                _detailId = value;
            }
        }

        /// <summary>
        /// The value is passed to ConfigParameter.SetMember with a limit of 255 and the randomize
        /// key for this member.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Design", "CA1031")]
        public string DetailName
        {
            get
            {
                return (_detailName);
            }
            set
            {
                ConfigParameter.SetMember(ref _detailName, value, 255, RandomizeDetailNameKey);
            }
        }

        [DataMember]
        public AvailableGlimpseSiteTypeBitFlags GlimpseSiteTypeBitFlags
        {
            get
            {
                return (_glimpseSiteTypeBitFlags);
            }
            set
            {
                _glimpseSiteTypeBitFlags = value;
            }
        }

        [DataMember]
        public int Id
        {
            get
            {
                return (_id);
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// True when the Mobile bit is set. Example: flags Web|Mobile make both this property and
        /// IsGlimpseSiteTypeWeb true.
        /// </summary>
        public bool IsGlimpseSiteTypeMobile
        {
            get
            {
                return (0 < (_glimpseSiteTypeBitFlags & AvailableGlimpseSiteTypeBitFlags.Mobile));
            }
        }

        public bool IsGlimpseSiteTypeWeb
        {
            get
            {
                return (0 < (_glimpseSiteTypeBitFlags & AvailableGlimpseSiteTypeBitFlags.Web));
            }
        }

        [DataMember]
        public byte OrderNumber
        {
            get
            {
                return (_orderNumber);
            }
            set
            {
                _orderNumber = value;
            }
        }

        [DataMember]
        public byte ParentCategoryId
        {
            get
            {
                return (_parentCategoryId);
            }
            set
            {
                _parentCategoryId = value;
            }
        }

        [DataMember]
        public byte ParentDetailId
        {
            get
            {
                return (_parentDetailId);
            }
            set
            {
                _parentDetailId = value;
            }
        }

        /// <summary>
        /// Only bit value 2 is read when the regex is built; it selects IgnoreCase. Setting this
        /// alone does not rebuild the group, so set it before RegexPattern.
        /// </summary>
        [DataMember]
        public int RegexFlags
        {
            get
            {
                return (_regexFlags);
            }
            set
            {
                _regexFlags = value;
            }
        }

        /// <summary>
        /// Every assignment, including null or an unchanged value, runs the limit of 4000 through
        /// SetMember and then recompiles the whole prioritized group using the current RegexFlags.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Design", "CA1031")]
        public string RegexPattern
        {
            get
            {
                return (_regexPattern);
            }
            set
            {
                ConfigParameter.SetMember(ref _regexPattern, value, 4000, RandomizeRegexPatternKey);
                UpdatePrioritizedRegexGroup();
            }
        }

        /// <summary>
        /// Null when the pattern is empty, fails to parse, or yields no regex.
        /// </summary>
        public PrioritizedRegexGroup PrioritizedRegexGroupObject
        {
            get
            {
                return (_prioritizedRegexGroup);
            }
        }

        #endregion Properties

        #region Overridden Properties

        public override byte CurrentVersion
        {
            get
            {
                return (CurrentVersionValue);
            }
        }

        public override int DictionaryCapacity
        {
            get
            {
                return (23);
            }
        }

        #endregion Overridden Properties

        #region IIsActive Members

        [DataMember]
        public bool IsActive
        {
            get
            {
                return (_isActive);
            }
            set
            {
                _isActive = value;
            }
        }

        #endregion IIsActive Members

        #region IKey Members

        /// <summary>
        /// The record id, boxed as an object.
        /// </summary>
        public object Key
        {
            get
            {
                return (_id);
            }
        }

        #endregion IKey Members

        #region IName Members

        /// <summary>
        /// Uses the descriptive ToString text as the display name.
        /// </summary>
        public string Name
        {
            get
            {
                return (ToString());
            }
        }

        #endregion IName Members

        #region Methods

        public FeederGlimpseUserAgentDetailType()
        {
            // empty
        }

        /// <summary>
        /// DetailName and RegexPattern go through their setters so that the length limits apply and
        /// the regex groups get built. Active means the status equals
        /// AvailableStatusType.Active. Missing optional values become 0.
        /// </summary>
        public FeederGlimpseUserAgentDetailType(DataObjectsEF.GlimpseUserAgentDetailType data)
        {
            _categoryId = data.DetailCategoryId;
            _changeDate = data.ChangeDate;
            _detailId = data.DetailId;
            DetailName = data.DetailName;
            _id = data.Id;
            _isActive = (data.StatusTypeId == (byte)AvailableStatusType.Active);
            _orderNumber = data.OrderNumber;
            // Nullable columns without a value become 0 here.
            _parentCategoryId = data.ParentDetailCategoryId.GetValueOrDefault();
            _parentDetailId = data.ParentDetailId.GetValueOrDefault();
            // Flags must be set before the pattern setter below, because the rebuild reads
            // _regexFlags to pick the regex options.
            _regexFlags = data.RegexFlags.GetValueOrDefault();
            RegexPattern = data.RegexPattern;
            // The stored numeric value is cast straight to the bit-flag enum, so it is not checked
            // against the defined flags.
            _glimpseSiteTypeBitFlags = (AvailableGlimpseSiteTypeBitFlags)data.GlimpseSiteTypeBitFlags;
        }

        /// <summary>
        /// Hands the version and parameters to RandomizeUtility together with this class's current
        /// version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        /// <summary>
        /// Category ids and regex flags are cast to their enums so the text shows names rather than
        /// raw numbers.
        /// </summary>
        public override string ToString()
        {
            return string.Format("category={0}, detail_id={1}, detail_name={2}, regex={3}, regex_flags={4}, " +
                "order={5}, parent_category={6}, parent_detail_id={7}",
                (AvailableGlimpseUserAgentDetailCategory)_categoryId,
                _detailId,
                _detailName,
                _regexPattern,
                (RegularExpressionUtility.RegexFlags)_regexFlags,
                _orderNumber,
                (AvailableGlimpseUserAgentDetailCategory)_parentCategoryId,
                _parentDetailId
                );
        }

        #region IComparable Members

        /// <summary>
        /// Orders by category, then order number, then detail id. Example: (category 1, order 2,
        /// detail 5) sorts before (category 1, order 2, detail 7), giving -1. other must not be
        /// null.
        /// </summary>
        public int CompareTo(FeederGlimpseUserAgentDetailType other)
        {
            int result = _categoryId.CompareTo(other._categoryId);

            if (result == 0)
            {
                result = _orderNumber.CompareTo(other._orderNumber);

                if (result == 0)
                {
                    result = _detailId.CompareTo(other._detailId);
                }
            }

            return (result);
        }

        #endregion IComparable Members

        /// <summary>
        /// A positive id is always required. An inactive record passes with nothing else, while an
        /// active one also needs a non-zero detail id and category, a non-empty name, and a change
        /// date other than DateTime.MinValue. Example: id 5, inactive, all other fields zero, is
        /// valid.
        /// </summary>
        public bool IsDataValid()
        {
            return
                (0 < _id) &&
                (!_isActive ||
                (0 < _detailId) && (0 < _categoryId) && !string.IsNullOrEmpty(_detailName) && !_changeDate.Equals(DateTime.MinValue))
                ;
        }

        #region IFileSerializable Members

        /// <summary>
        /// Each value is paired with the same default that Read(IDictionary) uses for a missing
        /// key. The short key names are defined among the fields.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            new JsonSerializationBuilder(writer).

                AddEntry(JsonKeyCategoryId, _categoryId, (byte)0).
                AddEntry(JsonKeyChangeDate, _changeDate, DateTime.MinValue).
                AddEntry(JsonKeyDetailId, _detailId, (byte)0).
                AddEntry(JsonKeyDetailName, _detailName).
                AddEntry(JsonKeyGlimpseSiteTypeBitFlags, (long)_glimpseSiteTypeBitFlags, 0L).
                AddEntry(JsonKeyId, _id, 0).
                AddEntry(JsonKeyIsActive, _isActive, false).
                AddEntry(JsonKeyOrderNumber, _orderNumber, (byte)0).
                AddEntry(JsonKeyParentCategoryId, _parentCategoryId, (byte)0).
                AddEntry(JsonKeyParentDetailId, _parentDetailId, (byte)0).
                AddEntry(JsonKeyRegexFlags, _regexFlags, 0).
                AddEntry(JsonKeyRegexPattern, _regexPattern)
                ;
        }

        /// <summary>
        /// Fields are assigned directly, bypassing the DetailName and RegexPattern setters. The
        /// regex group is rebuilt once at the end, after _regexFlags has been read.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);

            _categoryId = deserializer.GetByte(JsonKeyCategoryId, 0);
            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate, DateTime.MinValue);
            _detailId = deserializer.GetByte(JsonKeyDetailId, 0);
            _detailName = deserializer.GetString(JsonKeyDetailName);
            _glimpseSiteTypeBitFlags = (AvailableGlimpseSiteTypeBitFlags)deserializer.GetByte(JsonKeyGlimpseSiteTypeBitFlags, 0);
            _id = deserializer.GetInt(JsonKeyId, 0);
            _isActive = deserializer.GetBool(JsonKeyIsActive, false);
            _orderNumber = deserializer.GetByte(JsonKeyOrderNumber, 0);
            _parentCategoryId = deserializer.GetByte(JsonKeyParentCategoryId, 0);
            _parentDetailId = deserializer.GetByte(JsonKeyParentDetailId, 0);
            _regexFlags = deserializer.GetInt(JsonKeyRegexFlags, 0);
            _regexPattern = deserializer.GetString(JsonKeyRegexPattern);

            UpdatePrioritizedRegexGroup();
        }

        /// <summary>
        /// Writes the base data first; Version then comes from that base state. Version 3 and above
        /// goes to BSON and stops. Versions 1 and 2 use the fixed field order below, and version 2
        /// adds one trailing byte for the site-type flags. Read(BinaryReader) must keep exactly
        /// this order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            byte version = this.Version;

            if (2 < version)
            {// write as bson
                JsonObject.WriteBson(this, writer, true, 4);
                return;
            }

            writer.Write(_id);
            writer.Write(_isActive);
            writer.Write(_categoryId);
            writer.Write(_detailId);
            writer.Write(_orderNumber);
            writer.Write(_parentCategoryId);
            writer.Write(_parentDetailId);
            BinaryFileUtility.WriteVarString1(writer, _detailName);
            writer.Write(_regexFlags);
            BinaryFileUtility.WriteVarString2(writer, _regexPattern);
            BinaryFileUtility.WriteDateTime(writer, _changeDate);

            if (1 < version)
            {
                writer.Write((byte)_glimpseSiteTypeBitFlags);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Mirrors Write(BinaryReader) field for field. The pattern goes through the RegexPattern
        /// setter so the group is rebuilt after _regexFlags is already read. The detail name is
        /// read straight into its field.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte version = this.Version;

            if (2 < version)
            {// read as bson
                JsonObject.ReadBson(this, reader, true);
                return;
            }

            _id = reader.ReadInt32();
            _isActive = reader.ReadBoolean();
            _categoryId = reader.ReadByte();
            _detailId = reader.ReadByte();
            _orderNumber = reader.ReadByte();
            _parentCategoryId = reader.ReadByte();
            _parentDetailId = reader.ReadByte();
            BinaryFileUtility.ReadVarString1(reader, ref _detailName);
            _regexFlags = reader.ReadInt32();

            string regexPattern = null;
            BinaryFileUtility.ReadVarString2(reader, ref regexPattern);
            RegexPattern = regexPattern;

            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);

            // default value for older versions
            _glimpseSiteTypeBitFlags = AvailableGlimpseSiteTypeBitFlags.Web;

            if (1 < version)
            {
                _glimpseSiteTypeBitFlags = (AvailableGlimpseSiteTypeBitFlags)reader.ReadByte();
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion IFileSerializable Members

        /// <summary>
        /// Shows the record as key/value rows. Parent category and parent detail appear only when
        /// non-zero, and the prioritized group is shown only when one was built.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var sb = new HtmlWriter();

            sb.TableKeyValueRecord("Version", Version);
            sb.TableKeyValueRecord(JsonKeyId, _id);
            sb.TableKeyValueRecord("Is-Active?", _isActive);
            sb.TableKeyValueRecord("Category-ID", (AvailableGlimpseUserAgentDetailCategory)_categoryId);
            sb.TableKeyValueRecord("Detail-ID", _detailId);
            sb.TableKeyValueRecord("Detail-Name", _detailName);
            sb.TableKeyValueRecord("Order-Number", _orderNumber);

            if (0 < _parentCategoryId)
            {
                sb.TableKeyValueRecord("Parent-Category-ID", (AvailableGlimpseUserAgentDetailCategory)_parentCategoryId);
            }

            if (0 < _parentDetailId)
            {
                sb.TableKeyValueRecord("Parent-Detail-ID", _parentDetailId);
            }

            sb.TableKeyValueRecord("Regex-Flags", EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(_regexFlags, false, true));
            sb.TableKeyValueRecord("Regex-Pattern", _regexPattern);
            sb.TableKeyValueRecord("Glimpse-Site-Type-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableGlimpseSiteTypeBitFlags>((long)_glimpseSiteTypeBitFlags, false, true));
            sb.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.DateTime_HH_mm_ss));

            if (_prioritizedRegexGroup != null)
            {
                sb.TableKeyValueRecord("Prioritized-Regex-Group", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _prioritizedRegexGroup));
            }

            return (sb.ToString());
        }

        /// <summary>
        /// Compares the base data first, then every persisted field. The compiled regex group is
        /// not compared, since it is derived from the pattern and flags.
        /// </summary>
        public bool Equals(FeederGlimpseUserAgentDetailType other)
        {
            var result = base.Equals(other) && _id.Equals(other._id) &&
                _isActive.Equals(other._isActive) && _categoryId.Equals(other._categoryId) && _detailId.Equals(other._detailId) &&
                _orderNumber.Equals(other._orderNumber) && _parentCategoryId.Equals(other._parentCategoryId) && _parentDetailId.Equals(other._parentDetailId) &&
                _regexFlags.Equals(other._regexFlags) && string.Equals(_regexPattern, other._regexPattern) && _changeDate.Equals(other._changeDate) &&
                string.Equals(_detailName, other._detailName) && _glimpseSiteTypeBitFlags.Equals(other._glimpseSiteTypeBitFlags);
            return (result);
        }

        /// <summary>
        /// Version is set first because the site-type branch at the end reads it. Parent ids are
        /// cleared and set only for the Device category, with Mobile as the parent category.
        /// RegexFlags is drawn before RegexPattern so the setter builds with the new flags.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _categoryId = RandomizeUtility.RandomByte(parameters, RandomizeCategoryId);
            _detailId = RandomizeUtility.RandomByte(parameters, RandomizeDetailId);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _orderNumber = RandomizeUtility.RandomByte(parameters, RandomizeOrderNumber);
            DetailName = RandomizeUtility.RandomString(parameters, RandomizeDetailName);

            _parentCategoryId = 0;
            _parentDetailId = 0;

            // Default kept for version 1, which has no stored site-type flags.
            _glimpseSiteTypeBitFlags = AvailableGlimpseSiteTypeBitFlags.Web;

            if (AvailableGlimpseUserAgentDetailCategory.Device == (AvailableGlimpseUserAgentDetailCategory)_categoryId)
            {// detail parent mnust be mobile
                _parentCategoryId = (byte)AvailableGlimpseUserAgentDetailCategory.Mobile;
                _parentDetailId = RandomizeUtility.RandomByte(parameters, RandomizeParentDetailId);
            }

            _regexFlags = RandomizeUtility.RandomInt(parameters, RandomizeRegexFlags);
            RegexPattern = RandomizeUtility.RandomString(parameters, RandomizeRegexPattern);

            byte version = this.Version;

            // For version 2 and above the flags are drawn from 1 to 3, so Web, Mobile, or both can
            // occur.
            if (1 < version)
            {
                // allow for the mobile and desktop devices to map to the same device
                _glimpseSiteTypeBitFlags = (AvailableGlimpseSiteTypeBitFlags)RandomizeUtility.RandomByte(parameters, RandomizeGlimpseSiteTypeBitFlags);
            }
        }

        #endregion Methods

        #region Randomize Variables

        /// <summary>
        /// Version 3 is the first that Write and Read handle as BSON.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "FeederGlimpseUserAgentDetailType";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCategoryIdKey = ClassName + ".CategoryId";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeCountPatternsKey = ClassName + ".CountPatterns";
        public const string RandomizeDetailIdKey = ClassName + ".DetailId";
        public const string RandomizeDetailNameKey = ClassName + ".DetailName";
        public const string RandomizeGlimpseSiteTypeBitFlagsKey = ClassName + ".GlimpseSiteTypeBitFlags";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeOrderNumberKey = "FeederGlimpseUserAgentDetailPattern.OrderNumber";
        public const string RandomizeParentDetailIdKey = ClassName + ".ParentDetailId";
        public const string RandomizeRegexFlagsKey = ClassName + ".RegexFlags";
        public const string RandomizeRegexPatternKey = ClassName + ".RegexPattern";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Ranges passed as first and last value, for example category ids 1 to 3 and detail ids 1
        /// to 20.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCategoryId = new RandomizeParameter(RandomizeCategoryIdKey, 1, 3);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeCountPatterns = new RandomizeParameter(RandomizeCountPatternsKey, 0, 10);
        private static readonly RandomizeParameter RandomizeDetailId = new RandomizeParameter(RandomizeDetailIdKey, 1, 20);
        private static readonly RandomizeParameter RandomizeDetailName = new EnglishStringRandomizeParameter(RandomizeDetailNameKey, 8, 16);
        private static readonly RandomizeParameter RandomizeGlimpseSiteTypeBitFlags = new RandomizeParameter(RandomizeGlimpseSiteTypeBitFlagsKey, 1, 3);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
        private static readonly RandomizeParameter RandomizeOrderNumber = new RandomizeParameter(RandomizeOrderNumberKey, 1, 10);
        private static readonly RandomizeParameter RandomizeParentDetailId = new RandomizeParameter(RandomizeIdKey, 1, 20);
        private static readonly RandomizeParameter RandomizeRegexFlags = new BooleanRandomizeParameter(RandomizeRegexFlagsKey);
        private static readonly RandomizeParameter RandomizeRegexPattern = new EnglishStringRandomizeParameter(RandomizeRegexPatternKey, 8, 16);

        #endregion Randomize Variables

        #region Fields

        /// <summary>
        /// Valid priority keys run from 1 to 5, and lower numbers are tried first. A dictionary key
        /// outside this range is mapped to HighestPriority.
        /// </summary>
        private const byte HighestPriority = 1;
        private const byte LowestPriority = 5;

        private AvailableGlimpseSiteTypeBitFlags _glimpseSiteTypeBitFlags;

        private bool _isActive;
        private byte _categoryId;
        private byte _detailId;
        private byte _orderNumber;
        private byte _parentCategoryId;
        private byte _parentDetailId;

        private DateTime _changeDate;

        private int _id;
        private int _regexFlags;

        private string _detailName;

        // optimization for greater flexibility
        // write regex pattern in the same form as javascript, if the string does not start and end as
        // array or dictionary, it will automatically wrap double-quotes
        // string = regex
        // array = list of regex
        // dictionary = regex list with priority
        private string _regexPattern;

        /// <summary>
        /// One parser object is reused by every rebuild on this instance.
        /// </summary>
        private JsonObject _json;
        /// <summary>
        /// Derived from _regexFlags at the start of each rebuild and also read by
        /// TryCreateListRegex.
        /// </summary>
        private RegexOptions _regexOptions;

        /// <summary>
        /// Null until a rebuild produces at least one regex; reset to null at the start of each
        /// rebuild.
        /// </summary>
        private PrioritizedRegexGroup _prioritizedRegexGroup;

        // Json-keys are kept as short as possible to reduce the size of the file when stored as json
        private const string JsonKeyCategoryId = "CI";
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyDetailId = "D";
        private const string JsonKeyDetailName = "DN";
        private const string JsonKeyGlimpseSiteTypeBitFlags = "GS";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyOrderNumber = "ON";
        private const string JsonKeyParentCategoryId = "PC";
        private const string JsonKeyParentDetailId = "PD";
        private const string JsonKeyRegexFlags = "RF";
        private const string JsonKeyRegexPattern = "RP";

        #endregion Fields

        /// <summary>
        /// Rebuilds _prioritizedRegexGroup from _regexPattern and _regexFlags. Any exception during
        /// parsing or compiling is caught, which leaves the group null or partly built.
        /// </summary>
        private void UpdatePrioritizedRegexGroup()
        {
            // Only bit value 2 matters. Example: flags 3 gives 3 & 2 = 2, so IgnoreCase; flags 1
            // gives 0, so None.
            _regexOptions = (0 < (2 & _regexFlags)) ? RegexOptions.IgnoreCase : RegexOptions.None;

            if (_json == null)
            {
                _json = new JsonObject();
            }

            // Cleared first so an empty or failing pattern cannot leave the group of an earlier
            // pattern in place.
            _prioritizedRegexGroup = null;

            Regex regex;
            List<Regex> listRegex;

            var regexPattern = _regexPattern;

            if (!string.IsNullOrEmpty(regexPattern))
            {
                try
                {
                    // must convert regex-pattern to either (array of string) or (dictionary, with number as key, and (array of string)) 
                    if (!regexPattern.StartsWith("[", StringComparison.Ordinal) || !regexPattern.EndsWith("]", StringComparison.Ordinal))
                    {
                        if (!regexPattern.StartsWith("{", StringComparison.Ordinal) || !regexPattern.EndsWith("}", StringComparison.Ordinal))
                        {
                            regexPattern = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", regexPattern);
                        }
                    }

                    _json.Parse(regexPattern, JsonObject.StringType.QuotationMark, false);

                    // A single string gives one regex at HighestPriority. If
                    // OptimizeRegularExpression returns null, no group is created.
                    if (_json.IsString)
                    {
                        // single string regex
                        regex = StringUtility.OptimizeRegularExpression(_json.StringObject, _regexOptions, false);

                        if (regex != null)
                        {
                            _prioritizedRegexGroup = new PrioritizedRegexGroup(this, regex);
                        }
                    }
                    else
                    if (_json.IsArray)
                    {
                        // all assumed in same proprity group
                        listRegex = TryCreateListRegex(_json.ArrayObject);

                        if (listRegex != null && 0 < listRegex.Count)
                        {
                            _prioritizedRegexGroup = new PrioritizedRegexGroup(this, listRegex);
                        }
                    }
                    else
                    if (_json.IsDictionary)
                    {// prioritized regex
                        var dictionary = _json.DictionaryObject;

                        // An empty object produces no group.
                        if (dictionary != null && 0 < dictionary.Count)
                        {
                            byte key;
                            foreach (var kvp in dictionary)
                            {
                                // If parsing fails, key stays 0, and 0 then falls below the range.
                                // Example: "3" stays 3, while "7" and "abc" both end up as 1.
                                byte.TryParse(kvp.Key, out key);
                                // align key to unknown condition int 1..5, i.e. map every thing else to a known key
                                if (key < HighestPriority || key > LowestPriority)
                                {
                                    key = HighestPriority;
                                }

                                // Each value is expected to be an array of strings. If it yields
                                // null or no compiled regex, that entry is skipped.
                                listRegex = TryCreateListRegex(kvp.Value.ArrayObject);

                                if (listRegex != null && 0 < listRegex.Count)
                                {
                                    // The first non-empty list creates the group through the
                                    // constructor, which files it under HighestPriority. Each
                                    // later list goes to Add under its own key and joins an
                                    // existing group when keys repeat.
                                    if (_prioritizedRegexGroup == null)
                                    {
                                        _prioritizedRegexGroup = new PrioritizedRegexGroup(this, listRegex);
                                    }
                                    else
                                    {
                                        _prioritizedRegexGroup.Add(this, listRegex, key);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Compiles each string entry with the current _regexOptions. Returns null for a null or
        /// empty input list. Otherwise it returns a list that may still be empty if no entry
        /// compiled, so callers check the count.
        /// </summary>
        private List<Regex> TryCreateListRegex(IList<JsonObject> list)
        {
            List<Regex> listRegex = null;

            if (list != null && 0 < list.Count)
            {
                listRegex = new List<Regex>(Math.Max(1, list.Count));

                Regex regex;
                foreach (var value in list)
                {
                    // Numbers, nested arrays and other non-string entries are ignored.
                    if (value.IsString)
                    {
                        regex = StringUtility.OptimizeRegularExpression(value.StringObject, _regexOptions, false);

                        // OptimizeRegularExpression may return null; such entries are dropped
                        // rather than failing the whole list.
                        if (regex != null)
                        {
                            listRegex.Add(regex);
                        }
                    }
                }
            }

            return listRegex;
        }
    }
}
