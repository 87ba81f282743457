/*
 * Holds one WebPageTest device as a versioned data object, filled from a WptDevice entity row or
 * from an id alone, which the other fields then leave at their defaults. Serialization goes
 * through BSON for binary streams and through a JSON dictionary. The data carries a version, and
 * IsActive exists only from version 2, so binary reads, JSON reads and randomization all set it to
 * true for version 1 data. Monitor display overrides route the type ids through static methods
 * that build anchors into the matching type feeder jobs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract]
	[CPDataContract (AllowByteKeySerialization = false)]
	public class FeederWebPageTestDevice :
		BaseVersionedDataAutoMember,
		IDataValidator, IEquatable<FeederWebPageTestDevice>, IKey,
		IMonitorHeaderContentFooter, IIsActive, IRandomize
	{
		private const string
			ClassName = "FeederWebPageTestDevice";

		/// <summary>
		/// Version 2 introduced IsActive, matching its CPMember Version = 2.
		/// </summary>
		public const byte
			CurrentVersionValue = 2;

		public const string
			RandomizeVersionKey = "FeederWebPageTestDevice.Version";

		#region Constructors

		public FeederWebPageTestDevice ()
		{ }

		/// <summary>
		/// Only Id is set, so FolderId and DeviceTypeId stay 0 and IsDataValid returns false.
		/// </summary>
		public FeederWebPageTestDevice (int id)
		{
			Id = id;
		}

		/// <summary>
		/// ChangeDate is taken from the entity's CreateDate, and IsActive is true only when
		/// StatusTypeId is 0.
		/// </summary>
		public FeederWebPageTestDevice (WptDevice testDevice)
		{
			Id = testDevice.Id;
			FolderId = testDevice.FolderId;
			DeviceTypeId = testDevice.DeviceTypeId;
			ChangeDate = testDevice.CreateDate;
			BrowserTypeId = testDevice.BrowserTypeId;
			ConnectionTypeId = testDevice.ConnectionTypeId;
			ResolutionTypeId = testDevice.DeviceResolutionTypeId;
			IsActive = testDevice.StatusTypeId == 0;
		}
		#endregion

		#region Properties

		[CPMember (RndMinValue = 1)]
		[DataMember]
		public int
			Id { get; set; }

		[CPMember (RndMinValue = 1)]
		[DataMember]
		public int
			FolderId { get; set; }

		/// <summary>
		/// MonitorDisplayOverride names the static method below that turns the id into a monitor
		/// anchor.
		/// </summary>
		[CPMember (MonitorDisplayOverride = "GetDeviceTypeAnchorFromId", RndMinValue = 1)]
		[DataMember]
		public short
			DeviceTypeId { get; set; }

		[CPMember]
		[DataMember]
		public DateTime
			ChangeDate { get; set; }

		[CPMember (MonitorDisplayOverride = "GetBrowserTypeAnchorFromId", RndMinValue = 1)]
		[DataMember]
		public short?
			BrowserTypeId { get; set; }

		[CPMember (MonitorDisplayOverride = "GetConnectionTypeAnchorFromId", RndMinValue = 1)]
		[DataMember]
		public short?
			ConnectionTypeId { get; set; }

		[CPMember (MonitorDisplayOverride = "GetResolutionTypeAnchorFromId", RndMinValue = 1)]
		[DataMember]
		public byte?
			ResolutionTypeId { get; set; }

		[CPMember (Version = 2)]
		[DataMember]
		public bool
			IsActive { get; set; }

		public override byte
			CurrentVersion
		{ get { return CurrentVersionValue; } }

		public override int
			DictionaryCapacity
		{ get { return 17; } }

		public object
			Key
		{ get { return Id; } }
		#endregion

		#region Methods

		/// <summary>
		/// Delegates to RandomizeUtility with this class's current version and version key.
		/// </summary>
		public static IDictionary<string, RandomizeParameter>
		GetVersionParameters (byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters (version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public static string GetDeviceTypeAnchorFromId (short value)
		{ return MonitorQuerySingleton.GetMonitorAnchor (FeederWebPageTestDeviceTypeJob.Instance, value); }
		/// <summary>
		/// A null id is passed to the anchor lookup as 0 through GetValueOrDefault, as are the
		/// connection and resolution ids below.
		/// </summary>
		public static string GetBrowserTypeAnchorFromId (int? value)
		{ return MonitorQuerySingleton.GetMonitorAnchor (FeederWebPageTestBrowserTypeJob.Instance, value.GetValueOrDefault ()); }
		public static string GetConnectionTypeAnchorFromId (short? value)
		{ return MonitorQuerySingleton.GetMonitorAnchor (FeederWebPageTestConnectionTypeJob.Instance, value.GetValueOrDefault ()); }
		public static string GetResolutionTypeAnchorFromId (byte? value)
		{ return MonitorQuerySingleton.GetMonitorAnchor (FeederWebPageTestDeviceResolutionTypeJob.Instance, value.GetValueOrDefault ()); }

		public override void Write (BinaryWriter writer)
		{
			base.Write (writer);

			writer.WriteBson (this);
		}

		/// <summary>
		/// base.Read runs before the BSON body, so Version is already known when the IsActive
		/// default is applied.
		/// </summary>
		public override void Read (BinaryReader reader)
		{
			base.Read (reader);

			reader.ReadBson (this);

			if (1 == Version)
				IsActive = true;
		}

		public override void Write (IDictionary<string, JsonObject> writer)
		{
			writer.SerializeJson (this);
		}

		/// <summary>
		/// DeserializeJson takes the object by ref, so it is passed through a local that refers to
		/// this instance.
		/// </summary>
		public override void Read (IDictionary<string, JsonObject> reader)
		{
			FeederWebPageTestDevice
				self = this;

			reader.DeserializeJson (ref self);

			if (1 == Version)
				IsActive = true;
		}

		public override void Randomize (IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize (parameters);

			if (1 == Version)
				IsActive = true;
		}

		/// <summary>
		/// Every field must match, in addition to base.Equals.
		/// </summary>
		public bool Equals (FeederWebPageTestDevice other)
		{
			return (base.Equals (other) && Id == other.Id && IsActive == other.IsActive && FolderId == other.FolderId
				&& DeviceTypeId == other.DeviceTypeId && ChangeDate == other.ChangeDate && BrowserTypeId == other.BrowserTypeId
				&& ConnectionTypeId == other.ConnectionTypeId && ResolutionTypeId == other.ResolutionTypeId);
		}

		/// <summary>
		/// Only Id, FolderId and DeviceTypeId must be positive; the nullable type ids are not
		/// checked.
		/// </summary>
		public bool IsDataValid ()
		{
			return (Id > 0 && FolderId > 0 && DeviceTypeId > 0);
		}
		#endregion
	}
}
