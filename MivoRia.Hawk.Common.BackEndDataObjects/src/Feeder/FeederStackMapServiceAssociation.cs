/*
 * Represents a feed record linking one stack-map mapped service to another, with an association
 * type and a status, keyed by Id. The constructor from a StackMapMappedServiceAssociation row
 * copies the id, both service ids and the type, but not Status. On monitor pages, both service-id
 * fields are rendered as links through GetMappedServiceMonitorAnchor. Equality goes through
 * AutoMemberEquals.
 */
using System;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
// ReSharper disable ArrangeThisQualifier
// ReSharper disable CheckNamespace
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract(Namespace = "mivoria.com")]
	[CPDataContract(ProtoContractContext = CPProtoBufContext.Internal, AllowProtoBufSerialization = true, AllowByteKeySerialization = false)]
	[ProtoBuf.ProtoContract]
	public class FeederStackMapServiceAssociation : BaseVersionedDataAutoMember, IEquatable<FeederStackMapServiceAssociation>, IKey
	{
		public const byte CurrentVersionValue = 1;

		[DataMember]
		[ProtoBuf.ProtoMember(1)]
		[AutoMember]
		public int Id { get; set; }

		[DataMember]
		[ProtoBuf.ProtoMember(2)]
		[AutoMember(MonitorDisplayOverride = nameof(GetMappedServiceMonitorAnchor))]
		public int StackMapMappedServiceId { get; set; }

		[DataMember]
		[ProtoBuf.ProtoMember(3)]
		[AutoMember(RndMinValue = 0, RndMaxValue = 1)]
		public AvailableStackMapServiceAssociationType ServiceAssociationType { get; set; }

		[DataMember]
		[ProtoBuf.ProtoMember(4)]
		[AutoMember(MonitorDisplayOverride = nameof(GetMappedServiceMonitorAnchor))]
		public int AssociatedStackMapMappedServiceId { get; set; }

		[DataMember]
		[ProtoBuf.ProtoMember(5)]
		[AutoMember]
		public AvailableStackMapServiceAssociationStatus Status { get; set; }

		/// <summary>
		/// True only when Status equals Unknown, and any other status makes it false.
		/// </summary>
		public bool IsValid => Status == AvailableStackMapServiceAssociationStatus.Unknown;

		public override byte CurrentVersion => CurrentVersionValue;

		public override bool SerializeUsingProtobuf => true;

		public object Key => Id;

		public FeederStackMapServiceAssociation()
		{
		}

		public FeederStackMapServiceAssociation(StackMapMappedServiceAssociation stackMapAssociation)
		{
			Id = stackMapAssociation.Id;
			StackMapMappedServiceId = stackMapAssociation.StackMapMappedServiceId;
			// The type id is cast directly to the enum, so the numeric values must line up.
			ServiceAssociationType = (AvailableStackMapServiceAssociationType)stackMapAssociation.ServiceAssociationTypeId;
			AssociatedStackMapMappedServiceId = stackMapAssociation.AssociatedStackMapMappedServiceId;
		}

		public FeederStackMapServiceAssociation(FeederStackMapServiceAssociation copyFrom) : base(copyFrom)
		{
		}

		/// <summary>
		/// Builds the monitor link into FeederStackMapMappedServiceJob.Instance for the given
		/// service id, and is used for both service-id properties.
		/// </summary>
		public static string GetMappedServiceMonitorAnchor(int value)
		{
			return MonitorQuerySingleton.GetMonitorAnchor(FeederStackMapMappedServiceJob.Instance, value);
		}

		public bool Equals(FeederStackMapServiceAssociation other)
		{
			return this.AutoMemberEquals(other);
		}
	}
}
