/*
 * Holds an instant endpoint test that extends the run-once test with a unique id, a set of device
 * ids and, for upload-log-file monitors only, an upload timestamp. Write and Read call the base
 * first and then handle these fields under short JSON keys, and Read also accepts an older string
 * form of the device list. The device ids live in one private HashSet that ListDeviceIds, the copy
 * constructor, Equals, the HTML monitor output and Randomize all go through. Ordering and Key both
 * use UniqueId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	[Serializable]
	[DataContract]
	public class GlimpseEndpointInstantTest : GlimpseEndpointRunOnceTest, IComparable<GlimpseEndpointInstantTest>, IEquatable<GlimpseEndpointInstantTest>, IKey, IMonitorHeaderContentFooterPivoted

	{
		/// <summary>
		/// Default for VersionInstant, and the value its randomize parameter is built with.
		/// </summary>
		public const byte CurrentVersionValueInstant = 2;

		public const string ClassName = "GlimpseEndpointInstantTest";

		/*
		 * Appends "Parameters related to randomization"
		 */
		public const string RandomizeVersionInstantKey = ClassName + ".VersionInstant";
		private static readonly RandomizeParameter RandomizeVersionInstant = new RandomizeParameter(RandomizeVersionInstantKey, CurrentVersionValueInstant);

		public const string RandomizeCountDevicesKey = ClassName + ".CountDevices";
		private static readonly RandomizeParameter RandomizeCountDevices = new RandomizeParameter(RandomizeCountDevicesKey, 1, 10);

		private static readonly RandomizeParameter RandomizeCreateTimeUtc = new RandomizeParameter(RandomizeCreateTimeUtcKey, 0, 100);

		public const string RandomizeDeviceIdKey = ClassName + ".DeviceId";
		private static readonly RandomizeParameter RandomizeDeviceId = new RandomizeParameter(RandomizeDeviceIdKey, 1000000, 10000000);

		public const string RandomizeUniqueIdKey = ClassName + ".UniqueId";
		private static readonly RandomizeParameter RandomizeUniqueId = new RandomizeParameter(RandomizeUniqueIdKey, 100000000, 1000000000);

		public const string RandomizeUploadLogFileTimestampKey = ClassName + ".UploadLogFileTimestamp";
		private static readonly RandomizeParameter RandomizeUploadLogFileTimestamp = new RandomizeParameter(RandomizeUploadLogFileTimestampKey, 0, 100);

		/// <summary>
		/// Write and Read share these keys, so renaming one stops Read from finding data written
		/// under the old name.
		/// </summary>
		private const string JsonKeyDevices = "d";
		private const string JsonKeyUniqueId = "id";
		private const string JsonKeyUploadLogFileTimestamp = "ult";
		private const string JsonKeyVersionInstant = "vi";

		public int CountDeviceIds
		{
			get
			{
				// A null set and an empty set both count as 0.
				return (_setDeviceIds == null) ? 0 : _setDeviceIds.Count;
			}
		}

		public bool IsMonitorTypeUploadLogFile
		{
			get
			{
				return (AvailableMonitorType.UploadLogFileGlimpse == MonitorType);
			}
		}

		/// <summary>
		/// The getter builds a new list from the set on each call, so edits to the returned list do
		/// not reach this object, and its order is the set's enumeration order. The setter rebuilds
		/// the set and drops duplicates, so [5, 5, 7] becomes {5, 7}. An empty list gives an empty
		/// set and null gives null.
		/// </summary>
		[DataMember]
		public List<long> ListDeviceIds
		{
			get
			{
				if (_setDeviceIds == null)
				{
					return null;
				}
				return _setDeviceIds.ToList();
			}
			set
			{
				if (value != null)
				{
					_setDeviceIds = new HashSet<long>();
					foreach (var deviceId in value)
					{
						_setDeviceIds.Add(deviceId);
					}
				}
				else
				{
					_setDeviceIds = null;
				}
			}
		}

		/// <summary>
		/// Excluded from data-contract serialization; Write and Read carry it under the "vi" key
		/// instead.
		/// </summary>
		[IgnoreDataMember]
		public byte VersionInstant { get; set; } = CurrentVersionValueInstant;

		[DataMember]
		public long UniqueId { get; set; }

		[DataMember]
		public DateTime UploadLogFileTimestamp { get; set; }

		public override byte CurrentVersion
		{
			get
			{
				return 3;
			}
		}

		public override int DictionaryCapacity
		{
			get
			{
				return 11;
			}
		}

		public object Key
		{
			get
			{
				return UniqueId;
			}
		}

		[IgnoreDataMember]
		public bool IsIpAddressAlreadyChecked { get; set; }

		public GlimpseEndpointInstantTest()
		{ }

		/// <summary>
		/// Copies the device ids into a new set so the two objects don't share it. When
		/// copyDeviceIds is false or the source set is null, the new object has no device ids.
		/// </summary>
		public GlimpseEndpointInstantTest(GlimpseEndpointInstantTest copyFrom, bool copyDeviceIds = true)
			: base(copyFrom)
		{
			UniqueId = copyFrom.UniqueId;
			UploadLogFileTimestamp = copyFrom.UploadLogFileTimestamp;
			if (copyDeviceIds && (copyFrom._setDeviceIds != null))
			{
				_setDeviceIds = new HashSet<long>();
				foreach (var deviceId in copyFrom._setDeviceIds)
				{
					_setDeviceIds.Add(deviceId);
				}
			}
		}

		/*
		 * Support for Randomize.
		 */
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Starts from the base class's version parameters, then has RandomizeUtility add this
			// class's instant version under RandomizeVersionInstantKey.
			var versionParameters = GlimpseEndpointRunOnceTest.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueInstant, RandomizeVersionInstantKey);
		}

		public override object Clone()
		{
			return new GlimpseEndpointInstantTest(this, true);
		}

		/// <summary>
		/// Orders by UniqueId alone, so tests with equal ids compare as 0 even if their other
		/// fields differ.
		/// </summary>
		public int CompareTo(GlimpseEndpointInstantTest other)
		{
			return UniqueId.CompareTo(other.UniqueId);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			base.Write(writer);

			var jsonCreator = new JsonSerializationBuilder(writer);
			jsonCreator.AddEntry(JsonKeyVersionInstant, VersionInstant)
					.AddEntry(JsonKeyUniqueId, UniqueId)
					.AddEntry(JsonKeyDevices, ListDeviceIds);
			// The timestamp is written only for upload-log-file monitors and only when it is not
			// DateTime.MinValue, which stands for unset.
			if (IsMonitorTypeUploadLogFile)
			{
				if (UploadLogFileTimestamp.Equals(DateTime.MinValue) == false)
				{
					jsonCreator.AddEntry(JsonKeyUploadLogFileTimestamp,
						DateTimeUtility.GetString(UploadLogFileTimestamp, DateTimeUtility.Format.Full));
				}
			}
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			base.Read(reader);

			var jsonReader = new JsonDeserializer(reader);

			VersionInstant = jsonReader.GetByte(JsonKeyVersionInstant);
			UniqueId = jsonReader.GetLong(JsonKeyUniqueId);
			if (IsMonitorTypeUploadLogFile)
			{
				UploadLogFileTimestamp = jsonReader.GetDateTime(JsonKeyUploadLogFileTimestamp);
			}
			else
			{
				// Other monitor types get MinValue, the same unset value that Clear assigns and
				// Write skips.
				UploadLogFileTimestamp = DateTime.MinValue;
			}

			JsonObject device;
			// A string value is the older form, with ids separated by spaces, commas or
			// semicolons. Parts that don't parse are skipped, including the empty ones between
			// adjacent separators, so "12, 34;x" yields {12, 34}.
			if (reader.TryGetValue(JsonKeyDevices, out device) && (device.IsString))
			{
				// Support the legacy format because it was being saved as a string.
				var sDevices = device.StringObject;
				var parts = sDevices.Split(' ', ',', ';');
				var cParts = parts.Length;
				_setDeviceIds = new HashSet<long>();
				for (var i = 0; i < cParts; ++i)
				{
					long id;
					if (long.TryParse(parts[i], out id))
					{
						_setDeviceIds.Add(id);
					}
				}
			}
			else
			{
				long[] arrDeviceIds;
				jsonReader.GetArray(JsonKeyDevices, out arrDeviceIds);
				if (arrDeviceIds != null)
				{
					// Goes through the setter, so duplicates in the array collapse too.
					ListDeviceIds = new List<long>(arrDeviceIds);
				}
				else
				{
					ListDeviceIds = null;
				}
			}
		}

		public override void Clear()
		{
			base.Clear();
			ListDeviceIds = null;
			UniqueId = 0;
			UploadLogFileTimestamp = DateTime.MinValue;
		}

		protected override void GetMonitorHeaderPivotedFields(HtmlWriter w)
		{
			base.GetMonitorHeaderPivotedFields(w);
			// These five headers must stay in the same order as the five cells that
			// GetMonitorContentPivotedFields writes.
			w.Th("Version<br/>Instant")
				.Th("Unique-ID")
				.Th("Upload-Log-File<br/>Timestamp (UTC)")
				.Th("#-of-Devices")
				.Th("Devices")
				;
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			var w = new HtmlWriter();

			w.Append(base.GetMonitorContent(format));

			var list = ListDeviceIds;
			var countDevices = (list == null) ? 0 : list.Count;
			w.TableKeyValueRecord("Version-Instant", VersionInstant)
				.TableKeyValueRecord("Unique-ID", UniqueId);
			if (IsMonitorTypeUploadLogFile)
			{
				w.TableKeyValueRecord("Upload-Log-File<br/>Timestamp (UTC)", DateTimeUtility.GetString(UploadLogFileTimestamp, DateTimeUtility.Format.Readable));
			}
			// Lists one device per line; with no devices, a non-breaking space keeps the cell from
			// being empty.
			w.TableKeyValueRecord(String.Format("Devices ({0})", countDevices),
						 ((0 < countDevices) ? String.Join("<br/>", list) : "&nbsp;")
					 );

			return w.ToString();
		}

		protected override void GetMonitorContentPivotedFields(HtmlWriter w)
		{
			var list = ListDeviceIds;
			var countDevices = ((list != null) ? list.Count : 0);
			w.Td(VersionInstant)
				.Td(UniqueId)
				.Td(UploadLogFileTimestamp.Equals(DateTime.MinValue) ? null : DateTimeUtility.GetString(UploadLogFileTimestamp, DateTimeUtility.Format.Readable))
				.Td(countDevices)
				.Td((0 < countDevices) ? String.Join(", ", list) : "&nbsp;")
			 .TrEnd();
		}

		public bool Equals(GlimpseEndpointInstantTest other)
		{
			return Equals(other, true);
		}

		public bool Equals(GlimpseEndpointInstantTest other, bool checkDeviceIds)
		{
			// Device sets are compared by count first, so a null set equals an empty one;
			// SetEquals then ignores order. With checkDeviceIds false, only the base fields,
			// UniqueId and the timestamp are compared.
			return (base.Equals(other) &&
					UniqueId.Equals(other.UniqueId) &&
					UploadLogFileTimestamp.Equals(other.UploadLogFileTimestamp) &&
					(checkDeviceIds ?
						(CountDeviceIds.Equals(other.CountDeviceIds) &&
						 ((CountDeviceIds == 0) || (_setDeviceIds.SetEquals(other._setDeviceIds)))
						) :
						true)
				);
		}

		/*
		 * Support for Randomize.
		 */
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			VersionInstant = RandomizeUtility.RandomByte(parameters, RandomizeVersionInstant);
			UniqueId = RandomizeUtility.RandomLong(parameters, RandomizeUniqueId);
			if (IsMonitorTypeUploadLogFile)
			{
				UploadLogFileTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeUploadLogFileTimestamp);
			}

			// Duplicate random ids are dropped, so the list can end up shorter than countDevices;
			// it is sorted before being stored. A count of 0 leaves the existing device ids
			// unchanged.
			var countDevices = RandomizeUtility.RandomByte(parameters, RandomizeCountDevices);
			if (0 < countDevices)
			{
				var list = new List<long>(countDevices);
				var setDevices = new HashSet<long>();
				for (byte i = 0; i < countDevices; ++i)
				{
					var deviceId = RandomizeUtility.RandomLong(parameters, RandomizeDeviceId);
					if (setDevices.Add(deviceId))
					{
						list.Add(deviceId);
					}
				}
				list.Sort();
				ListDeviceIds = list;
			}
		}

		//
		// Specific methods.
		//
		public bool ContainsDeviceId(long deviceId)
		{
			// A null set contains no ids.
			return (_setDeviceIds != null) ? _setDeviceIds.Contains(deviceId) : false;
		}

		// Member Fields.
		private HashSet<long> _setDeviceIds;
	}
}
