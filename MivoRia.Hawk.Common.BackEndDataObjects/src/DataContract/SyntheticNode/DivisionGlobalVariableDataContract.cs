/*
 * Wraps a DivisionGlobalVariableData and exposes its division id, change time and set of global
 * variables for byte-keyed JSON serialization and for equality. The variables are stored in
 * _data.Data, keyed by each variable's KeyName. They are exposed as a list of
 * GlobalVariableDataContract that is built fresh each time the property is read. DoRead and
 * DoWrite both go through that property, so every serialization converts between the keyed
 * collection and the list form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.SyntheticNode
{
	[CPDataContract(19)]
    public class DivisionGlobalVariableDataContract : DataContractAdapter<DivisionGlobalVariableData>, IRandomize,
                                                      IEquatable<DivisionGlobalVariableDataContract>,
                                                      IEquatable<DivisionGlobalVariableData>
	{
		private const byte ByteKeyDivisionId = 1;
		private const byte ByteKeyChangeDateUtc = 2;
		private const byte ByteKeyGlobalVariables = 3;

		[CPMember(ByteKeyDivisionId)]
		public int DivisionId
		{
			get { return _data.DivisionId; }
			set { _data.DivisionId = value; }
		}

		[CPMember(ByteKeyChangeDateUtc)]
		public System.DateTime ChangeDateUtc
		{
			get { return _data.ChangeDateUtc; }
			set { _data.ChangeDateUtc = value; }
		}

		[CPMember(ByteKeyGlobalVariables)]
		public List<GlobalVariableDataContract> GlobalVariables
		{
			// Each get builds a new list of new wrappers over the stored values. Adding to or
			// removing from the returned list does not change _data.Data, so the list must be
			// assigned back to take effect. A null Data gives null.
			get { return ConvertGlobalVariables(_data)?.ToList(); }
			set
			{
				// This rebuilds the dictionary keyed by KeyName. Two variables with the same
				// KeyName make ToDictionary throw ArgumentException, and a null list sets Data to
				// null.
				_data.Data = value?.ToDictionary(g => g.Data.KeyName, g => g.Data);
			}
		}

		static private IEnumerable<GlobalVariableDataContract> ConvertGlobalVariables(DivisionGlobalVariableData data)
		{
			var globalVariables = data.Data;
			return globalVariables?.Values.Select(g => new GlobalVariableDataContract(g));
		}

		public override int DictionaryCapacity
		{
			get { return 5; }
		}

		public DivisionGlobalVariableDataContract(DivisionGlobalVariableData data) : base(data)
		{
		}
		public DivisionGlobalVariableDataContract() : base(new DivisionGlobalVariableData())
		{
		}

		public bool Equals(DivisionGlobalVariableDataContract other)
		{
			return Equals(other._data);
		}

		public bool Equals(DivisionGlobalVariableData other)
		{
			// A null Data on one side matches only a null on the other. Otherwise SequenceEqual
			// pairs variables in each dictionary's enumeration order and compares them with
			// GlobalVariableDataContract's IEquatable Equals, so equal contents enumerated in a
			// different order compare unequal.
			var ok = _data.DivisionId == other.DivisionId &&
					 _data.ChangeDateUtc == other.ChangeDateUtc &&
					 (_data.Data == null
						 ? other.Data == null
						 : other.Data != null && ConvertGlobalVariables(_data).SequenceEqual(ConvertGlobalVariables(other)));
			
			return ok;
		}
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _data.Randomize(parameters);
        }

        protected override void DoRead(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);
            _data.DivisionId = deserializer.GetInt(ByteKeyDivisionId,
                default(int));
            _data.ChangeDateUtc = deserializer.GetDateTime(ByteKeyChangeDateUtc,
                                                           default(System.DateTime));
            // The list is read into a local and then assigned through the property, so the setter
            // re-keys it by KeyName.
            deserializer.GetListWithObjects(ByteKeyGlobalVariables,
                                            out List<GlobalVariableDataContract> GlobalVariables,
                                            default(List<GlobalVariableDataContract>),
                                            null,
                                            true);
            this.GlobalVariables = GlobalVariables;
        }
        protected override void DoWrite(IDictionary<byte, JsonObject> writer)
        {
            var builder = new JsonSerializationByteBuilder(writer);
            builder.AddEntry(ByteKeyDivisionId,
                             _data.DivisionId)
                .AddEntry(ByteKeyChangeDateUtc,
                          _data.ChangeDateUtc)
                .AddEntry(ByteKeyGlobalVariables,
                          this.GlobalVariables);
        }
    }
}
