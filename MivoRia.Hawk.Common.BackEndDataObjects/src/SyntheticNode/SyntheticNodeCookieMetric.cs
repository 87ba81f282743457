using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Har;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
	/// <summary>Defines an individual cookie returned during testing.</summary>
	[CPDataContract((ushort)61)]
	[DataContract]
	public class SyntheticNodeCookieMetric : SyntheticNodeCookieMetricFlyweight, IEquatable<SyntheticNodeCookieMetric> {
		/// <summary>
		/// Creates a new instance of the <see cref="SyntheticNodeCookieMetric" /> class.
		/// This constructor is only present to allow deserialization.
		/// </summary>
		public SyntheticNodeCookieMetric() {
		}

		/// <summary>
		/// Creates a new instance of the <see cref="SyntheticNodeCookieMetric" /> class.
		/// </summary>
		/// <param name="key">The cookie key/name.</param>
		/// <param name="value">The cookie value.</param>
        public SyntheticNodeCookieMetric(string key, string value) : this(key, value, DateTime.MinValue)
        {
        }

		/// <summary>
		/// Creates a new instance of the <see cref="SyntheticNodeCookieMetric" /> class.
		/// </summary>
		/// <param name="key">The cookie key/name.</param>
		/// <param name="value">The cookie value.</param>
		/// <param name="expiresUtc">The cookie expiration time in UTC.</param>
		public SyntheticNodeCookieMetric(string key, string value, DateTime expiresUtc) : base(key, value) {
			// DateTime.MinValue stands for "no expiration"; the two-argument constructor passes
			// it, and the HTML output and Randomize both treat it as the empty case.
			_expiresUtc = expiresUtc;
		}

		/// <summary>
		/// Creates a copy of an existing <see cref="SyntheticNodeCookieMetric" /> instance.
		/// </summary>
		/// <param name="copyFrom">The instance to be copied.</param>
		public SyntheticNodeCookieMetric(SyntheticNodeCookieMetric copyFrom)
			: base(copyFrom) {
			// Only the expiry is copied here; key, value and version come through the base copy
			// constructor.
			_expiresUtc = copyFrom._expiresUtc;
		}

		#region The current version of the object/structure.
		/// <summary>The current version of the object/structure for serialization (1).</summary>
		public const byte CurrentVersionValueFull = 1;

		private const string JsonKeyVersionFull = "V";
		private const byte ByteKeyVersionFull = 0;

		/// <summary>Tag used to randomize the version.</summary>
		public const string RandomizeVersionFullKey = "SyntheticNodeCookieMetric.Version";

		private static readonly RandomizeParameter RandomizeVersionFull = new RandomizeParameter(RandomizeVersionFullKey, CurrentVersionValueFull);

		private byte _versionFull = CurrentVersionValueFull;

		/// <summary>The data structure version.</summary>
		[CPMember(ByteKeyVersionFull, JsonKey = JsonKeyVersionFull, CurrentVersion = CurrentVersionValueFull)]
		public byte VersionFull {
			get {
				return _versionFull;
			}
			set {
				// Setting through this property checks the value against CurrentVersionValueFull,
				// so reading a newer version fails here rather than later.
				_versionFull = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueFull);
			}
		}

		/// <summary>Allows access to the version in the base class.</summary>
		public byte VersionFullForUnitTest {
			get {
				return _versionFull;
			}
			set {
				// Bypasses the version check so tests can give an instance a version the public
				// setter would reject.
				_versionFull = value;
			}
		}
		#endregion

		#region ExpiresUtc - The cookie expiration time in UTC.
		private DateTime _expiresUtc;

		private const string JsonKeyExpiresUtc = "E";
		private const byte ByteKeyExpiresUtc = 1;

		/// <summary>Tag used to randomize the expires.</summary>
		public const string RandomizeExpiresUtcKey = "SyntheticNodeCookieMetric.ExpiresUtc";
		/// <summary>
		/// Randomized expiries are drawn from the range given by -1 and -100, so test cookies can
		/// carry expiry times in the past.
		/// </summary>
		private static readonly RandomizeParameter RandomizeExpiresUtc = new RandomizeParameter(RandomizeExpiresUtcKey, -1, -100);

		/// <summary>Tag used to randomize whether a cookie has an expiration or not.</summary>
		public const string RandomizeHasExpirationKey = "SyntheticNodeCookieMetric.HasExpiration";
		private static readonly RandomizeParameter RandomizeHasExpiration = new BooleanRandomizeParameter(RandomizeHasExpirationKey);

		/// <summary>The cookie expiration time in UTC.</summary>
		[CPMember(ByteKeyExpiresUtc, JsonKey = JsonKeyExpiresUtc)] [DataMember]
		public DateTime ExpiresUtc {
			get {
				return _expiresUtc;
			}
			set {
				_expiresUtc = value;
			}
		}
		#endregion

		/// <summary>The estimate of the size of the object after JSON serialization.</summary>
		public override int JsonSize {
			get {
				// Adds the two JSON array slots this class appends, the version and the expiry, to
				// the base count.
				return base.JsonSize + 2;
			}
		}

		#region Methods
		/// <summary>Gets the randomization parameters for a version of this object.</summary>
		/// <param name="version">The version to get parameters for.</param>
		/// <param name="parameters">The parameters that would be updated for randomization.</param>
		/// <returns>The parameters.</returns>
		public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			// Base parameters are collected first and then adjusted for this class's own version
			// key, so both levels randomize consistently for the requested version.
			var newParameters = SyntheticNodeCookieMetricFlyweight.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueFull, RandomizeVersionFullKey);
		}

        /// <summary>
        /// Parses a cookie data string into a key, value, and optional expiration.
        /// </summary>
        /// <param name="cookieData">The data to parse.</param>
        /// <param name="cookieKey">The parsed cookie key.</param>
        /// <param name="cookieValue">The parsed cookie value.</param>
        /// <param name="cookiePath">The parsed cookie path.</param>
        /// <param name="cookieExpiresUtc">The parsed cookie expiration.</param>
        /// <returns>True if successful, else false.</returns>
        [SuppressMessage("Microsoft.Design", "CA1021")]
        public static bool TryParse(string cookieData, out string cookieKey, out string cookieValue, out string cookiePath, out DateTime cookieExpiresUtc)
        {
            cookieKey = null;
            cookieValue = null;
            cookiePath = null;
            // Out values are reset before parsing so that a failed parse still leaves null strings
            // and the "no expiration" MinValue.
            cookieExpiresUtc = DateTime.MinValue;

            var success = HarCookie.TryParseResponse(cookieData, out var cookie);
            if (success)
            {
                cookieKey = cookie.Name;
                cookieValue = cookie.Value;
                cookiePath = cookie.Path;
                // Copied only on success; a cookie header without an expiry maps to whatever
                // HarCookie.Expires holds.
                cookieExpiresUtc = cookie.Expires;
            }

            return success;
        }

		/// <summary>Writes the content of this object to a <see cref="BinaryWriter" />.</summary>
		/// <param name="writer">The stream writer.</param>
		public override void Write(BinaryWriter writer) {
			base.Write(writer);

			// The field order must match Read exactly: base fields, then version, then expiry.
			writer.Write(_versionFull);
			BinaryFileUtility.WriteDateTime(writer, _expiresUtc);
		}

		/// <summary>Reads the content of this object from a <see cref="BinaryReader" />.</summary>
		/// <param name="reader">The stream reader.</param>
		public override void Read(BinaryReader reader) {
			base.Read(reader);

			// Read straight into the field, so the version check in the VersionFull setter is
			// skipped; ValidateVersion is where it is checked.
			_versionFull = reader.ReadByte();
			BinaryFileUtility.ReadDateTime(reader, ref _expiresUtc);
		}

		/// <summary>Writes the content of this object to a <see cref="JsonObject" />.</summary>
		/// <param name="writer">The output object.</param>
		public override void Write(out JsonObject writer) {
            base.Write(out writer);

			var writerArray = writer.ArrayObject;

			// Appended after the base entries so the array positions line up with the running
			// index in Read.
			writerArray.Add(new JsonObject(_versionFull));
			writerArray.Add(new JsonObject(_expiresUtc));
		}

		/// <summary>Reads the content of this object from a <see cref="JsonObject" />.</summary>
		/// <param name="reader">The input containing our data.</param>
		/// <param name="index">The array index to use to read values.</param>
		public override void Read(JsonObject reader, ref int index) {
            base.Read(reader, ref index);

			var readerArray = reader.ArrayObject;

			// The index arrives advanced past the base fields and is advanced past this class's
			// two entries for any subclass that reads after it.
			_versionFull = (byte)readerArray[index++].IntegerObject;
			// The array length is checked only after the version has been read, and before the
			// expiry slot is read.
			reader.ValidateArray(JsonSize);
			_expiresUtc = readerArray[index++].DateTimeObject;
		}

		/// <summary>
		/// Gets the monitor header fields specific to this class and its parents.
		/// </summary>
		/// <param name="writer">The output writer to which we should write the data.</param>
		public override void GetMonitorHeaderFields(HtmlWriter writer) {
			base.GetMonitorHeaderFields(writer);

			writer.Th(HtmlUtility.Nobr("Expires (UTC)"));
		}

		/// <summary>
		/// Gets the monitor content fields specific to this class.
		/// </summary>
		/// <param name="writer">The output writer to which we should write the data.</param>
		public override void GetMonitorContentFields(HtmlWriter writer) {
			base.GetMonitorContentFields(writer);

			// A cookie with no expiration shows as an empty cell instead of printing
			// DateTime.MinValue.
			writer.Td(_expiresUtc.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_expiresUtc, DateTimeUtility.Format.Log));
        }

		/// <summary>Creates a copy of the object.</summary>
		/// <returns>A new instance of this class with all the same values as this one.</returns>
		public override object Clone() {
			return new SyntheticNodeCookieMetric(this);
		}
		#endregion

		#region IEquatable<SyntheticNodeCookieMetric> Members
		/// <summary>Indicates whether the current object is equal to another object of the same type.</summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>True if the objects are equal, else false.</returns>
		public bool Equals(SyntheticNodeCookieMetric other) {
			var equals = base.Equals(other) &&
						   _versionFull.Equals(other._versionFull) &&
						   _expiresUtc.Equals(other._expiresUtc);

			return equals;
		}
		#endregion

		/// <summary>
		/// Randomizes the current content for testing. All changes should be made to
		/// the parameters dictionary so they can be applied to other values (e.g., error strings).
		/// </summary>
		/// <param name="parameters">The dictionary of key/value parameters.</param>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			base.Randomize(parameters);

			// Goes through the validating setter, so a randomized version above the current one is
			// rejected.
			VersionFull = RandomizeUtility.RandomByte(parameters, RandomizeVersionFull);

			// Roughly half of the randomized cookies get no expiration, which exercises the
			// MinValue path in the output and in serialization.
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasExpiration)) {
				_expiresUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeExpiresUtc);
			} else {
				_expiresUtc = DateTime.MinValue;
			}
		}

		/// <summary>Validates the version of the object.</summary>
		public override void ValidateVersion() {
			base.ValidateVersion();

			// The property name is passed as a string, so it has to be kept in step if VersionFull
			// is renamed.
			BinaryFileUtility.ValidateVersion(this, "VersionFull", VersionFull, CurrentVersionValueFull);
		}
	}
}
