using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Feeder class for the <see cref="WptDeviceResolutionType"/> class.
	/// </summary>
	[DataContract]
	[CPDataContract(AllowByteKeySerialization=false)]
	public class FeederWebPageTestDeviceResolutionType : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederWebPageTestDeviceResolutionType>, IKey, IName, IRandomize
	{
		#region Constants & Statics

		/// <summary>
		/// Used as the prefix of RandomizeVersionKey, so changing it changes that key.
		/// </summary>
		private const string ClassName = "FeederWebPageTestDeviceResolutionType";

		/// <summary>
		/// Define the current version number for this class.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		/// <summary>
		/// See <see cref="IRandomize"/>.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";

		#endregion
		#region AlphaProperties

		/// <summary>
		/// Byte id limits the table to 255 entries; zero fails IsDataValid, and randomized
		/// instances start at 1.
		/// </summary>
		[CPMember(RndMinValue=1)]
		[DataMember]
		public byte Id { get; set; }

		/// <summary>
		/// Always set when randomized, so random instances pass IsDataValid.
		/// </summary>
		[CPMember(RndHasValuePercentage=100)]
		[DataMember]
		public string Name { get; set; }

		[CPMember]
		[DataMember]
		public short Width { get; set; }

		[CPMember]
		[DataMember]
		public short Height { get; set; }

		/// <summary>
		/// Also serves as the change date for delta feeds, since rows have no separate change
		/// column.
		/// </summary>
		[CPMember]
		[DataMember]
		public DateTime CreateDate { get; set; }

		#endregion
		#region CPFile_Properties

		/// <summary>
		/// Gets the value of <see cref="CurrentVersionValue"/> (public members must not be static, see <see cref="BaseVersionedDataAutoMember.CurrentVersion"/>).
		/// </summary>
		public override byte CurrentVersion { get { return (CurrentVersionValue); } }

		/// <summary>
		/// Gets the value for when this class is placed into a dictionary. 
		///
		/// Overriding this value allows the creation of a bigger dictionary if you know in advance that the data will be bigger than the usual.
		/// </summary>
		public override int DictionaryCapacity { get { return (19); /* 9 (resolutions) *1.8+1, and a bit of extra. */ } }

		#endregion
		#region IKey_Properties

		public object Key { get { return (Id); } }

		#endregion
		#region Alpha_Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public FeederWebPageTestDeviceResolutionType()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public FeederWebPageTestDeviceResolutionType(WptDeviceResolutionType deviceResolutionType)
		{
			Id = deviceResolutionType.Id;
			Name = deviceResolutionType.Name;
			Width = deviceResolutionType.Width;
			Height = deviceResolutionType.Height;
			CreateDate = deviceResolutionType.CreateDate;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public FeederWebPageTestDeviceResolutionType(byte id)
		{
			Id = id;
		}

		#endregion
		#region IRandomize_StaticMethods

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#endregion
		#region CPFile_PublicMethods

		/// <summary>
		/// The base version header is written first, then the declared properties as BSON; Read
		/// must mirror this order exactly.
		/// </summary>
		public override void Write(System.IO.BinaryWriter writer)
		{
			base.Write(writer);
			JsonObject.WriteBson(this, writer);
		}

		public override void Read(System.IO.BinaryReader reader)
		{
			base.Read(reader);
			JsonObject.ReadBson(this, reader);
		}

		/// <summary>
		/// Serializes the members of this into the json data (and writer is never null).
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			SerializationLinker<FeederWebPageTestDeviceResolutionType>.SerializeJson(this, writer);
		}

		/// <summary>
		/// Deserializes the json data into the members of this (and reader is never null).
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			// The copy is needed because DeserializeJson takes a ref, which cannot be passed for
			// this.
			FeederWebPageTestDeviceResolutionType deviceResolutionType = this;
			SerializationLinker<FeederWebPageTestDeviceResolutionType>.DeserializeJson(reader, ref deviceResolutionType);
		}

		#endregion
		#region IEquatable_PublicMethods

		/// <summary>
		/// Returns whether the two objects are equal.
		/// </summary>
		public bool Equals(FeederWebPageTestDeviceResolutionType other)
		{
			return (ObjectUtility.AutoMemberEquals(this, other));
		}

		#endregion
		#region IDataValidator_PublicMethods

		public bool IsDataValid()
		{
			// Width and Height are not checked, so a zero size is still valid.
			return (Id > 0 && !string.IsNullOrEmpty(Name));
		}

		#endregion
	}
}
