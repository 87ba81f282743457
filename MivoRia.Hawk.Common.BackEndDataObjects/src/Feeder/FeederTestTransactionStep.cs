/*
 * Holds one step of a test transaction: a byte step id, a change date, a real-user URL and a
 * synthetic script, copied from a TestTransactionStep entity or filled with random values. Binary
 * Write and Read first hand the base part to BaseVersionedData and then choose a layout by
 * Version. Versions 0 and 1 use a fixed field order, and other versions go through the JsonObject
 * BSON helpers, next to the dictionary Write and Read that map fields to short keys. Ordering and
 * Key use only the step id, while Equals compares every field.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	///     Test transaction step.
	/// </summary>
	[Serializable]
	[SuppressMessage("Microsoft.Design", "CA1036")]
	public class FeederTestTransactionStep : BaseVersionedData, IComparable<FeederTestTransactionStep>,
		IEquatable<FeederTestTransactionStep>, IKey, IRandomize
	{
		/// <summary>
		/// Randomize uses this as the default version. Since binary Write and Read send every
		/// version other than 0 and 1 to the BSON branch, version 2 selects the BSON layout.
		/// </summary>
		public const byte CurrentVersionValue = 2;
		public const string ClassName = "FeederTestTransactionStep";
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
		public const string RandomizeRealUserUrlKey = ClassName + ".RealUserUrl";
		public const string RandomizeStepIdKey = ClassName + ".StepId";
		public const string RandomizeSyntheticScriptKey = ClassName + ".SyntheticScript";
		private byte _stepId;
		private DateTime _changeDate;
		private string _realUserUrl;
		private string _syntheticScript;


		public byte StepId
		{
			get { return _stepId; }
			set { _stepId = value; }
		}

		public DateTime ChangeDate
		{
			get { return _changeDate; }
			set { _changeDate = value; }
		}

		[SuppressMessage("Microsoft.Design", "CA1056")]
		public string RealUserUrl
		{
			get { return _realUserUrl; }
			set
			{
				// The value is passed to ConfigParameter.SetMember with 1024, the randomize key
				// and AllowDelete rather than assigned directly. The copy constructor and
				// Randomize go through this setter, but both Read methods assign the field
				// directly and bypass it.
				ConfigParameter.SetMember(ref _realUserUrl, value, 1024, RandomizeRealUserUrlKey,
					ConfigParameter.SetMemberOptions.AllowDelete);
			}
		}

		public string SyntheticScript
		{
			get { return _syntheticScript; }
			set
			{
				ConfigParameter.SetMember(ref _syntheticScript, value, 8000, RandomizeSyntheticScriptKey,
					ConfigParameter.SetMemberOptions.AllowDelete);
			}
		}

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		public override int DictionaryCapacity { get { return 11; } }
		/// <summary>
		/// The step id is returned boxed, so two steps with the same id share a key even when their
		/// other fields differ.
		/// </summary>
		public object Key => _stepId;

		public FeederTestTransactionStep()
		{
		}

		/// <summary>
		/// The id and date are assigned to their fields directly, while the two strings go through
		/// their setters and so through ConfigParameter.SetMember.
		/// </summary>
		public FeederTestTransactionStep(TestTransactionStep data)
		{
			_stepId = data.StepId;
			RealUserUrl = data.RealUserUrl;
			SyntheticScript = data.SyntheticScript;
			_changeDate = data.ChangeDate;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
			IDictionary<string, RandomizeParameter> parameters)
		{
			// Delegates to RandomizeUtility and supplies this class's current version and its
			// version key.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#region Serialization_and_Deserialization

		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyRealUserUrl = "RU";
		private const string JsonKeyStepId = "SI";
		private const string JsonKeySyntheticScript = "SS";

		/// <summary>
		/// Each entry is given the same default that the dictionary Read below uses when a key is
		/// absent, so the two methods pair up through the "CD", "RU", "SI" and "SS" keys.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			var json = new JsonSerializationBuilder(writer);
			json
				.AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime))
				.AddEntry(JsonKeyRealUserUrl, _realUserUrl, null)
				.AddEntry(JsonKeyStepId, _stepId, default(byte))
				.AddEntry(JsonKeySyntheticScript, _syntheticScript, null)
				;
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			var json = new JsonDeserializer(reader);
			_changeDate = json.GetDateTime(JsonKeyChangeDate, default(DateTime));
			_realUserUrl = json.GetString(JsonKeyRealUserUrl, null);
			_stepId = json.GetByte(JsonKeyStepId, default(byte));
			_syntheticScript = json.GetString(JsonKeySyntheticScript, null);
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// Version is already set here, because base.Write ran first. Any version other than 0
			// or 1 falls to the BSON branch.
			switch (Version)
			{
				default:
					JsonObject.WriteBson(this, writer, true, 4);
					break;
				case 0:
				case 1:
					// The legacy layout writes the id, the URL, the script and the date, then an
					// end-of-record marker. Read below consumes them in exactly this order, so the
					// two must change together.
					writer.Write(_stepId);
					BinaryFileUtility.WriteVarString2(writer, _realUserUrl);
					BinaryFileUtility.WriteVarString2(writer, _syntheticScript);
					BinaryFileUtility.WriteDateTime(writer, _changeDate);
					BinaryFileUtility.WriteEndOfRecord(writer);
					break;
			}
		}

		public override void Read(BinaryReader reader)
		{
			// base.Read has to run before the switch because it restores Version, and Version
			// decides which layout the rest of the stream is read with.
			base.Read(reader);
			switch (Version)
			{
				default:
					JsonObject.ReadBson(this, reader, true);
					break;
				case 0:
				case 1:
					_stepId = reader.ReadByte();
					BinaryFileUtility.ReadVarString2(reader, ref _realUserUrl);
					BinaryFileUtility.ReadVarString2(reader, ref _syntheticScript);
					BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
					BinaryFileUtility.ReadEndOfRecord(reader);
					break;
			}
		}

		#endregion

		/// <summary>
		/// The header opens the table and one heading row. GetMonitorContent adds a row per step,
		/// with its cells in the same column order.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			var output = new HtmlWriter();
			output
				.Table()
				.Tr()
				.Th("Version")
				.Th("Step-ID")
				.Th("Change-Date (UTC)")
				.Th("Real-URL")
				.Th("Synthetic-Script")
				.TrEnd();
			return output.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			var output = new HtmlWriter(256);
			// A null URL is shown as a non-breaking space, so the cell still renders. Both strings
			// are HTML-encoded before they are written into the cell.
			output
				.Tr()
				.Td(Version)
				.Td(_stepId)
				.Td(_changeDate.GetString())
				.Td(_realUserUrl != null ? HttpUtility.HtmlEncode(_realUserUrl) : "&nbsp;")
				.Td(HttpUtility.HtmlEncode(_syntheticScript))
				.TrEnd();
			return output.ToString();
		}

		public int CompareTo(FeederTestTransactionStep other)
		{
			// Orders by step id alone, so id 3 sorts before id 7. Two steps with equal ids compare
			// as 0 even when Equals returns false.
			return _stepId.CompareTo(other._stepId);
		}

		#region IEquatable

		/// <summary>
		///     Performs the comparison for the IEquatable implementation.
		/// </summary>
		/// <param name="other">
		///     The step to compare to.
		/// </param>
		/// <returns>
		///     true if Equals; false otherwise.
		/// </returns>
		public bool Equals(FeederTestTransactionStep other)
		{
			// The base state is checked first, then every field. string.Equals here is ordinal,
			// and two null strings count as equal.
			var isEqual =
				base.Equals(other)
				&& _stepId.Equals(other._stepId)
				&& _changeDate.Equals(other._changeDate)
				&& string.Equals(_realUserUrl, other._realUserUrl)
				&& string.Equals(_syntheticScript, other._syntheticScript)
				;
			return isEqual;
		}

		#endregion

		#region IRandomize

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
			RandomizeVersionKey,
			CurrentVersionValue);

		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(
			RandomizeChangeDateKey,
			1,
			100);

		private static readonly RandomizeParameter RandomizeRealUserUrl = new EnglishStringRandomizeParameter(
			RandomizeRealUserUrlKey, RandomizeStringCase.Mixed, 8, 24);

		private static readonly RandomizeParameter RandomizeStepId = new RandomizeParameter(
			RandomizeStepIdKey, 1, 10);

		private static readonly RandomizeParameter RandomizeSyntheticScript = new EnglishStringRandomizeParameter(
			RandomizeSyntheticScriptKey, RandomizeStringCase.Lower, 128, 512);

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Version is randomized first, from the parameters, with the current version as the
			// default parameter.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_stepId = RandomizeUtility.RandomByte(parameters, RandomizeStepId);
			_changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
			RealUserUrl = string.Format(CultureInfo.InvariantCulture, "www.{0}.com",
				RandomizeUtility.RandomString(
					parameters, RandomizeRealUserUrl));
			SyntheticScript = RandomizeUtility.RandomString(parameters, RandomizeSyntheticScript);
		}

		#endregion
	}
}
