/*
 * Holds one filter rule for feeder report data: an object type and ID, a synthetic location and a
 * set of monitor-type bit flags. The Is… methods test a candidate's object, product, test,
 * location or monitor type against it, with zero location or zero flags acting as "all". The rule
 * round-trips through JSON under short keys and renders as HTML monitor output, either as
 * key/value rows or as pivoted header and content cells. It can also randomize itself, with the
 * version chosen first because it decides how wide some randomized fields are.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using MonitorQuerySingleton = MivoRia.Common.Core.Monitor.MonitorQuerySingleton;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
	public class ReportFeederDataIntervalMatch:
		BaseVersionedData,
		ICloneable,
		IEquatable<ReportFeederDataIntervalMatch>,
		IMonitorHeaderContentFooterPivoted,
		IRandomize
	{
		/// <summary>
		/// Randomize switches on this number: versions up to 2 draw a short location and versions
		/// up to 1 draw an int for the flags.
		/// </summary>
		public const byte CurrentVersionValue = 3;
		public const string ClassName = "ReportFeederDataIntervalMatch";

		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeMonitorTypeBitFlagsKey = ClassName + ".MonitorTypeBitFlags";
		public const string RandomizeObjectIdKey = ClassName + ".ObjectId";
		public const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";
		public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";

		/// <summary>
		/// The default version list holds only the current version, so randomized instances use the
		/// widest field types unless the parameters supply another version.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] {CurrentVersionValue});
		/// <summary>
		/// Candidates include 0, which matching and display treat as every monitor type, and 13,
		/// which sets bits 8, 4 and 1 together.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, new long[] {0L, 1L, 2L, 4L, 8L, 13L});
		private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1, 10);
		private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, 1, 10);
		/// <summary>
		/// The range includes 0, so random instances can produce the "all locations" wildcard.
		/// </summary>
		private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 0, 4);

		/// <summary>
		/// Shown in monitor output in place of a location or flag value that is zero or less.
		/// </summary>
		private const string ALL = "ALL";

		/// <summary>
		/// Write and Read use the same four keys, so renaming one makes stored JSON read back as
		/// that field's default.
		/// </summary>
		private const string JsonKeyMonitorTypeBitFlags = "MT";
		private const string JsonKeyObjectId = "OI";
		private const string JsonKeyObjectTypeId = "OT";
		private const string JsonKeySyntheticLocationId = "SL";

		#region Members

		private byte _objectTypeId;
		private long _objectId;
		private int _syntheticLocationId;
		private long _monitorTypeBitFlags;

		#endregion Members

		#region Properties

		/// <summary>
		/// The byte is cast with no range check; values outside the enum fall through to the
		/// default branches of the switches below.
		/// </summary>
		public AvailableObjectType ObjectType
		{
			get { return (AvailableObjectType) _objectTypeId; }
		}

		[DataMember]
		public byte ObjectTypeId
		{
			get { return _objectTypeId; }
			set { _objectTypeId = value; }
		}

		[DataMember]
		public long ObjectId
		{
			get { return _objectId; }
			set { _objectId = value; }
		}

		[DataMember]
		public long MonitorTypeBitFlags
		{
			get { return _monitorTypeBitFlags; }
			set { _monitorTypeBitFlags = value; }
		}

		[DataMember]
		public int SyntheticLocationId
		{
			get { return _syntheticLocationId; }
			set { _syntheticLocationId = value; }
		}

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		public override int DictionaryCapacity
		{
			get { return 1 + 8; }
		}

		#endregion Properties


		#region Constructors

		public ReportFeederDataIntervalMatch()
		{
		}

		public ReportFeederDataIntervalMatch(byte objectTypeId, long objectId, int syntheticLocationId, long monitorTypeBitFlags)
		{
			_objectTypeId = objectTypeId;
			_objectId = objectId;

			_syntheticLocationId = syntheticLocationId;
			_monitorTypeBitFlags = monitorTypeBitFlags;
		}

		/// <summary>
		/// Copies only the object type and ID, so location and flags stay 0 and match every
		/// location and monitor type.
		/// </summary>
		public ReportFeederDataIntervalMatch(SLAPurgeItemMatch data)
		{
			_objectTypeId = data.ObjectTypeId;
			_objectId = data.ObjectId;
		}

		/// <summary>
		/// Copies all four filter fields; Clone uses this constructor.
		/// </summary>
		public ReportFeederDataIntervalMatch(ReportFeederDataIntervalMatch copyFrom)
		{
			_objectTypeId = copyFrom._objectTypeId;
			_objectId = copyFrom._objectId;

			_syntheticLocationId = copyFrom._syntheticLocationId;
			_monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
		}

		#endregion Constructors

		#region Get Version Parameters

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#endregion Get Version Parameters

		#region ICloneable

		public virtual object Clone()
		{
			return new ReportFeederDataIntervalMatch(this);
		}

		#endregion ICloneable

		#region Json

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			new JsonSerializationBuilder(writer)
				.AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags, 0L)
				.AddEntry(JsonKeyObjectId, _objectId, 0L)
				.AddEntry(JsonKeyObjectTypeId, _objectTypeId, (byte) 0)
				.AddEntry(JsonKeySyntheticLocationId, _syntheticLocationId, 0);
		}

		/// <summary>
		/// Overwrites all four fields from the keys that Write emits.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			var jsonDeserializer = new JsonDeserializer(reader);

			_monitorTypeBitFlags = jsonDeserializer.GetLong(JsonKeyMonitorTypeBitFlags);
			_objectId = jsonDeserializer.GetLong(JsonKeyObjectId);
			_objectTypeId = jsonDeserializer.GetByte(JsonKeyObjectTypeId);
			_syntheticLocationId = jsonDeserializer.GetInt(JsonKeySyntheticLocationId);
		}

		#endregion Json

		#region Monitor

		/// <summary>
		/// Opens a table and a header row but closes only the row, so pivoted content rows can
		/// follow in the same table.
		/// </summary>
		public virtual string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			var hw = new HtmlWriter();
			hw.Table().Tr();

			GetMonitorHeaderPivotedCells(hw, format);

			hw.TrEnd();
			return hw.ToString();
		}

		/// <summary>
		/// Column order must stay in step with GetMonitorContentPivotedCells: type, ID, location,
		/// flags.
		/// </summary>
		public void GetMonitorHeaderPivotedCells(HtmlWriter writer, MonitorFormat format)
		{
			writer
				.Th("Object-Type")
				.Th("Object-ID")
				.Th("Synthetic-Location-ID")
				.Th("Monitor-Type-Bit-Flags");
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			var hw = new HtmlWriter();

			hw.TableKeyValueRecord("Version", Version);
			var objectType = (AvailableObjectType) _objectTypeId;
			hw.TableKeyValueRecord("Object-Type", objectType);

			// UNDEFINED and Folder IDs are linked as clients; types with no case here, such as
			// FeederFolder, show the raw ID, or a non-breaking space when the ID is zero or
			// negative.
			switch (objectType)
			{
				case AvailableObjectType.UNDEFINED:
				case AvailableObjectType.Folder:
				case AvailableObjectType.Client:
					hw.TableKeyValueRecord("Client-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, _objectId));
					break;
				case AvailableObjectType.FeederDivision:
					hw.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, _objectId));
					break;
				case AvailableObjectType.FeederProduct:
					hw.TableKeyValueRecord("Product-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederProductJob.Instance, _objectId));
					break;
				case AvailableObjectType.FeederTest:
					hw.TableKeyValueRecord("Test-ID", MonitorQuerySingleton.GetMonitorAnchor(ReportFeederTestFlyweightJob.Instance, _objectId));
					break;
				default:
					hw.TableKeyValueRecord("Object-ID", 0L < _objectId ? _objectId.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
					break;
			}

			// Any location of zero or less prints ALL instead of a link.
			hw.TableKeyValueRecord("Synthetic-Location-ID", 0 < _syntheticLocationId ? MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId) : ALL);

			hw.TableKeyValueRecord("Monitor-Type-Bit-Flags", 0L < _monitorTypeBitFlags ? SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags) : ALL);

			return hw.ToString();
		}

		public virtual string GetMonitorContentPivoted(MonitorFormat format)
		{
			var hw = new HtmlWriter();
			hw.Tr();

			GetMonitorContentPivotedCells(hw, format);

			hw.TrEnd();
			return hw.ToString();
		}

		public void GetMonitorContentPivotedCells(HtmlWriter writer, MonitorFormat format)
		{
			var objectType = (AvailableObjectType) _objectTypeId;
			// The second cell is opened empty so the switch can append the linked ID into it;
			// TdEnd below closes it.
			writer
				.Td(objectType)
				.Td();

			switch (objectType)
			{
				case AvailableObjectType.UNDEFINED:
				case AvailableObjectType.Folder:
				case AvailableObjectType.Client:
					writer.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, _objectId));
					break;
				case AvailableObjectType.FeederDivision:
					writer.Append(MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, _objectId));
					break;
				case AvailableObjectType.FeederProduct:
					writer.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederProductJob.Instance, _objectId));
					break;
				case AvailableObjectType.FeederTest:
					writer.Append(MonitorQuerySingleton.GetMonitorAnchor(ReportFeederTestFlyweightJob.Instance, _objectId));
					break;
				default:
					writer.Append(0L < _objectId ? _objectId.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
					break;
			}

			writer
				.TdEnd()
				.Td(0 < _syntheticLocationId ? MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId) : ALL)
				.Td(0L < _monitorTypeBitFlags ? SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags) : ALL);
		}

		#endregion Monitor

		#region IEquatable

		/// <summary>
		/// Base state is compared first, then all four filter fields by value.
		/// </summary>
		public bool Equals(ReportFeederDataIntervalMatch other)
		{
			var isEqual = base.Equals(other) &&
			              _objectTypeId.Equals(other._objectTypeId) &&
			              _objectId.Equals(other._objectId) &&
			              _syntheticLocationId.Equals(other._syntheticLocationId) &&
			              _monitorTypeBitFlags.Equals(other._monitorTypeBitFlags);
			return isEqual;
		}

		#endregion IEquatable

		#region IRandomize

		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Version is drawn before the other fields because it picks the random type used for
			// location and flags; for version 2, location comes from RandomShort and flags from
			// RandomLong.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			var version = Version;

			_objectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
			_objectId = RandomizeUtility.RandomLong(parameters, RandomizeObjectId);

			_syntheticLocationId = version <= 2 ? RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId) : RandomizeUtility.RandomInt(parameters, RandomizeSyntheticLocationId);

			_monitorTypeBitFlags = version <= 1 ? RandomizeUtility.RandomInt(parameters, RandomizeMonitorTypeBitFlags) : RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
		}

		#endregion IRandomize

		#region Match

		/// <summary>
		/// Each object type has its own rule: UNDEFINED matches everything; FeederFolder matches
		/// when any listed folder ID equals the object ID, so a null or empty list never matches;
		/// Folder needs only the division's object type to be Folder; Client needs both type and
		/// ID; FeederDivision needs an exact division ID; any other type does not match.
		/// </summary>
		public bool IsMatch(AvailableObjectType divisionObjectType, long divisionObjectId, int divisionId, int productId, List<int> listFolderIds, long testId)
		{
			var isMatch = false;
			var objectType = ObjectType;

			switch (objectType)
			{
				case AvailableObjectType.UNDEFINED:
					isMatch = true;
					break;
				case AvailableObjectType.FeederFolder:
					var countFolders = listFolderIds?.Count ?? 0;
					for (var idx = 0; idx < countFolders; idx++)
					{
						// The int folder ID is widened to long before comparing, and the loop
						// stops at the first hit.
						isMatch = ((long) listFolderIds[idx]).Equals(_objectId);
						if (isMatch) break;
					}
					break;
				case AvailableObjectType.Folder:
					isMatch = objectType.Equals(divisionObjectType);
					break;
				case AvailableObjectType.Client:
					isMatch = objectType.Equals(divisionObjectType) && divisionObjectId.Equals(_objectId);
					break;
				case AvailableObjectType.FeederProduct:
					// A productId of 0 matches any product rule; otherwise the object ID, cast to
					// int, must equal it, so product 7 matches a rule with object ID 7.
					isMatch = productId.Equals((int) _objectId) || 0 == productId;
					break;
				case AvailableObjectType.FeederTest:
					// As with products, a testId of 0 matches every test rule.
					isMatch = testId.Equals(_objectId) || 0L == testId;
					break;
				case AvailableObjectType.FeederDivision:
					isMatch = divisionId.Equals((int) _objectId);
					break;
			}
			return isMatch;
		}

		/// <summary>
		/// Types other than product and test always pass; unlike IsMatch, a zero product or test ID
		/// is not a wildcard here.
		/// </summary>
		public bool IsCustomDataMatch(int productId, long testId)
		{
			var isMatch = true;
			var objectType = ObjectType;
			switch (objectType)
			{
				case AvailableObjectType.FeederProduct:
					isMatch = _objectId.Equals(productId);
					break;
				case AvailableObjectType.FeederTest:
					isMatch = testId.Equals(_objectId);
					break;
			}
			return isMatch;
		}

		public bool IsInvalidSyntheticLocation(int syntheticLocationId)
		{
			// Returns true when this rule covers every location (0) or the given location equals
			// it.
			return 0 == _syntheticLocationId || _syntheticLocationId.Equals(syntheticLocationId);
		}

		public bool IsInvalidMonitorType(byte monitorTypeId)
		{
			// Returns true when the flags are 0 (all types) or share a bit with the type's
			// converted flag; with flags 13, a converted flag of 4 gives 13 & 4 = 4 and passes,
			// while 2 gives 0 and fails.
			return 0L == _monitorTypeBitFlags || 0L < (_monitorTypeBitFlags & SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId));
		}

		#endregion Match
	}
}
