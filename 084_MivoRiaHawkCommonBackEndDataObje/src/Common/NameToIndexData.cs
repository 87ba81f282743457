#if NETCOREAPP3_1_OR_GREATER
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    [Serializable]
	public class NameToIndexData : BaseVersionedData, ICloneable, IEquatable<NameToIndexData>, IRandomize
	{
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "NameToIndexData";
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeCountNamesKey = ClassName + ".CountNames";
		public const string RandomizeNameKey = ClassName + ".Name";

		// The protocol buffers allow the ushort value of 0.
		// We need to store the value of "0" for the counter.
		// To avoid shifting from 0-65534 to 1-65535 (which can confuse different values)
		// Simply limit the max to 65535 and the byte counter will allow that.
		private const ushort MaxNames = 65535;

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCountNames = new RandomizeParameter(RandomizeCountNamesKey, 0, 10);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.TitleCase, 8, 32);

        private Dictionary<string, ushort> _dictionaryNameToIndex;
        
		private bool _hasPopulatedIndexToName;
		private Dictionary<ushort, string> _dictionaryIndexToName;

		public ushort CountNames => (_dictionaryNameToIndex != null) ? (ushort)_dictionaryNameToIndex.Count : (ushort)0;

        public override byte CurrentVersion => CurrentVersionValue;

        public NameToIndexData()
		{
			
		}

		public NameToIndexData(NameToIndexData copyFrom)
			: base(copyFrom)
		{
			if (0 < copyFrom.CountNames)
			{
				_dictionaryNameToIndex = new Dictionary<string, ushort>(1 + (2 * copyFrom._dictionaryNameToIndex.Count));
				foreach (var pair in copyFrom._dictionaryNameToIndex)
				{
					_dictionaryNameToIndex[pair.Key] = pair.Value;
				}
			}
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public virtual object Clone()
		{
			return new NameToIndexData(this);
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			ushort count = CountNames;
			writer.Write(count);
			if (0 < count)
			{
				foreach (var pair in _dictionaryNameToIndex)
				{
					BinaryFileUtility.WriteVarString1(writer, pair.Key);
					writer.Write(pair.Value);
				}
			}

			// always the last operation in a record
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			ushort count = reader.ReadUInt16();
			Clear();
			if (0 < count)
			{
				_dictionaryNameToIndex = new Dictionary<string, ushort>(1 + (2 * count));
				string name = null;
				ushort index;
				for (ushort counter = 0; counter < count; counter++)
				{
					BinaryFileUtility.ReadVarString1(reader, ref name);
					index = reader.ReadUInt16();
					_dictionaryNameToIndex[name] = index;
				}
			}

			// always the last operation in a record
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public virtual void Clear()
		{
			_dictionaryIndexToName = null;
			_dictionaryNameToIndex = null;
			_hasPopulatedIndexToName = false;
		}

		public bool Equals(NameToIndexData other)
		{
			bool result = (base.Equals(other) && CountNames.Equals(other.CountNames));
			
			ushort count = CountNames;
			if (result && 0 < count)
			{
				ushort index;
				foreach (KeyValuePair<string, ushort> pairThis in _dictionaryNameToIndex)
				{
					result = (other._dictionaryNameToIndex.TryGetValue(pairThis.Key, out index) && pairThis.Value.Equals(index));
					if (!result) break;
				}
			}
			return result;
		}

		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			ushort countNames = RandomizeUtility.RandomUShort(parameters, RandomizeCountNames);
			if (0 < countNames)
			{
				_dictionaryNameToIndex = new Dictionary<string, ushort>(1 + (2 * countNames));
				for (ushort counter = 0; counter < countNames; counter++)
				{
					_dictionaryNameToIndex[RandomizeUtility.RandomString(parameters, RandomizeName)] = (ushort)(counter + 1);
				}
			}
		}

		public string GetNameByIndex(ushort index)
		{
			string name = null;
			if (!_hasPopulatedIndexToName) PopulateIndexToNameDictionary();
			if (_dictionaryIndexToName != null) _dictionaryIndexToName.TryGetValue(index, out name);
			
			return name;
		}

		public ushort? AddName(string name)
		{
			ushort? index = null;
			if (!string.IsNullOrEmpty(name))
			{
				if (_dictionaryNameToIndex != null)
				{
					if (_dictionaryNameToIndex.TryGetValue(name, out var value))
					{
						index = value;
					}
					else if (_dictionaryNameToIndex.Count < MaxNames)
					{
						index = (ushort)(_dictionaryNameToIndex.Count + 1);
						_dictionaryNameToIndex[name] = index.Value;
						_hasPopulatedIndexToName = false;
					}
				}
				else
				{
					index = 1;
					_dictionaryNameToIndex = new Dictionary<string, ushort>(31);
					_dictionaryNameToIndex[name] = index.Value;
					_hasPopulatedIndexToName = false;
				}
			}
			return index;
		}

		public void PopulateIndexToNameDictionary()
		{
			ushort count = CountNames;
			_hasPopulatedIndexToName = true;
			if (0 < count)
			{
				_dictionaryIndexToName = new Dictionary<ushort, string>(1 + (2 * count));
				foreach (var pair in _dictionaryNameToIndex)
				{
					_dictionaryIndexToName[pair.Value] = pair.Key;
				}
			}
			else
			{
				_dictionaryIndexToName = null;
			}
		}
	}
}
#endif
