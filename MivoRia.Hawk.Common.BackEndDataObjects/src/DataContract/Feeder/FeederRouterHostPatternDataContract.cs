/*
 * Wraps a FeederRouterHostPattern and exposes its case-insensitivity flag and host pattern as
 * properties that read and write straight through to the wrapped object. Each property is tied to
 * a byte key, and DoRead and DoWrite use the same keys to move those two values between the object
 * and a byte-keyed JSON dictionary. Equality compares those two fields, and randomization is
 * handed to the wrapped object.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.Feeder
{
	/// <summary>
	/// FeederRouterHostPatternDataContract
	/// </summary>
	[CPDataContract((ushort)25)]
	public class FeederRouterHostPatternDataContract : DataContractAdapter<FeederRouterHostPattern>, IRandomize, IEquatable<FeederRouterHostPatternDataContract>, IEquatable<FeederRouterHostPattern>
	{
		#region Constants

		/// <summary>
		/// These keys are shared by the CPMember attributes, DoRead and DoWrite, so changing one
		/// value would make stored data map to the wrong field.
		/// </summary>
		const byte ByteKeyIsCaseInsensitive = 1;
		const byte ByteKeyPattern = 2;

		#endregion Constants

		#region Public Properties

		/// <summary>
		/// Is case insensitive
		/// </summary>
		[CPMember(ByteKeyIsCaseInsensitive)]
		public bool IsCaseInsensitive { get { return _data.IsCaseInsensitive; } set { _data.IsCaseInsensitive = value; } }

		/// <summary>
		/// Host pattern
		/// </summary>
		[CPMember(ByteKeyPattern, Max = 255)]
		public string Pattern { get { return _data.Pattern; } set { _data.Pattern = value; } }

		/// <summary>
		/// Dictionary
		/// </summary>
		public override int DictionaryCapacity { get { return 2 + 3; } }

		#endregion Public Properties

		#region Constructors

		/// <summary>
		/// Set the data
		/// </summary>
		/// <param name="data">data</param>
		public FeederRouterHostPatternDataContract(FeederRouterHostPattern data) : base(data) { }

		/// <summary>
		/// Default constructor
		/// </summary>
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "No need to dispose here.")]
		public FeederRouterHostPatternDataContract() : base(new FeederRouterHostPattern()) { }

		#endregion Constructors
		#region IEquatable

		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="other">other</param>
		/// <returns>equal result</returns>
		public bool Equals(FeederRouterHostPatternDataContract other)
		{
			FeederRouterHostPatternDataContract o = other;
			// Uses the FeederRouterHostPattern overload, so two contracts are equal when their
			// wrapped objects match field by field, even if they are different instances.
			return Equals(o._data);
		}

		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="other">other</param>
		/// <returns>equal result</returns>
		public bool Equals(FeederRouterHostPattern other)
		{
			FeederRouterHostPattern o = other;
			// Pattern is compared with the string == operator, which is ordinal and case-sensitive
			// whatever IsCaseInsensitive says; "Host" and "host" are unequal even when both flags
			// are true.
			bool isEqual =
				(_data.IsCaseInsensitive == o.IsCaseInsensitive) &&
				(_data.Pattern == o.Pattern);

			return isEqual;
		}

		#endregion IEquatable

		#region IRandomize

		/// <summary>
		/// Randomize
		/// </summary>
		/// <param name="parameters">parameters</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// The contract holds no state of its own, so randomizing the wrapped object is enough.
			_data.Randomize(parameters);
		}

		#endregion IRandomize
		#region JSON

		/// <summary>
		/// Read JSON
		/// </summary>
		/// <param name="reader">json object dictionary</param>
		protected override void DoRead(IDictionary<byte, JsonObject> reader)
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
			// The keys read here must match those written in DoWrite for a round trip to restore
			// both fields.
			_data.IsCaseInsensitive = deserializer.GetBool(ByteKeyIsCaseInsensitive);
			_data.Pattern = deserializer.GetString(ByteKeyPattern);
		}

		/// <summary>
		/// Write JSON
		/// </summary>
		/// <param name="writer">json object dictionary</param>
		protected override void DoWrite(IDictionary<byte, JsonObject> writer)
		{
			JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
			builder
				.AddEntry(ByteKeyIsCaseInsensitive, _data.IsCaseInsensitive)
				.AddEntry(ByteKeyPattern, _data.Pattern);
		}

		#endregion JSON
	}
}
