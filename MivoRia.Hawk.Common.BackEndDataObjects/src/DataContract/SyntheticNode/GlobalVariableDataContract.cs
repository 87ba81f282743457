/*
 * Wraps a GlobalVariableData for byte-keyed JSON serialization and equality. The data is one named
 * string value with an id, optional creation and change times, an instantaneous flag, and optional
 * machine and synthetic population ids. Properties forward straight to _data, so the contract
 * keeps no state besides the wrapped object. DoWrite stores all eight fields under fixed byte
 * keys, and DoRead restores them by the same keys, with the nullable fields kept nullable on both
 * sides. DivisionGlobalVariableDataContract uses this type as the element of its variable list and
 * relies on its Equals when comparing lists.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.SyntheticNode
{
	[CPDataContract(20)]
    public class GlobalVariableDataContract : DataContractAdapter<GlobalVariableData>,
                                              IRandomize,
                                              IEquatable<GlobalVariableDataContract>,
                                              IEquatable<GlobalVariableData>
	{
		/// <summary>
		/// These keys are shared by the CPMember attributes, DoRead and DoWrite. ChangeDateUtc and
		/// CreateDateUtc are stored under the keys named ChangeDate and CreateDate.
		/// </summary>
		private const byte ByteKeyId = 1;
		private const byte ByteKeyKeyName = 2;
		private const byte ByteKeyValue = 3;
		private const byte ByteKeyChangeDate = 4;
		private const byte ByteKeyCreateDate = 5;
		private const byte ByteKeyIsInstantaneous = 6;
		private const byte ByteKeyMachineId = 7;
		private const byte ByteKeySyntheticPopulationId = 8;

		[CPMember(ByteKeyId)]
		public long Id
		{
			get { return _data.Id; }
			set { _data.Id = value; }
		}

		[CPMember(ByteKeyKeyName, Max = 32)]
		public string KeyName
		{
			get { return _data.KeyName; }
			set { _data.KeyName = value; }
		}

		[CPMember(ByteKeyValue, Max = 1024)]
		public string Value
		{
			get { return _data.Value; }
			set { _data.Value = value; }
		}

		[CPMember(ByteKeyChangeDate)]
		public DateTime? ChangeDateUtc
		{
			get { return _data.ChangeDateUtc; }
			set { _data.ChangeDateUtc = value; }
		}

		[CPMember(ByteKeyCreateDate)]
		public DateTime? CreateDateUtc
		{
			get { return _data.CreateDateUtc; }
			set { _data.CreateDateUtc = value; }
		}

		[CPMember(ByteKeyIsInstantaneous)]
		public bool IsInstantaneous
		{
			get { return _data.IsInstantaneous; }
			set { _data.IsInstantaneous = value; }
		}

		[CPMember(ByteKeyMachineId)]
		public int? MachineId
		{
			get { return _data.MachineId; }
			set { _data.MachineId = value; }
		}

		[CPMember(ByteKeySyntheticPopulationId)]
		public short? SyntheticPopulationId
		{
			get { return _data.SyntheticPopulationId; }
			set { _data.SyntheticPopulationId = value; }
		}

		public override int DictionaryCapacity
		{
			get { return 17; }
		}

		public GlobalVariableDataContract(GlobalVariableData data) : base(data)
		{
		}
		public GlobalVariableDataContract() : base(new GlobalVariableData())
		{
		}

		public bool Equals(GlobalVariableDataContract other)
		{
            // This reads other._data without a null check, so other must not be null. Nullable
            // fields match only when both are null or both hold equal values, and strings compare
            // by content.
            var data = other._data;
            return _data.Id == data.Id &&
                   _data.KeyName == data.KeyName &&
                   _data.Value == data.Value &&
                   _data.ChangeDateUtc == data.ChangeDateUtc &&
                   _data.IsInstantaneous == data.IsInstantaneous &&
                   _data.MachineId == data.MachineId &&
                   _data.SyntheticPopulationId == data.SyntheticPopulationId;
		}

		/// <summary>
		/// This applies the same comparison as the contract overload to a bare data object. Both
		/// overloads list the same fields, so a change to one must be made to the other as well, or
		/// comparisons of contract lists and of raw data will disagree.
		/// </summary>
		public bool Equals(GlobalVariableData other)
		{
            return _data.Id == other.Id &&
                   _data.KeyName == other.KeyName &&
                   _data.Value == other.Value &&
                   _data.ChangeDateUtc == other.ChangeDateUtc &&
                   _data.IsInstantaneous == other.IsInstantaneous &&
                   _data.MachineId == other.MachineId &&
                   _data.SyntheticPopulationId == other.SyntheticPopulationId;
		}
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _data.Randomize(parameters);
        }

        protected override void DoRead(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);
            // Id is a long here, so it is read with GetLong. Each nullable field below is given a
            // null default, while the non-nullable ones get 0, false or a null string.
            _data.Id = deserializer.GetLong(ByteKeyId,
                                            default(long));
            _data.KeyName = deserializer.GetString(ByteKeyKeyName,
                                                    default(string));
            _data.Value = deserializer.GetString(ByteKeyValue,
                                                    default(string));
            _data.ChangeDateUtc = deserializer.GetDateTimeNullable(ByteKeyChangeDate,
                                                                     default(System.DateTime?));
            _data.CreateDateUtc = deserializer.GetDateTimeNullable(ByteKeyCreateDate,
                                                                     default(System.DateTime?));
            _data.IsInstantaneous = deserializer.GetBool(ByteKeyIsInstantaneous,
                                                          default(bool));
            _data.MachineId = deserializer.GetIntNullable(ByteKeyMachineId,
                                                              default(int?));
            _data.SyntheticPopulationId = deserializer.GetShortNullable(ByteKeySyntheticPopulationId,
                                                                            default(System.Int16?));
           
        }
        protected override void DoWrite(IDictionary<byte, JsonObject> writer)
        {
            var builder = new JsonSerializationByteBuilder(writer);
            // Nullable values go to AddEntry as they are, with no cast, and the matching nullable
            // getters in DoRead read them back in the same types.
            builder.AddEntry(ByteKeyId,
                             _data.Id)
                .AddEntry(ByteKeyKeyName,
                          _data.KeyName)
                .AddEntry(ByteKeyValue,
                          _data.Value)
                .AddEntry(ByteKeyChangeDate,
                          _data.ChangeDateUtc)
                .AddEntry(ByteKeyCreateDate,
                          _data.CreateDateUtc)
                .AddEntry(ByteKeyIsInstantaneous,
                          _data.IsInstantaneous)
                .AddEntry(ByteKeyMachineId,
                          _data.MachineId)
                .AddEntry(ByteKeySyntheticPopulationId,
                          _data.SyntheticPopulationId);
        }
	}
}
