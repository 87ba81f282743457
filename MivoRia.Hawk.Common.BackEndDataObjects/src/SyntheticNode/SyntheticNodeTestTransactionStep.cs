using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
	/// <summary>
	/// Implements a single step of a synthetic test transaction.
	/// </summary>
	[Serializable] 
	public class SyntheticNodeTestTransactionStep : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeTestTransactionStep>, IJsonReaderWriter, IRandomize {
		/// <summary>The current version of the object/structure for serialization (1).</summary>
		public const byte CurrentVersionValue = 1;

		private byte _stepId;

		private string _syntheticScript;

		/// <summary>Tag used to randomize the version.</summary>
		public const string RandomizeVersionKey = "SyntheticNodeTestTransactionStep.Version";
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		/// <summary>Tag used to randomize the step ID.</summary>
		public const string RandomizeStepIdKey = "SyntheticNodeTestTransactionStep.StepId";
		/// <summary>
		/// Test step IDs are drawn between 1 and 10, which fits in the byte used for StepId.
		/// </summary>
		private static readonly RandomizeParameter RandomizeStepId = new RandomizeParameter(RandomizeStepIdKey, 1, 10);

		/// <summary>Tag used to randomize the script.</summary>
		public const string RandomizeSyntheticScriptKey = "SyntheticNodeTestTransactionStep.SyntheticScript";
		/// <summary>
		/// Random scripts are 32 to 255 characters long, well under the 8000-character limit the
		/// setter enforces.
		/// </summary>
		private static readonly RandomizeParameter RandomizeSyntheticScript = new EnglishStringRandomizeParameter(RandomizeSyntheticScriptKey, RandomizeStringCase.Mixed, 32, 255);

		/// <summary>The unique ID for the step.</summary>
		public byte StepId {
			get {
				return _stepId;
			}
			set {
				_stepId = value;
			}
		}

		/// <summary>The synthetic script.</summary>
		public string SyntheticScript {
			get {
				return _syntheticScript;
			}
			set {
				// Longer values are cut to 8000 characters instead of being rejected.
				ConfigParameter.SetMember(ref _syntheticScript, value, 8000, RandomizeSyntheticScriptKey, ConfigParameter.SetMemberOptions.Truncate);
			}
		}

		/// <summary>Gets the current version of the object.</summary>
		public override byte CurrentVersion {
			get {
				return SyntheticNodeTestTransactionStep.CurrentVersionValue;
			}
		}

		/// <summary>
		/// Creates a new instance of the <see cref="SyntheticNodeTestTransactionStep" /> class. This constructor
		/// is only present to allow deserialization.
		/// </summary>
		public SyntheticNodeTestTransactionStep() {
		}

		/// <summary>
		/// Creates a new instance of the <see cref="SyntheticNodeTestTransactionStep" /> class.
		/// </summary>
		/// <param name="data">The data to use when creating this instance.</param>
		public SyntheticNodeTestTransactionStep(FeederTestTransactionStep data) {
			_stepId = data.StepId;
			// Goes through the property so feeder data is truncated to 8000 characters as well.
			SyntheticScript = data.SyntheticScript;
		}

		/// <summary>
		/// Creates a copy of an existing <see cref="SyntheticNodeTestTransactionStep" /> instance.
		/// </summary>
		/// <param name="copyFrom">The instance to be copied.</param>
		public SyntheticNodeTestTransactionStep(SyntheticNodeTestTransactionStep copyFrom)
			: base(copyFrom) {
			_stepId = copyFrom._stepId;
			// The string reference is shared, which is fine because strings are immutable.
			_syntheticScript = copyFrom._syntheticScript;
		}

		/// <summary>Gets the randomization parameters for a version of this object.</summary>
		/// <param name="version">The version to get parameters for.</param>
		/// <param name="parameters">The parameters that would be updated for randomization.</param>
		/// <returns>The parameters.</returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Performs a shallow copy of the object.
		/// </summary>
		/// <returns>The new shallow-copied object.</returns>
		public object Clone() {
			return new SyntheticNodeTestTransactionStep(this);
		}

		/// <summary>
		/// The number of JSON array entries: version, step ID and script. Write and Read must both
		/// keep this order.
		/// </summary>
		private const int JsonSizeV1 = 3;

		/// <summary>Writes the content of this object to a <see cref="JsonObject" />.</summary>
		/// <param name="writer">The output object.</param>
		public void Write(out JsonObject writer) {
			var items = new List<JsonObject>(JsonSizeV1) {
				new JsonObject(Version),
				new JsonObject(_stepId),
				new JsonObject(_syntheticScript)
			};
			writer = new JsonObject(items);
		}

		/// <summary>Reads the content of this object from a <see cref="JsonObject" />.</summary>
		/// <param name="reader">The input containing our data.</param>
		public void Read(JsonObject reader) {
			// Checked before any index is read, so a short array fails here rather than with an
			// index error.
			reader.ValidateArray(JsonSizeV1);
			var items = reader.ArrayObject;

			var index = 0;
			Version = (byte)items[index++].IntegerObject;
			_stepId = (byte)items[index++].IntegerObject;
			// Assigned to the field directly, so a script longer than 8000 characters from JSON is
			// not truncated.
			_syntheticScript = items[index++].StringObject;
		}

		/// <summary>Writes the content of this object to a <see cref="BinaryWriter" />.</summary>
		/// <param name="writer">The stream writer.</param>
		public override void Write(BinaryWriter writer) {
			base.Write(writer);

			writer.Write(_stepId);
			BinaryFileUtility.WriteVarString4(writer, _syntheticScript);

			// The end-of-record marker closes this object's fields; Read has to take it in the
			// same place.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>Reads the content of this object from a <see cref="BinaryReader" />.</summary>
		/// <param name="reader">The stream reader.</param>
		public override void Read(BinaryReader reader) {
			base.Read(reader);

			_stepId = reader.ReadByte();
			// Read into the field directly and therefore not truncated, unlike values set through
			// SyntheticScript.
			BinaryFileUtility.ReadVarString4(reader, ref _syntheticScript);

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>Indicates whether the current object is equal to another object of the same type.</summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>True if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.</returns>
		public bool Equals(SyntheticNodeTestTransactionStep other) {
			// An ordinal comparison that counts two null scripts as equal.
			var equals = base.Equals(other) && _stepId.Equals(other._stepId) && string.Equals(_syntheticScript, other._syntheticScript);

			return equals;
		}

		/// <summary>
		/// Randomizes the current content for testing. All changes should be made to
		/// the parameters dictionary so they can be applied to other values (e.g., error strings).
		/// </summary>
		/// <param name="parameters">The dictionary of key/value parameters.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_stepId = RandomizeUtility.RandomByte(parameters, RandomizeStepId);
			// Goes through the setter so the length limit applies to random data too.
			SyntheticScript = RandomizeUtility.RandomString(parameters, RandomizeSyntheticScript);
		}

		/// <summary>
		/// Gets the monitoring content fields specific to this class.
		/// </summary>
		/// <param name="format">The output format for which the monitoring data should be generated.</param>
		/// <returns>The output HTML fragment.</returns>
		public override string GetMonitorContent(MonitorFormat format) {
            var writer = new HtmlWriter();

			writer.TableKeyValueRecord("Step-ID", _stepId);
			// A null script is shown as a non-breaking space so the table cell still renders.
			writer.TableKeyValueRecord("Synthetic-Script", _syntheticScript ?? "&nbsp;");

			return writer.ToString();
		}
	}
}
