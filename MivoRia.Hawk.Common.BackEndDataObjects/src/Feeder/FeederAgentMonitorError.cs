/*
 * Holds one synthetic agent monitor error, keyed by its error code, and built either empty or from
 * an AgentMonitorError entity. Property attributes supply the short JSON keys and the limits used
 * when generating random values. JSON reading and writing go through SerializationLinker. Binary
 * reading and writing handle the base versioned data first and then a BSON body, so both
 * directions must keep that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using AgentMonitorError = MivoRia.Hawk.Common.DataObjectsEF.AgentMonitorError;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract]
	[Serializable]
	[CPDataContract(AllowByteKeySerialization = false)]
	public class FeederAgentMonitorError : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederAgentMonitorError>, IKey, IName
	{
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "FeederAgentMonitorError";

		private const string JsonKeyCreateDate = "CRD";
		private const string JsonKeyErrorCode = "EC";
		private const string JsonKeyErrorType = "ET";
		private const string JsonKeyMonitorType = "M";
		private const string JsonKeyName = "N";

		private const int NameMaxSize = 64;
		private string _name;

		[DataMember]
		[CPMember(JsonKey = JsonKeyCreateDate)]
		public DateTime CreateDate
		{ get; set; }

		[DataMember]
		[CPMember(JsonKey = JsonKeyErrorCode, RndMinValue = 1)]
		public ushort ErrorCode
		{ get; set; }

		[DataMember]
		[CPMember(JsonKey = JsonKeyErrorType)]
		public AvailableSyntheticErrorType ErrorType
		{ get; set; }

		[DataMember]
		[CPMember(JsonKey = JsonKeyMonitorType)]
		public AvailableMonitorType MonitorType
		{get; set;}

		[DataMember]
		[CPMember(JsonKey = JsonKeyName, RndMinCount = 16, RndMaxCount = NameMaxSize, RndHasValuePercentage = 100, Max = NameMaxSize)]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// The 64-character limit passed here matches the Max and RndMaxCount values on the
				// attribute, so generated names stay within what the setter accepts.
				ConfigParameter.SetMember(ref _name, value, NameMaxSize, "FeederAgentMonitorError.Name", ConfigParameter.SetMemberOptions.ExecptionOnMaxSize | ConfigParameter.SetMemberOptions.ExceptionOnNullOrEmpty | ConfigParameter.SetMemberOptions.SetToNullIfEmpty);
			}
		}

		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

		public object Key
		{
			get
			{
				// The code is returned boxed, so two errors with the same code have equal keys
				// even when their names differ.
				return ErrorCode;
			}
		}

		public FeederAgentMonitorError()
		{ }

		public FeederAgentMonitorError(AgentMonitorError data)
		{
			CreateDate = data.CreateDate;
			ErrorCode = (ushort)data.ErrorCode;
			// Casting an id to an enum does not check its range, so an id with no named member
			// still becomes that numeric enum value.
			ErrorType = (AvailableSyntheticErrorType)data.ErrorTypeId;
			MonitorType = (AvailableMonitorType)data.MonitorTypeId;
			// Assigning through the property rather than the field sends the entity's name through
			// SetMember's size and empty checks.
			Name = data.Name;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, "FeederAgentMonitorError.Version");
		}

		public bool IsDataValid()
		{
			// Both conditions must hold. For example, code 5 with name "x" passes, but code 0 or
			// an empty name fails.
			return ErrorCode > 0 && !string.IsNullOrEmpty(_name);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			SerializationLinker<FeederAgentMonitorError>.SerializeJson(this, writer);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			FeederAgentMonitorError self = this;
			// DeserializeJson takes its target by ref, so a local copy of this is passed in.
			SerializationLinker<FeederAgentMonitorError>.DeserializeJson(reader, ref self);
		}

		public override void Write(BinaryWriter writer)
		{
			// Read below consumes the base data before the BSON body, in the same order as it is
			// written here.
			base.Write(writer);
			JsonObject.WriteBson(this, writer);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			JsonObject.ReadBson(this, reader);
		}

		public bool Equals(FeederAgentMonitorError other)
		{
			return ObjectUtility.AutoMemberEquals(this, other);
		}
	}
}
