/*
 * Holds one sonar network device for the feeder: identifiers, name, active flag, device type and a
 * capped list of IP address ranges. Instances start empty, from an Id, or from the EF
 * GlimpseSonarNetworkDevice row. They travel as string-keyed JSON; the binary form writes the base
 * header first and then the same members as BSON. The IP list is state shared by two paths: the
 * list setter and the Add method both hold it to at most 64 entries, and IsIpAddressMatch scans it
 * for a range of the same address family. IsDataValid judges a record by Id, and an active one
 * also by its name and change date.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [Serializable]
    [DataContract]
    public class FeederGlimpseSonarNetworkDevice : BaseVersionedDataAutoMember,
                                            ICloneable,
                                            IComparable<FeederGlimpseSonarNetworkDevice>,
                                            IEquatable<FeederGlimpseSonarNetworkDevice>,
                                            IIsActive,
                                            IKey,
                                            IName
    {
        #region Public Constants

        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeNameKey = ClassName + ".Name";

        private const string ClassName = "FeederGlimpseSonarNetworkDevice";

        #endregion Public Constants

        #region Property Variables

        /// <summary>
        /// Short keys shared by the JSON Write and Read below; renaming one stops data written
        /// under the old key from being read back.
        /// </summary>
        private const string JsonKeyChangeDate      = "CD";
        private const string JsonKeyDivisionId      = "DI";
        private const string JsonKeyId              = "ID";
        private const string JsonKeyIsActive        = "A";
        private const string JsonKeyListIpAddress   = "IP";
        private const string JsonKeyName            = "N";
        private const string JsonKeyNetworkDeviceType = "ND";
        private const string JsonKeySonarGroupId    = "SG";
        /// <summary>One above the number of keys written (capacity hint for the writer).</summary>
        private const byte DictionaryMaxSize = 9;

        /// <summary>
        /// Cap on the IP list, enforced two ways: the list setter trims longer lists and
        /// AddFeederGlimpseSonarNetworkDeviceIpAddress refuses new items.
        /// </summary>
        private const int MaxGlimpseSonarNetworkDeviceIpAddresses = 64;

        private string                                          _name;
        private List<FeederGlimpseSonarNetworkDeviceIpAddress>  _listGlimpseSonarNetworkDeviceIpAddress;

        #endregion Property Variables

        #region Public Properties

        /// <summary>
        /// Last update date
        /// </summary>
        [AutoMember]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Returns 0 when the list is null, so IsIpAddressMatch and its overloads need no null
        /// check of their own.
        /// </summary>
        public int CountGlimpseSonarLocationIpAddress
        {
            get
            {
                return ListGlimpseSonarNetworkDeviceIpAddress?.Count ?? 0;
            }
        }

        [AutoMember]
        [DataMember]
        public int DivisionId { get; set; }

        /// <summary>
        /// Unique Identifier
        /// </summary>
        [AutoMember]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [AutoMember]
        [DataMember]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Null is replaced with an empty string before SetMember gets it, so Name reads
                // back as empty rather than null.
                ConfigParameter.SetMember(ref _name, value ?? string.Empty, 255, RandomizeNameKey);
            }
        }

        [AutoMember]
        [DataMember]
        public List<FeederGlimpseSonarNetworkDeviceIpAddress> ListGlimpseSonarNetworkDeviceIpAddress
        {
            get
            {
                return _listGlimpseSonarNetworkDeviceIpAddress;
            }
            set
            {
                // The caller's list object itself is kept, so the trim below also shortens that
                // caller's list.
                _listGlimpseSonarNetworkDeviceIpAddress = value;
                var countValue = _listGlimpseSonarNetworkDeviceIpAddress?.Count ?? 0;
                // Example: 70 entries give removeCount 6, and RemoveRange(64, 6) keeps entries 0
                // to 63; a null value gives removeCount -64 and nothing is trimmed.
                var removeCount = countValue - MaxGlimpseSonarNetworkDeviceIpAddresses;
                if(removeCount > 0)
                {
                    _listGlimpseSonarNetworkDeviceIpAddress.RemoveRange(MaxGlimpseSonarNetworkDeviceIpAddresses, removeCount);
                }
            }
        }

        [AutoMember]
        [DataMember]
        public int SonarGroupId { get; set; }

        /// <summary>
        /// This property and ChangeDate lack [DataMember], and IsActive is [IgnoreDataMember], so
        /// data-contract serialization leaves all three out, while the JSON and BSON writers below
        /// include them.
        /// </summary>
        [AutoMember]
        public AvailableGlimpseSonarNetworkDeviceType SonarNetworkDeviceType { get; set; }

        #endregion Public Properties

        #region IBinaryReaderWriter Properties

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion IBinaryReaderWriter Properties

        #region IIsActive Properties

        /// <summary>
        /// 1 if it is active; otherwise, 0
        /// </summary>
        [AutoMember]
        [IgnoreDataMember]
        public bool IsActive { get; set; }

        #endregion IIsActive Properties

        #region IKey Properties

        /// <summary>
        /// Boxes Id as the key, so keyed lookups and CompareTo both rest on Id alone.
        /// </summary>
        public object Key => Id;

        #endregion IKey Properties

        public override int DictionaryCapacity => 15;

        #region Class Construction and Destruction

        public FeederGlimpseSonarNetworkDevice() { }

        public FeederGlimpseSonarNetworkDevice(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Null DivisionId and SonarGroupId become 0, IsActive is true only for the Active status,
        /// and the type id is cast straight to the enum. The IP list is not filled here and stays
        /// null until it is set or an item is added.
        /// </summary>
        public FeederGlimpseSonarNetworkDevice(GlimpseSonarNetworkDevice data)
        {
            ChangeDate = data.ChangeDate;
            DivisionId = data.DivisionId ?? 0;
            Id = data.Id;
            IsActive = data.StatusTypeId == (byte)AvailableStatusType.Active;
            Name = data.Name;
            SonarGroupId = data.SonarGroupId ?? 0;
            SonarNetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)data.GlimpseSonarNetworkDeviceTypeId;
        }

        #endregion Class Construction and Destruction

        #region Public Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public int CompareTo(FeederGlimpseSonarNetworkDevice other)
        {
            // Orders ascending by Id, ignoring every other member.
            return Id.CompareTo(other.Id);
        }

        /// <summary>
        /// Example: Id 5, inactive, null name gives true; Id 5, active, name set, ChangeDate
        /// MinValue gives false; Id 0 always gives false.
        /// </summary>
        public bool IsDataValid()
        {
            if (Id<=0)
                return false;
            if (!IsActive)
                return true;

            return ((!string.IsNullOrEmpty(_name)) && (!ChangeDate.Equals(DateTime.MinValue)));
        }

        #endregion Public Methods

        #region IBinaryReaderWriter Methods

        #region Binary Reader Writer

        public override void Write(BinaryWriter writer)
        {
            // The base header goes first and then the BSON body, and Read consumes them in the
            // same order. The hint DictionaryMaxSize - 1 is 8, the number of entries the JSON
            // Write adds.
            base.Write(writer);
            JsonObject.WriteBson(this, writer, true, (byte)(DictionaryMaxSize - 1));
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader);
        }

        #endregion Binary Reader Writer

        #region Json Reader Writer

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var serializer = new JsonSerializationBuilder(writer);
            // Eight entries; the device type is stored as a byte and read back with GetByte.
            serializer.AddEntry(JsonKeyChangeDate, ChangeDate)
                .AddEntry(JsonKeyDivisionId, DivisionId)
                .AddEntry(JsonKeyId, Id)
                .AddEntry(JsonKeyIsActive, IsActive)
                .AddEntry(JsonKeyListIpAddress, ListGlimpseSonarNetworkDeviceIpAddress)
                .AddEntry(JsonKeyName, Name)
                .AddEntry(JsonKeySonarGroupId, SonarGroupId)
                .AddEntry(JsonKeyNetworkDeviceType, (byte)SonarNetworkDeviceType)
                ;
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);
            ChangeDate = deserializer.GetDateTime(JsonKeyChangeDate);
            DivisionId = deserializer.GetInt(JsonKeyDivisionId);
            Id = deserializer.GetInt(JsonKeyId);
            IsActive = deserializer.GetBool(JsonKeyIsActive);
            List<FeederGlimpseSonarNetworkDeviceIpAddress> listIpAddress;
            deserializer.GetListWithObjects(JsonKeyListIpAddress, out listIpAddress, null, null, true);
            // Assigned through the property, so a list read from data is trimmed to 64 entries.
            ListGlimpseSonarNetworkDeviceIpAddress = listIpAddress;
            // Through the setter too, so a null name from the reader becomes an empty string.
            Name = deserializer.GetString(JsonKeyName);
            SonarGroupId = deserializer.GetInt(JsonKeySonarGroupId);
            SonarNetworkDeviceType =  (AvailableGlimpseSonarNetworkDeviceType)deserializer.GetByte(JsonKeyNetworkDeviceType);
        }

        #endregion Json Reader Writer

        #region IEquatable<FeederGlimpseSonarNetworkDevice> Members

        public bool Equals(FeederGlimpseSonarNetworkDevice other)
        {
            // Compares through ObjectUtility.AutoMemberEquals, unlike CompareTo and Key, which
            // look only at Id.
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        #endregion IEquatable<FeederGlimpseSonarNetworkDevice> Members

        #endregion Methods


        #region Utility

        public bool IsIpAddressMatch(IPAddress ipAddress)
        {
            // A null or empty list returns false before the address is turned into bytes.
            if (CountGlimpseSonarLocationIpAddress <= 0)
                return false;
            return IsIpAddressMatch(ipAddress.GetAddressBytes());
        }


        public bool IsIpAddressMatch(IPAddressStruct ipAddress)
        {
            if (CountGlimpseSonarLocationIpAddress <= 0)
                return false;
            return IsIpAddressMatch(ipAddress.GetAddressBytes());
        }

        /// <summary>
        /// The address family comes from the byte length: 4 bytes counts as IPv4, and anything
        /// longer, such as 16, counts as IPv6. Only entries of that family are tested with
        /// IsInIpRange, and the loop stops at the first hit. Example: a 4-byte address against one
        /// IPv6 range and then one IPv4 range skips the first and returns the second's result.
        /// </summary>
        private bool IsIpAddressMatch(byte[] addressBytes)
        {
            var match = false;
            var count = CountGlimpseSonarLocationIpAddress;
            var isIPv6 = addressBytes.Length > 4;
            for(int i= 0; i< count;i++)
            {
                var ipAddress = ListGlimpseSonarNetworkDeviceIpAddress[i];
                if (ipAddress.IsIPv6 == isIPv6)
                {
                    match = ipAddress.IsInIpRange(addressBytes);
                    if (match)
                        break;
                }
            }
            return match;
        }

        public bool AddFeederGlimpseSonarNetworkDeviceIpAddress(FeederGlimpseSonarNetworkDeviceIpAddress item)
        {
            // The list is created on first use, through the setter.
            if (ListGlimpseSonarNetworkDeviceIpAddress == null)
                ListGlimpseSonarNetworkDeviceIpAddress = new List<FeederGlimpseSonarNetworkDeviceIpAddress>();

            var added = false;
            // At 64 entries the item is refused, false is returned and the list is left unchanged.
            if (ListGlimpseSonarNetworkDeviceIpAddress.Count < MaxGlimpseSonarNetworkDeviceIpAddresses )
            {
                ListGlimpseSonarNetworkDeviceIpAddress.Add(item);
                added = true;
            }
            return added;
        }

        #endregion
    }
}
