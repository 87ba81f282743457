/*
 * Holds one stack-map data association: its own id and the type and id of the object it points to.
 * It is built either from the InternetServiceStackMapDataAssociation entity or by copying another
 * instance, and is marked for DataContract and protobuf serialization.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using System.Xml.Serialization;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract]
	[ProtoContract]
	[CPDataContract(AllowProtoBufSerialization = true, AllowByteKeySerialization = false, ProtoContractContext = CPProtoBufContext.Internal)]
	public class FeederInternetServiceStackMapDataAssociation : BaseVersionedDataAutoMember, System.IEquatable<FeederInternetServiceStackMapDataAssociation>
	{
		/// <summary>
		/// CurrentVersion reports this value.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		/// <summary>
		/// Primary Key
		/// </summary>
		[DataMember]
		[ProtoMember(1)]
        [AutoMember]
        public int Id { get; set; }

        [DataMember]
        [ProtoMember(2)]
        [AutoMember(RndMinValue = (long)AvailableObjectType.Test, RndMaxValue = (long)AvailableObjectType.MonitorProfile)]
        public AvailableObjectType ObjectType { get; set; }

        [DataMember]
        [ProtoMember(3)]
        [AutoMember]
        public long ObjectId { get; set; }

		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

		public override bool SerializeUsingProtobuf
		{
			get
			{
				// Always true, so this object always takes the protobuf path.
				return true;
			}
		}

		public FeederInternetServiceStackMapDataAssociation()
		{
		}

		public FeederInternetServiceStackMapDataAssociation(InternetServiceStackMapDataAssociation stackMapAssociation)
		{
            Id = stackMapAssociation.Id;
            // A plain cast: an ObjectTypeId with no matching AvailableObjectType member still
            // produces an enum holding that number.
            ObjectType = (AvailableObjectType)stackMapAssociation.ObjectTypeId;
            ObjectId = stackMapAssociation.ObjectId;
        }

		public FeederInternetServiceStackMapDataAssociation(FeederInternetServiceStackMapDataAssociation copyFrom)
            : base(copyFrom)
        {
        }

        public bool Equals(FeederInternetServiceStackMapDataAssociation other)
        {
            // Equality is handed entirely to ObjectUtility.AutoMemberEquals.
            return ObjectUtility.AutoMemberEquals(this, other);
        }
    }
}
