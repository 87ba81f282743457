using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Send out basic information about a Internet Sonar Weather License.
    /// </summary>
    [CPDataContract(AllowProtoBufSerialization = true, AllowByteKeySerialization = false, AllowSchemaGeneration = false,
        ProtoContractContext = "Internal")]
    [ProtoBuf.ProtoContract]
    public class FeederInternetWeatherLicenseSelective : BaseVersionedDataAutoMember, // Versioned base with AutoMember binary serializer
        IDataValidator, // Allows validation to be controlled by a base class (cannot inherit then)
        IEquatable<FeederInternetWeatherLicenseSelective>, // Our compares operator accept this class
        MivoRia.Common.Interfaces.Core.IKey,
        MivoRia.Common.Interfaces.Core.IName,
        IRandomize // Allows random data generated for this class
    {
        /// <summary>
        /// Represents the class name for this data structure.
        /// </summary>
        public const string ClassName = "FeederInternetWeatherLicenseSelective";
        /// <summary>
        /// The current version number for the data.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// These short keys are what Write emits and Read expects, so renaming one makes existing
        /// JSON lose that field on read, where it falls back to its default. The five keys must
        /// stay distinct.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyId = "I";
        private const string JsonKeyIspEnabled = "ISP";
        private const string JsonKeyListInternetServiceIds = "IS";
        private const string JsonKeyListInternetServiceRegionIds = "ISR";

        #region Version Checking
        /// <summary>
        /// Gets the current version of the serialization data aka raw data that is stored. <br/>
        /// (CurrentVersionValue) <br/>
        /// CurrentVersionValue = "1" <br/>
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                // This returns the literal 1 rather than CurrentVersionValue, so a version bump
                // has to change both places.
                return 1;
            }
        }
        #endregion

        #region public
        /// <summary>
        /// On serialization to a binary steam (protobuf), how many items can we reserve capactity for, which will reduce
        /// the possibility or number of memory expansions.
        /// </summary>
        public override int DictionaryCapacity
        {
            get
            {
                // This is only a capacity hint for the binary serializer. A value that is too
                // small costs extra expansions but no data.
                return 7;
            }
        }
        #endregion

        /// <summary>
        /// Time this was created, not the record number.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        [AutoMember]
        public System.DateTime ChangeDate { get; set; }

        /// <summary>
        /// The ProtoMember numbers 1 to 5 are the protobuf wire tags. Renumbering or reusing one
        /// makes previously serialized data read into the wrong property.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        [AutoMember(RndMinValue = 1)]
        public System.Int32 Id { get; set; }

        [ProtoBuf.ProtoMember(3)]
        [AutoMember]
        public System.Boolean IspEnabled { get; set; }

        /// <summary>
        /// Random data always gets a list of 1 to 20 ids, each from 1 to 1000.
        /// </summary>
        [ProtoBuf.ProtoMember(4)]
        [AutoMember(RndName = "$Value", RndMinValue = 1, RndMaxValue = 1000)]
        [AutoMember(RndHasValuePercentage = 100, RndMinCount = 1, RndMaxCount = 20)]
        public List<System.Int32> ListInternetServiceIds { get; set; }

        /// <summary>
        /// Random region ids use the same 1 to 4 range that the record constructor accepts.
        /// </summary>
        [ProtoBuf.ProtoMember(5)]
        [AutoMember(RndName = "$Value", RndMinValue = 1, RndMaxValue = 4)]
        [AutoMember(RndHasValuePercentage = 100, RndMinCount = 1, RndMaxCount = 4)]
        public List<System.Byte> ListInternetServiceRegionIds { get; set; }

        /// <summary>
        /// A null list counts as 0, so callers can treat null and empty alike.
        /// </summary>
        public Int32 CountInternetServiceRegionIds {
            get {
                return ListInternetServiceRegionIds?.Count ?? 0;
            }
         }

        public Int32 CountInternetServiceIds {
            get {
                return ListInternetServiceIds?.Count ?? 0;
            }
         }

        /// <summary>
        /// Internal used to track ids.
        /// </summary>
        HashSet<Int32> SetInternetServiceIds { get; set; }

        /// <summary>
        /// Default Constructor. No fields assigned.
        /// </summary>
        public FeederInternetWeatherLicenseSelective()
        {
        }

        /// <summary>
        /// Create an instance from a database record. The comma separated region ids are parsed,
        /// only valid (1 to 4) and distinct ids are kept.
        /// </summary>
        /// <param name="record">the database record we are copying from.</param>
        public FeederInternetWeatherLicenseSelective(AssociatedInternetWeatherLicenseSelective record)
        {
            ChangeDate = record.ChangeDate;
            IspEnabled = record.IspEnabled;
            Id = record.Id;
            // For example, "2, 4,2,9,x" gives [2, 4]. " 4" is trimmed, the second 2 is a
            // duplicate, 9 is out of range and "x" fails to parse. Order of first appearance is
            // kept. This constructor never fills ListInternetServiceIds, which stays null.
            string denormalizedRegionIds = record.DenormalizedRegionIds;
            if (!string.IsNullOrEmpty(denormalizedRegionIds))
            {
                HashSet<System.Byte> seenRegionIds = new HashSet<System.Byte>();
                foreach (string regionText in denormalizedRegionIds.Split(','))
                {
                    // Thanks to short-circuiting, seenRegionIds.Add runs only for in-range values.
                    // Add returns false for a repeat, which drops it.
                    if (System.Byte.TryParse(regionText.Trim(), out System.Byte regionId)
                        && regionId >= 1 && regionId <= 4 && seenRegionIds.Add(regionId))
                    {
                        // The list is created only once a valid id is found, so a record with no
                        // valid region leaves it null.
                        if (ListInternetServiceRegionIds == null)
                        {
                            // At most four distinct ids can pass the filter, so a capacity of 7
                            // never needs to grow.
                            ListInternetServiceRegionIds = new List<System.Byte>(7);
                        }

                        ListInternetServiceRegionIds.Add(regionId);
                    }
                }
            }
        }

        /// <summary>
        /// This a copy constructor for when you need to clone a subclass of BaseVersionedDataAutoMember.
        /// </summary>
        /// <param name="copyFrom">the record of objects we are copying from. </param>
        public FeederInternetWeatherLicenseSelective(FeederInternetWeatherLicenseSelective copyFrom) : base(copyFrom)
        {
            ChangeDate = copyFrom.ChangeDate;
            Id = copyFrom.Id;
            IspEnabled = copyFrom.IspEnabled;
            // An empty source list leaves the copy's list null rather than empty.
            if (copyFrom.CountInternetServiceRegionIds > 0)
            {
                // The elements are copied into a new list, so the clone and the source never share
                // a list instance.
                ListInternetServiceRegionIds = new List<System.Byte>(copyFrom.ListInternetServiceRegionIds);
            }

            if (copyFrom.CountInternetServiceIds > 0)
            {
                ListInternetServiceIds = new List<System.Int32>(copyFrom.ListInternetServiceIds);
            }
        }

        /// <summary>
        /// Clone, deep copies this object instance.
        /// </summary>
        /// <returns>a new instance with all of the data duplicated.</returns>
        public override object Clone()
        {
            return new FeederInternetWeatherLicenseSelective(this);
        }

        /// <summary>
        /// Compare two instances to see if they have the same data.
        /// </summary>
        /// <param name="other">The instance to compare this witch</param>
        /// <returns>
        /// False if the two instances do not have the same fields and property are the same.
        /// True if the all of the fields and property are the same
        /// </returns>
        public bool Equals(FeederInternetWeatherLicenseSelective other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// Is the data valid according to our custom rules. <br/>
        /// The data is valid when the id is positive. <br/>
        /// </summary>
        /// <returns>
        /// false we have issues with the data that need to be investigate.
        /// True the data should be valid; the data will still need domain level specific checks.
        /// </returns>
        public bool IsDataValid()
        {
            return (Id > 0);
        }

        /// <summary>
        /// Write out the data that will be serializaed to an JSON document.
        /// </summary>
        /// <param name="w">the noe with key value pairs, where value 
        /// are JSON serializiable structure ready to be exported to .NET JSON libraries.</param>
        public override void Write(IDictionary<string, JsonObject> w)
        {
            JsonSerializationBuilder serializer = new JsonSerializationBuilder(w);

            serializer
            .AddEntry(JsonKeyChangeDate, this.ChangeDate, defaultValue: default)
            .AddEntry(JsonKeyId, this.Id, defaultValue: 0)
            .AddEntry(JsonKeyIspEnabled, this.IspEnabled, defaultValue: false)
            .AddEntry(JsonKeyListInternetServiceIds, this.ListInternetServiceIds, defaultValue: null)
            .AddEntry(JsonKeyListInternetServiceRegionIds, this.ListInternetServiceRegionIds, defaultValue: null)
            ;
        }

        /// <summary>
        /// Read in the the JSON structure that has been created by the .NET JSON libraries into an instance of a class.
        /// </summary>
        /// <param name="r">the key value pairs to read from.</param>
        public override void Read(IDictionary<string, JsonObject> r)
        {
            JsonDeserializer deserializer = new JsonDeserializer(r);

            // Missing keys fall back to default(DateTime), 0, false and null lists.
            this.ChangeDate = deserializer.GetDateTime(JsonKeyChangeDate, default(System.DateTime));
            this.Id = deserializer.GetInt(JsonKeyId, 0);
            this.IspEnabled = deserializer.GetBool(JsonKeyIspEnabled, false);

            deserializer.GetArray<System.Int32>(JsonKeyListInternetServiceIds, out System.Int32[] valueListInternetServiceIds, (System.Int32[])null);
            // A missing array leaves the list null. Otherwise a new list is built from the array.
            this.ListInternetServiceIds = valueListInternetServiceIds != null ? new List<System.Int32>(valueListInternetServiceIds) : null;

            deserializer.GetArray<System.Byte>(JsonKeyListInternetServiceRegionIds, out System.Byte[] valueListInternetServiceRegionIds, (System.Byte[])null);
            this.ListInternetServiceRegionIds = valueListInternetServiceRegionIds != null ? new List<System.Byte>(valueListInternetServiceRegionIds) : null;
        }

        /// <summary>
        /// Add an internet service id.
        /// </summary>
        /// <param name="serviceId">
        /// A service to add. If a duplicate is added (hash equaliaty) we do not add to the list.
        /// </param>
        /// <returns>True if the id was added.</returns>
        public bool AddInternetServiceId(Int32 serviceId)
        {
            if (this.SetInternetServiceIds == null )
            {
                this.SetInternetServiceIds = new HashSet<Int32>();
            }

           // The list is touched only when the set accepts the id. For example, adding 5, 7, 5
           // leaves [5, 7], and the third call returns false.
           bool performAdd = this.SetInternetServiceIds.Add(serviceId);
            if (performAdd && this.ListInternetServiceIds == null)
            {
                this.ListInternetServiceIds = new List<Int32>();
            }

            if (performAdd)
            {
                this.ListInternetServiceIds.Add(serviceId);
            }   

            return performAdd;
        }         

        /// <summary>
        /// This field contains the name of the class.
        /// </summary>
        public string Name
        {
            get
            {
                // For example, Id 42 gives "Internet Sonar Contract License #42".
                return string.Format("Internet Sonar Contract License #{0}", Id);
            }
        }

        /// <summary>
        /// This field contains the key of the class.
        /// </summary>
        public object Key
        {
            get
            {
                return this.Id;
            }
        }

        #region Optimizations
        /// <summary>
        /// Gets an indicator if this class support serialization w/Protobuf (.NET only)
        /// </summary>
        public override bool SerializeUsingProtobuf
        {
            get
            {
                return true;
            }
        }
        #endregion
    }
}
