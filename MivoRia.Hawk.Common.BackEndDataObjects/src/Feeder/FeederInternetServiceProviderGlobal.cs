/*
 * Models an internet service provider as an integer id and a name, filled from an
 * InternetServiceProviderGlobal entity, a JSON dictionary, a binary record or random test values.
 * The binary writer and reader first call the base class, then switch on Version: version 2 hands
 * the object to JsonObject's BSON helpers, and every other version uses a raw id, a variable
 * string and an end-of-record marker. IsDataValid and Key both rest on the id, so it must be set
 * before the object is stored or looked up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract]
	public class FeederInternetServiceProviderGlobal : BaseVersionedData, IDataValidator, IEquatable<FeederInternetServiceProviderGlobal>, IKey, IName, IRandomize
	{
		public const byte CurrentVersionValue = 2;
		public const string ClassName = "FeederInternetServiceProviderGlobal";
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeIdKey = ClassName + ".Id";
		public const string RandomizeNameKey = ClassName + ".Name";

		#region Json Keys

		private const string JsonKeyId = "ID";
		private const string JsonKeyName = "N";

		#endregion

		private int _id;
		private string _name;

		[DataMember]
		public int Id { get { return _id; } set { _id = value; } }
		[DataMember]
		public string Name { get { return _name; } set { ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey, ConfigParameter.SetMemberOptions.ForceUppercaseIfValid); } }

		public override byte CurrentVersion { get { return CurrentVersionValue; } }
		public override int DictionaryCapacity { get { return 5; } }
		/// <summary>
		/// The key is the boxed id alone. Two instances with the same id but different names
		/// therefore share a key.
		/// </summary>
		public object Key { get { return _id; } }

		public FeederInternetServiceProviderGlobal()
		{
		}

		/// <summary>
		/// Copies the fields directly rather than through the Name setter, so the entity's name is
		/// kept as given.
		/// </summary>
		public FeederInternetServiceProviderGlobal(InternetServiceProviderGlobal data)
		{
			_id = data.Id;
			_name = data.Name;
		}

		#region Randomize

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
		private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Upper, 8, 24);

		/// <summary>
		/// Get the versioned parameters for testing.
		/// NOTE: Version only limits version up
		///       to
		///       BaseVersionedData.DefaultCurrentVersion
		/// </summary>
		/// <param name="version">Version of BEDO</param>
		/// <param name="parameters">Current set of randomization parameters</param>
		/// <returns>The current set of randomization parameters with the versioned ones added.</returns>
		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Validate the contents of the object.
		/// </summary>
		public bool IsDataValid()
		{
			// A freshly constructed object has _id 0 and a null name, so it fails until both are
			// set; for example, id 5 with name "" is still invalid.
			bool rVal = 0 < _id && !string.IsNullOrEmpty(_name);
			return rVal;
		}
		#endregion

		#region Json writers
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			JsonSerializationBuilder b = new JsonSerializationBuilder(writer);
			b.AddEntry(JsonKeyId, _id, 0)
				.AddEntry(JsonKeyName, _name);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonDeserializer r = new JsonDeserializer(reader);
			// A missing "ID" entry reads back as 0, which IsDataValid then rejects.
			_id = r.GetInt(JsonKeyId, 0);
			_name = r.GetString(JsonKeyName);
		}
		#endregion

		#region Overrides of IWriteObject

		/// <summary>
		/// Write the object to the writer
		/// </summary>
		/// <param name="writer">Binary Writer</param>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			// The order of fields here must match the Read switch exactly. Versions other than 2,
			// including 1, fall to the default layout: Int32 id, variable string, end-of-record
			// marker.
			switch (Version)
			{
				default:
					{
						writer.Write(_id);
						BinaryFileUtility.WriteVarString1(writer, _name);
						BinaryFileUtility.WriteEndOfRecord(writer);
						break;
					}
				case 2:
					{
						JsonObject.WriteBson(this, writer);
						break;
					}
			}
		}

		/// <summary>
		/// Read the object from the reader.
		/// </summary>
		/// <param name="reader"></param>
		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			// Version is only known after base.Read has run, so the base call must come first for
			// the switch to choose the right layout.
			switch (Version)
			{
				default:
					{
						_id = reader.ReadInt32();
						BinaryFileUtility.ReadVarString1(reader, ref _name);
						BinaryFileUtility.ReadEndOfRecord(reader);
						break;
					}
				case 2:
					{
						JsonObject.ReadBson(this, reader);
						break;
					}
			}
		}
		#endregion

		#region Overrides of IMonitorContent

		/// <summary>
		/// Display the contents in HTML.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter hb = new HtmlWriter();

			hb.TableKeyValueRecord("Version", Version);
			hb.TableKeyValueRecord(JsonKeyId, _id);
			hb.TableKeyValueRecord("Name", _name);

			return hb.ToString();
		}
		#endregion
        public bool Equals(FeederInternetServiceProviderGlobal other)
		{
			// string.Equals compares names ordinally and treats two null names as equal.
			bool rVal = base.Equals(other) &&
						_id.Equals(other._id) &&
						string.Equals(_name, other._name);
			return rVal;
		}

		/// <summary>
		/// Randomize the contents of the object.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Name is assigned through its property, so the setter's rules apply to random names.
			// The id comes from the 1 to 100 parameter, so the id part of IsDataValid passes.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_id = RandomizeUtility.RandomInt(parameters, RandomizeId);
			Name = RandomizeUtility.RandomString(parameters, RandomizeName);
		}
	}
}
