using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	[CPDataContract(75)]
	[DataContract]
	public class PingProbeFailureData : BaseVersionedDataAutoMember, IEquatable<PingProbeFailureData>, IJsonReaderWriter
	{
		[CPMember((byte) 1, Min = 0, JsonKey = JsonKeyIndexAbbr)]
		[DataMember]
		public Int16 Index { get; set; }

		/// <summary>
		/// Property used to differentiate if it was loaded via the binary or json function
		/// Was needed because Status was being set to 0 when it should not be. Since the binary data couldn't do the 
		/// same
		/// </summary>
		private bool IsReadFromBinary { get; set; } = false;
		private AvailablePingErrorCode _status;
		[CPMember((byte) 2, RndMinValue = -1, RndMaxValue = 11050, JsonKey = JsonKeyStatusAbbr)]
		[DataMember]
		public AvailablePingErrorCode Status
		{
			get { return _status; }
			// Values outside PingData.SetPingErrorCodes are stored as Unknown, so a read or random
			// value such as 11050 never survives unless it is in that set.
			set { if (PingData.SetPingErrorCodes.Contains(value)) { _status = value; } else { _status = AvailablePingErrorCode.Unknown; }}
		}

		/// <summary>
		/// Raising this changes the binary layout choice in Read and Write and the version accepted
		/// by GetVersionParameters.
		/// </summary>
		public const byte CurrentVersionValue = 2;

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		public PingProbeFailureData()
			: base()
		{

		}

		public PingProbeFailureData(PingProbeFailureData copyFrom)
		{
			Version = copyFrom.Version;
			Index = copyFrom.Index;
			// Copies the field directly so the copy keeps the source status without passing it
			// through the setter again.
			_status = copyFrom._status;
		}

		public PingProbeFailureData(Int16 index, AvailablePingErrorCode status) 
		{
			Index = index;
			// Goes through the setter, so an unlisted status becomes Unknown.
			Status = status;
		}

		public const string ClassName = "PingProbeFailureData";
		private const string JsonKeyIndex = "Index";
		private const string JsonKeyIndexAbbr = "I";
		private const string JsonKeyStatus = "Status";
		private const string JsonKeyStatusAbbr = "S";

		private const byte ByteKeyIndex = 1;
		private const byte ByteKeyStatus = 2;

		/// <summary>
		/// Gets the version parameters for randomization.  The version must be >= the CurrentVersionValue in this class.
		/// </summary>
		/// <param name="version">The version to get for parameters.</param>
		/// <param name="parameters">The current parameters that are set.</param>
		/// <returns>
		/// Returns the dictionary of parameters for randomization.
		/// </returns>
		/// <exception cref="BaseVersionedDataVersionOutOfRangeException"></exception>
		public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version, IDictionary<String, RandomizeParameter> parameters)
		{
			// Fails for a version outside the range this class supports, as the method summary
			// states.
			return RandomizeUtility.GetVersionParameters(version,
							parameters,
							CurrentVersionValue,
							$"{nameof(PingProbeFailureData)}.{nameof(Version)}");
		}

		public override object Clone()
		{
			return new PingProbeFailureData(this);
		}

		public Boolean Equals(PingProbeFailureData other)
		{
			// When neither instance came from binary the base version data is skipped, so two
			// records with equal Index and status compare equal even if their versions differ.
			return (
					// The base data is only compared when either instance was read from binary
					!(IsReadFromBinary || other.IsReadFromBinary) ||
					base.Equals((BaseVersionedData)other)) &&
					// Compare the data values
					Index.Equals(other.Index) &&
					_status.Equals(other._status);
		}

		public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			// A failure record should not carry Success, so a random Success is replaced by
			// Unknown; the setter alone does not prevent it because Success may be in the allowed
			// set.
			if (Status == AvailablePingErrorCode.Success)
			{
				Status = AvailablePingErrorCode.Unknown;
			}
		}

		public override void Read(BinaryReader r)
		{
			// Set before base.Read so Equals includes the base data for binary-loaded records; the
			// JSON and XML readers reset it to false.
			IsReadFromBinary = true;

			base.Read(r);

			// Version 1 and below Index is a Byte. Version 2 is an Int16.
			if (Version > 1)
			{
				Index = r.ReadInt16();
			}
			else
			{
				Index = r.ReadByte();
			}
			// Binary reads bypass the Status setter, so a code outside PingData.SetPingErrorCodes
			// is kept as read and is not turned into Unknown.
			_status = (AvailablePingErrorCode)(r.ReadInt32());
		}

		/// <summary>
		/// Reads the specified source.
		/// </summary>
		/// <param name="r">The source.</param>
		public override void Read(IDictionary<String, JsonObject> r)
		{
			ReadPrivate(r, true, false);
		}

		public override void ReadWithKeyCasing(IDictionary<String, JsonObject> r, bool upperCase)
		{
			ReadPrivate(r, upperCase, true);
		}

		/// <summary>
		/// Reads the specified r.
		/// </summary>
		/// <param name="r">The r.</param>
		/// <param name="upperCase">if set to <c>true</c> [upper case].</param>
		/// <param name="useAbbreviationKeys">if set to <c>true</c> [use abbreviation keys].</param>
		private void ReadPrivate(IDictionary<String, JsonObject> r, bool upperCase, bool useAbbreviationKeys)
		{
			if (r == null)
			{
				// A null dictionary leaves the record cleared rather than keeping old values.
				Clear();
				IsReadFromBinary = false;
			}
			else
			{
				// Reset the old value here
				IsReadFromBinary = false;

				base.ReadWithKeyCasing(r, upperCase, CurrentVersionValue);

				JsonDeserializer jd = new JsonDeserializer(r);
				// Plain Read uses the full names "Index" and "Status"; ReadWithKeyCasing uses the
				// cased abbreviations "I" and "S". A missing key gives 0.
				Index = jd.GetShort(useAbbreviationKeys ? GetJsonKey(JsonKeyIndexAbbr, upperCase) : JsonKeyIndex, 0);
				Status = (AvailablePingErrorCode)jd.GetInt(useAbbreviationKeys ? GetJsonKey(JsonKeyStatusAbbr, upperCase) : JsonKeyStatus, 0);
			}
		}

		public void Read(JsonObject r)
		{
			Clear();
			IsReadFromBinary = false;
			// A non-dictionary object leaves the record cleared.
			if (r.IsDictionary)
			{
				((BaseVersionedData)this).Read(r.DictionaryObject);
			}
		}

		/// <summary>
		/// Reads the specified Xml parent node.
		/// </summary>
		/// <param name="parent">The parent Xml node.</param>
		public override void Read(XmlNode parent)
		{
			Clear();

			// Need to reset this as False since doing xml
			IsReadFromBinary = false;

			base.Read(parent);
			XmlNode n;
			n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyIndex);
			if (n != null)
			{
				// A missing element keeps the value left by Clear.
				Index = XmlUtility.GetXmlNodeShort(n);
			}
			n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyStatus);
			if (n != null)
			{
				Status = (AvailablePingErrorCode)XmlUtility.GetXmlNodeInt(n);
			}
		}

		public override void Write(BinaryWriter w)
		{
			base.Write(w);

			// Version 1 and below Index is a Byte. Version 2 is an Int16.
			if (Version > 1)
			{
				w.Write(Index);
			}
			else
			{
				// For version 1 the cast keeps only the low byte, so an Index of 300 is written as
				// 44.
				w.Write((Byte)(Index));
			}
			w.Write((Int32)(_status));
		}

		/// <summary>
		/// Writes the specified w.
		/// </summary>
		/// <param name="w">The w.</param>
		public override void Write(IDictionary<String, JsonObject> w)
		{
			WritePrivate(w, true, false);
		}

		public override void WriteWithKeyCasing(IDictionary<String, JsonObject> w, bool upperCase)
		{
			WritePrivate(w, upperCase, true);
		}

		/// <summary>
		/// Writes the specified w.
		/// </summary>
		/// <param name="w">The w.</param>
		/// <param name="upperCase">if set to <c>true</c> [upper case].</param>
		/// <param name="useAbbreviationKeys">if set to <c>true</c> [use abbreviation keys].</param>
		private void WritePrivate(IDictionary<String, JsonObject> w, bool upperCase, bool useAbbreviationKeys)
		{

			base.WriteWithKeyCasing(w, upperCase);

			JsonSerializationBuilder sb = new JsonSerializationBuilder(w);

			// Key choice must mirror ReadPrivate so a record written one way reads back the same
			// way; 0 is passed as the default value.
			sb.AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyIndexAbbr, upperCase) : JsonKeyIndex, Index, (short)0);
			sb.AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyStatusAbbr, upperCase) : JsonKeyStatus, (int)_status, 0);
		}

		/// <summary>
		/// Writes the specified w.
		/// </summary>
		/// <param name="w">The w.</param>
		public void Write(out JsonObject w)
		{
			Dictionary<String, JsonObject> dict = new Dictionary<string, JsonObject>();
			// Uses the full, non-abbreviated keys.
			Write(dict);
			w = new JsonObject(dict);
		}

		/// <summary>
		/// Writes the specified parent Xml node.
		/// </summary>
		/// <param name="parent">The parent Xml node.</param>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);
			XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyIndex, Index);
			XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyStatus, (int)_status);
		}
	}
}
