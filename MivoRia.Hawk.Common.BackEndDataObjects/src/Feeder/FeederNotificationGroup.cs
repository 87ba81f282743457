/*
 * Holds one notification group: an id, a subject, notification-level bit flags, a change date, an
 * active flag, and four lists of contact-group ids, contact ids, email addresses and push-API
 * endpoint ids. It serializes in two ways. The dictionary Write/Read pair uses short JSON keys.
 * The binary Write/Read pair switches on the record version: versions above 3 go through
 * JsonObject BSON, and versions 1 to 3 use a fixed field sequence that Read must mirror exactly.
 * Randomize fills every field from RandomizeParameter settings, gated by version the same way as
 * the binary format. GetMonitorContent renders an HTML table that links ids to the related feeder
 * jobs, and Equals compares the scalar fields and then the lists without regard to order. Defining
 * CODE_ANALYSIS keeps the SuppressMessage attributes below in the compiled output, because that
 * attribute is conditional on this symbol.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Only the members marked DataMember take part in the data contract, so the four lists are not
    /// carried by a DataContractSerializer.
    /// </summary>
    [DataContract]
    public class FeederNotificationGroup : BaseVersionedData, IDataValidator, IEquatable<FeederNotificationGroup>, IIsActive, IKey, IName, IRandomize
    {
        /// <summary>
        /// Read(IDictionary) looks fields up by these same constants, so changing a value makes
        /// previously written dictionaries unreadable for that field.
        /// </summary>
        private const string JsonKeyChangeDate = "CD"; // DateTime
        private const string JsonKeyId = "ID"; // int
        private const string JsonKeyIsActive = "A"; // bool
        private const string JsonKeyListContactGroupIds = "LC"; // List<int>
        private const string JsonKeyListContactIds = "L"; // List<int>
        private const string JsonKeyListEmails = "LE"; // List<string>
        private const string JsonKeyListEndpointIds = "LEI"; // List<int> Added to V3
        private const string JsonKeyNotificationLevelBitFlags = "NL"; // int
        private const string JsonKeySubject = "S"; // string
        /// <summary>
        /// Binary Write and Read treat any version above 3 as the BSON layout, so version 4 is the
        /// first whose binary form is BSON rather than the hand-written sequence.
        /// </summary>
        public const byte CurrentVersionValue = 4;
        public const string ClassName = "FeederNotificationGroup";
        public const string RandomizeVersionKey = "FeederNotificationGroup.Version";
        public const string RandomizeChangeDateKey = "FeederNotificationGroup.ChangeDate";
        public const string RandomizeContactGroupIdsKey = "FeederNotificationGroup.ContactGroupIds";
        public const string RandomizeContactIdsKey = "FeederNotificationGroup.ContactIds";
        public const string RandomizeCountContactGroupIdsKey = "FeederNotificationGroup.CountContactGroupIds";
        public const string RandomizeCountContactIdsKey = "FeederNotificationGroup.CountContactIds";
        public const string RandomizeCountEmailsKey = "FeederNotificationGroup.CountEmails";
        public const string RandomizeCountEndpointIdsKey = "FeederNotificationGroup.CountEndpoints";
        public const string RandomizeEmailsKey = "FeederNotificationGroup.Emails";
        public const string RandomizeEndpointsIdKey = "FeederNotificationGroup.Endpoints";
        public const string RandomizeIdKey = "FeederNotificationGroup.Id";
        public const string RandomizeIsActiveKey = "FeederNotificationGroup.IsActive";

        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public const string RandomizeNotificationLevelBitFlagsKey = "FeederNotificationGroup.NotificationLevelBitFlags";

        public const string RandomizeSubjectKey = "FeederNotificationGroup.Subject";
        /// <summary>
        /// Randomize reads the version first through this parameter, and that result decides
        /// whether IsActive and the endpoint list are randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Each default below is paired with a key, and Randomize passes it to RandomizeUtility
        /// together with the caller's dictionary, so entries under the same key can change the
        /// generated values.
        /// </summary>
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey,
            0, 100);

        private static readonly RandomizeParameter RandomizeContactGroupIds = new RandomizeParameter(RandomizeContactGroupIdsKey,
            1, 20);

        private static readonly RandomizeParameter RandomizeContactIds = new RandomizeParameter(RandomizeContactIdsKey,
            1, 20);

        private static readonly RandomizeParameter RandomizeEmails = new EnglishStringRandomizeParameter(RandomizeEmailsKey,
            RandomizeStringCase.LowerWithHyphens, 7, 12);

        private static readonly RandomizeParameter RandomizeEndpointIds = new RandomizeParameter(
            RandomizeEndpointsIdKey, 1, 20);

        /// <summary>
        /// The count parameters size the generated lists, while the matching value parameters above
        /// produce their elements.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountContactGroupIds = new RandomizeParameter(
            RandomizeCountContactGroupIdsKey, 1, 2);

        private static readonly RandomizeParameter RandomizeCountContactIds = new RandomizeParameter(RandomizeCountContactIdsKey,
            1, 3);

        private static readonly RandomizeParameter RandomizeCountEmails = new RandomizeParameter(RandomizeCountEmailsKey, 1,
            3);

        private static readonly RandomizeParameter RandomizeCountEndpointIds = new RandomizeParameter(
            RandomizeCountEndpointIdsKey, 1, 3);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);

        private static readonly RandomizeParameter RandomizeNotificationLevelBitFlags =
            new RandomizeParameter(RandomizeNotificationLevelBitFlagsKey, 1, 7);

        private static readonly RandomizeParameter RandomizeSubject = new EnglishStringRandomizeParameter(RandomizeSubjectKey,
            RandomizeStringCase.CapitalCamelCase, 16, 32);

        /// <summary>
        /// The parameterless constructor leaves this false, whereas binary Read of a version 1
        /// record and the NotificationGroup constructor both set it to true.
        /// </summary>
        private bool _isActive; // Added to V2
        private DateTime _changeDate;
        private int _id;
        private int _notificationLevelBitFlags;
        /// <summary>
        /// Every list may be null. The Count properties treat null as zero, the Add methods create
        /// a list on first use, and binary Read creates one only when a non-zero count is read.
        /// </summary>
        private List<int> _listContactGroupIds;
        private List<int> _listContactIds;
        private List<string> _listEmails;
        private List<int> _listEndpointIds;
        private string _subject;

        [DataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        /// <summary>
        /// The binary layout stores each count as a single byte, and the Add methods stop at 255
        /// entries so the count fits. For example, a list of 3 ids yields 3, and a null list yields
        /// 0.
        /// </summary>
        public byte CountContactGroupIds
        {
            get { return unchecked((byte) (_listContactGroupIds != null ? _listContactGroupIds.Count : 0)); }
        }

        public byte CountContactIds
        {
            get { return unchecked((byte) (_listContactIds != null ? _listContactIds.Count : 0)); }
        }

        public byte CountEmails
        {
            get { return unchecked((byte) (_listEmails != null ? _listEmails.Count : 0)); }
        }

        public byte CountEndpointIds
        {
            get { return unchecked((byte) (_listEndpointIds != null ? _listEndpointIds.Count : 0)); }
        }

        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Returns the backing list itself, not a copy, so changes made through it affect this
        /// instance; it is null until an Add method, Read or Randomize creates it.
        /// </summary>
        public IList<int> ListContactGroupIds
        {
            get { return _listContactGroupIds; }
        }

        public IList<int> ListContactIds
        {
            get { return _listContactIds; }
        }

        public IList<string> ListEmails
        {
            get { return _listEmails; }
        }

        public IList<int> ListEndpointIds
        {
            get { return _listEndpointIds; }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public int NotificationLevelBitFlags
        {
            get { return _notificationLevelBitFlags; }
            set { _notificationLevelBitFlags = value; }
        }

        [DataMember]
        public string Subject
        {
            get { return _subject; }
            set
            {
                // SetMember receives a limit of 255 with the Trim and Truncate options. Read and
                // the NotificationGroup constructor assign _subject directly and bypass this step,
                // while Randomize goes through this setter.
                ConfigParameter.SetMember(ref _subject, value, 255, RandomizeSubjectKey,
                    ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.Truncate);
            }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 19; }
        }

        [DataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// Returns the boxed id, so two groups with the same id produce equal keys.
        /// </summary>
        public object Key
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _subject; }
        }

        public FeederNotificationGroup()
        {
        }

        public FeederNotificationGroup(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Copies only the scalar fields from the NotificationGroup record and marks the group
        /// active; all four lists stay null until they are filled separately.
        /// </summary>
        public FeederNotificationGroup(NotificationGroup data)
        {
            _isActive = true;
            _id = data.Id;
            _subject = data.Subject;
            _notificationLevelBitFlags = data.NotificationLevelBitFlags;
            _changeDate = data.ChangeDate;
        }

        /// <summary>
        /// Forwards to RandomizeUtility with this class's current version and version key, so
        /// callers get parameter sets for a given record version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public bool IsDataValid()
        {
            // Because && binds tighter than ||, an inactive group only needs a positive id. An
            // active group also needs a non-empty subject and a change date other than
            // DateTime.MinValue. Example: id 5, inactive, empty subject is valid; id 5, active,
            // subject "A", date MinValue is not.
            return 0 < _id && (!_isActive || !String.IsNullOrEmpty(_subject) && !_changeDate.Equals(DateTime.MinValue));
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // All nine keys are added in one chained call, including the lists in whatever state
            // they are in.
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

            builder.AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIsActive, _isActive)
                .AddEntry(JsonKeyListContactGroupIds, _listContactGroupIds)
                .AddEntry(JsonKeyListContactIds, _listContactIds)
                .AddEntry(JsonKeyListEmails, _listEmails)
                .AddEntry(JsonKeyListEndpointIds, _listEndpointIds)
                .AddEntry(JsonKeyNotificationLevelBitFlags, _notificationLevelBitFlags)
                .AddEntry(JsonKeySubject, _subject);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer deserializer = new JsonDeserializer(reader);

            // Each list is replaced through an out argument rather than cleared and refilled as
            // the binary Read does.
            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
            _id = deserializer.GetInt(JsonKeyId);
            _isActive = deserializer.GetBool(JsonKeyIsActive);
            deserializer.GetList(JsonKeyListContactGroupIds, out _listContactGroupIds);
            deserializer.GetList(JsonKeyListContactIds, out _listContactIds);
            deserializer.GetStringList(JsonKeyListEmails, out _listEmails);
            deserializer.GetList(JsonKeyListEndpointIds, out _listEndpointIds);
            _notificationLevelBitFlags = deserializer.GetInt(JsonKeyNotificationLevelBitFlags);
            _subject = deserializer.GetString(JsonKeySubject);
        }

        public override void Write(BinaryWriter writer)
        {
            // The base record is written first, and binary Read consumes it first, so the version
            // check below follows the same order in both directions.
            base.Write(writer);
            byte version = Version;

            // BSON records carry CurrentVersionValue and return early, so they skip both the
            // legacy layout and the end-of-record marker written below.
            if (3 < version)
            {
                // ReSharper disable once HeapView.BoxingAllocation
                JsonObject.WriteBson(this, writer, true, CurrentVersionValue);
                return;
            }

            // The legacy order is: id as Int32, subject as a variable string, flags as Int32,
            // date, then the contact-group, contact and email lists, each with a one-byte count
            // first. Read relies on exactly this order.
            writer.Write(_id);
            BinaryFileUtility.WriteVarString1(writer, _subject);
            writer.Write(_notificationLevelBitFlags);
            BinaryFileUtility.WriteDateTime(writer, _changeDate);
            byte count = CountContactGroupIds;
            byte index = 0;
            writer.Write(count);

            if (0 < count)
            {
                for (index = 0; index < count; ++index)
                {
                    writer.Write(_listContactGroupIds[index]);
                }
            }

            // The same count variable is reused for each list; a count of zero writes only the
            // count byte.
            count = CountContactIds;
            writer.Write(count);

            if (0 < count)
            {
                for (index = 0; index < count; ++index)
                {
                    writer.Write(_listContactIds[index]);
                }
            }

            count = CountEmails;
            writer.Write(count);

            if (0 < count)
            {
                for (index = 0; index < count; ++index)
                {
                    BinaryFileUtility.WriteVarString1(writer, _listEmails[index]);
                }
            }

            // A version 1 record ends after the email list. Version 2 adds the active flag, and
            // version 3 also appends the endpoint list, so Read must check versions in the same
            // nesting.
            if (1 < version)
            {
                // Version 2
                writer.Write(_isActive);

                if (2 < version)
                {
                    // Version 3
                    count = CountEndpointIds;
                    // The endpoint count byte is written even when it is zero, because Read at
                    // version 3 always reads it.
                    writer.Write(count);

                    for (index = 0; index < count; ++index)
                    {
                        writer.Write(_listEndpointIds[index]);
                    }
                }
            }

            // Closes every legacy record; Read expects the marker after the last versioned field.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            byte version = Version;

            if (3 < version)
            {
                // Mirrors the BSON branch of binary Write and returns before any legacy field is
                // read.
                JsonObject.ReadBson(this, reader, true);
                return;
            }

            _id = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _subject);
            _notificationLevelBitFlags = reader.ReadInt32();
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);

            // Existing lists are cleared instead of replaced, so reading into a reused instance
            // drops old entries. A list that was null and reads a zero count stays null.
            if (_listContactGroupIds != null)
            {
                _listContactGroupIds.Clear();
            }

            // A count byte limits each list to 255 entries, matching the cap kept by the Add
            // methods.
            byte count = reader.ReadByte();
            byte index = 0;

            if (0 < count)
            {
                if (_listContactGroupIds == null)
                {
                    _listContactGroupIds = new List<int>(count);
                }

                for (index = 0; index < count; ++index)
                {
                    _listContactGroupIds.Add(reader.ReadInt32());
                }
            }

            if (_listContactIds != null)
            {
                _listContactIds.Clear();
            }

            count = reader.ReadByte();

            if (0 < count)
            {
                if (_listContactIds == null)
                {
                    _listContactIds = new List<int>(count);
                }

                for (index = 0; index < count; ++index)
                {
                    _listContactIds.Add(reader.ReadInt32());
                }
            }

            if (_listEmails != null)
            {
                _listEmails.Clear();
            }

            count = reader.ReadByte();

            if (0 < count)
            {
                // One string variable is passed by ref for every email, and each value read is
                // added to the list before the next read.
                string email = null;

                if (_listEmails == null)
                {
                    _listEmails = new List<string>(count);
                }

                for (index = 0; index < count; ++index)
                {
                    BinaryFileUtility.ReadVarString1(reader, ref email);
                    _listEmails.Add(email);
                }
            }

            // Version 1 records have no active flag, so they load as active unless version 2 data
            // overrides this.
            _isActive = true;

            // The endpoint list is cleared before the version check, so records below version 3
            // never keep endpoint ids from a previous read into this instance.
            if (_listEndpointIds != null)
            {
                _listEndpointIds.Clear();
            }

            if (1 < version)
            {
                // Version 2
                _isActive = reader.ReadBoolean();

                if (2 < version)
                {
                    // Version 3
                    count = reader.ReadByte();

                    if (0 < count)
                    {
                        if (_listEndpointIds == null)
                        {
                            _listEndpointIds = new List<int>();
                        }

                        for (index = 0; index < count; ++index)
                        {
                            _listEndpointIds.Add(reader.ReadInt32());
                        }
                    }
                }
            }

            // Must come after the last versioned field, in the same place where Write emits the
            // marker.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Builds one table row per scalar field and adds one row per non-empty list, so empty
        /// lists produce no row. Only the email row uses the format argument; the id lists become
        /// anchors through the contact-group, contact and endpoint job singletons.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            FeederContactGroupJob jobContactGroup = FeederContactGroupJob.Instance;
            FeederContactJob jobContact = FeederContactJob.Instance;
            FeederPushApiEndpointJob jobEndpoint = FeederPushApiEndpointJob.Instance;
            htmlWriter.TableKeyValueRecord("Version", Version);
            // The id row is labelled with the JSON key constant, so its label is that key rather
            // than a spelled-out name.
            htmlWriter.TableKeyValueRecord(JsonKeyId, _id);
            htmlWriter.TableKeyValueRecord("Subject", _subject);

            htmlWriter.TableKeyValueRecord("Notification-Level-Bit-Flags",
                EnumerationUtility.GetBitFlagsString<AvailableNotificationLevel>(_notificationLevelBitFlags, true));

            htmlWriter.TableKeyValueRecord("Is-Active?", _isActive);

            htmlWriter.TableKeyValueRecord("Change-Date (UTC)",
                DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.ShortDateFilenameTimeWithTimeZone));

            int count = CountContactGroupIds;
            int index = 0;

            if (0 < count)
            {
                // The row is built by hand instead of with TableKeyValueRecord because its value
                // cell holds several anchors. For example, two contact-group ids give the label
                // "Contact-Group-Ids (2)" and two anchors with one line break between them.
                htmlWriter.Tr().Td(String.Format(CultureInfo.InvariantCulture, "Contact-Group-Ids ({0})", count)).Td();

                for (index = 0; index < count; ++index)
                {
                    if (0 < index)
                    {
                        htmlWriter.Br();
                    }

                    htmlWriter.Append(MonitorQuerySingleton.GetMonitorAnchor(jobContactGroup, _listContactGroupIds[index]));
                }

                htmlWriter.TdEnd().TrEnd();
            }

            count = CountContactIds;

            if (0 < count)
            {
                htmlWriter.Tr().Td(String.Format(CultureInfo.InvariantCulture, "Contact-Ids ({0})", count)).Td();

                for (index = 0; index < count; ++index)
                {
                    if (0 < index)
                    {
                        htmlWriter.Br();
                    }

                    htmlWriter.Append(MonitorQuerySingleton.GetMonitorAnchor(jobContact, _listContactIds[index]));
                }

                htmlWriter.TdEnd().TrEnd();
            }

            count = CountEmails;

            if (0 < count)
            {
                // Emails are not linked to a job, so the whole list goes to GetMonitorList as a
                // single value.
                htmlWriter.TableKeyValueRecord(String.Format(CultureInfo.InvariantCulture, "Emails ({0})", count),
                    MonitorQuerySingleton.GetMonitorList(format, _listEmails));
            }

            count = CountEndpointIds;

            if (0 < count)
            {
                htmlWriter.Tr().Td(String.Format(CultureInfo.InvariantCulture, "Endpoint-Ids ({0})", count)).Td();

                for (index = 0; index < count; ++index)
                {
                    if (0 < index)
                    {
                        htmlWriter.Br();
                    }

                    htmlWriter.Append(MonitorQuerySingleton.GetMonitorAnchor(jobEndpoint, _listEndpointIds[index]));
                }

                htmlWriter.TdEnd().TrEnd();
            }

            return htmlWriter.ToString();
        }

        /// <summary>
        /// Checks the base data, the scalar fields and all four counts before it looks at any list
        /// elements. Equal counts above zero imply both lists are non-null, because a null list
        /// counts as zero.
        /// </summary>
        public bool Equals(FeederNotificationGroup other)
        {
            if (null == other)
            {
                return false;
            }

            bool result = base.Equals(other) && _id.Equals(other._id) && _changeDate.Equals(other._changeDate) &&
			              _notificationLevelBitFlags.Equals(other._notificationLevelBitFlags) &&
			              _isActive.Equals(other._isActive) && String.Equals(_subject, other._subject) &&
                          CountContactGroupIds.Equals(other.CountContactGroupIds) && CountContactIds.Equals(other.CountContactIds) &&
                          CountEmails.Equals(other.CountEmails) && CountEndpointIds.Equals(other.CountEndpointIds);

            int count = 0;
            int index = 0;

            if (result)
            {
                count = CountContactGroupIds;
                
                if (0 < count)
                {
                    // Both lists are sorted in place so that the element-by-element comparison
                    // ignores order; for example, [3, 1] equals [1, 3]. This reorders the stored
                    // lists of both instances. Duplicates must appear the same number of times to
                    // match.
                    _listContactGroupIds.Sort();
                    other._listContactGroupIds.Sort();

                    for (index = 0; index < count; ++index)
                    {
                        result = _listContactGroupIds[index].Equals(other._listContactGroupIds[index]);

                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }

            // Each list block runs only while result is still true, so the first mismatch skips
            // all later sorting and comparison.
            if (result)
            {
                count = CountContactIds;

                if (0 < count)
                {
                    _listContactIds.Sort();
                    other._listContactIds.Sort();

                    for (index = 0; index < count; ++index)
                    {
                        result = _listContactIds[index].Equals(other._listContactIds[index]);

                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
			
            if (result)
            {
                count = CountEmails;

                if (0 < count)
                {
                    _listEmails.Sort();
                    other._listEmails.Sort();

                    for (index = 0; index < count; ++index)
                    {
                        // Strings are compared with their default Equals after the
                        // default-comparer sort, so case differences make two email lists unequal.
                        result = _listEmails[index].Equals(other._listEmails[index]);

                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }

            if (result)
            {
                count = CountEndpointIds;

                if (0 < count)
                {
                    _listEndpointIds.Sort();
                    other._listEndpointIds.Sort();

                    for (index = 0; index < count; ++index)
                    {
                        result = _listEndpointIds[index].Equals(other._listEndpointIds[index]);

                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets Version before anything else because later steps branch on it, mirroring the gates
        /// in binary Write.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;

            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _notificationLevelBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeNotificationLevelBitFlags);
            // Goes through the Subject setter so the generated text gets the same trim and
            // truncate handling as any other assignment.
            Subject = RandomizeUtility.RandomString(parameters, RandomizeSubject);

            // Version 1 has no active flag, so it is fixed to true unless the version allows a
            // random value.
            _isActive = true;

            if (1 < version)
            {
                _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            }

            // The list is passed by ref so RandomizeUtility can create or replace it; the count
            // parameter and the value parameter are looked up separately in the caller's
            // dictionary.
            RandomizeUtility.RandomizeNumericList(ref _listContactGroupIds, RandomizeUtility.TryGetValue(parameters, RandomizeContactGroupIds),
                RandomizeUtility.TryGetValue(parameters, RandomizeCountContactGroupIds));

            RandomizeUtility.RandomizeNumericList(ref _listContactIds, RandomizeUtility.TryGetValue(parameters, RandomizeContactIds),
                RandomizeUtility.TryGetValue(parameters, RandomizeCountContactIds));

            RandomizeUtility.RandomizeStringList(ref _listEmails, RandomizeUtility.TryGetValue(parameters, RandomizeEmails),
                RandomizeUtility.TryGetValue(parameters, RandomizeCountEmails));

            // Endpoint ids exist only from version 3 onward; for lower versions, the existing
            // endpoint list is left as it is.
            if (2 < version)
            {
                RandomizeUtility.RandomizeNumericList(ref _listEndpointIds, RandomizeUtility.TryGetValue(parameters, RandomizeEndpointIds),
                    RandomizeUtility.TryGetValue(parameters, RandomizeCountEndpointIds));
            }
        }

        /// <summary>
        /// Zero is rejected and returns false. The list is created on first use, and once it holds
        /// 255 entries further adds return false so the count still fits its byte in the binary
        /// layout. Duplicates and negative ids are accepted; for example, with 254 entries the next
        /// add succeeds and the one after it fails.
        /// </summary>
        public bool AddContactGroupId(int id)
        {
            if (0 == id)
            {
                return false;
            }

            if (_listContactGroupIds == null)
            {
                _listContactGroupIds = new List<int>();
            }

            bool result = 255 > _listContactGroupIds.Count;

            if (result)
            {
                _listContactGroupIds.Add(id);
            }

            return result;
        }

        /// <summary>
        /// Follows the same rules as AddContactGroupId for the contact list: zero is rejected, the
        /// list is created lazily, and the size is capped at 255.
        /// </summary>
        public bool AddContactId(int id)
        {
            if (0 == id)
            {
                return false;
            }

            if (_listContactIds == null)
            {
                _listContactIds = new List<int>();
            }

            bool result = 255 > _listContactIds.Count;

            if (result)
            {
                _listContactIds.Add(id);
            }

            return result;
        }

        /// <summary>
        /// Null or empty strings are rejected; any other text is stored as given, with no format
        /// check, up to the same 255-entry cap.
        /// </summary>
        public bool AddEmail(string email)
        {
            if (String.IsNullOrEmpty(email))
            {
                return false;
            }

            if (_listEmails == null)
            {
                _listEmails = new List<string>();
            }

            bool result = 255 > _listEmails.Count;

            if (result)
            {
                _listEmails.Add(email);
            }

            return result;
        }

        /// <summary>
        /// Follows the same rules for the endpoint list, which binary Write only emits for records
        /// at version 3.
        /// </summary>
        public bool AddPushApiEndpointId(int id)
        {
            if (0 == id)
            {
                return false;
            }

            if (_listEndpointIds == null)
            {
                _listEndpointIds = new List<int>();
            }

            bool result = 255 > _listEndpointIds.Count;

            if (result)
            {
                _listEndpointIds.Add(id);
            }

            return result;
        }
    }
}
