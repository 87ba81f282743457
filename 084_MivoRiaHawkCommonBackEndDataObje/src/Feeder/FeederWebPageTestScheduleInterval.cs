/*
 * Holds one time slot of a day-long schedule for a folder, with the slot's position given by
 * IntervalIndex. How many slots the day is split into is not stored on the slot; it is looked up
 * lazily from FeederWebPageTestFolderJob by FolderId and cached in a private field.
 * GetScheduleIntervalDesc turns index and granularity into an "hh:mm-hh:mm" label. Binary
 * serialization writes the base data first and then a BSON body, so Read must consume them in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract]
	[CPDataContract(AllowByteKeySerialization = false)]
	public class FeederWebPageTestScheduleInterval : BaseVersionedDataAutoMember, IComparable<FeederWebPageTestScheduleInterval>, IDataValidator, IEquatable<FeederWebPageTestScheduleInterval>, IRandomize
	{
		private const string ClassName = "FeederWebPageTestScheduleInterval";

		public const byte CurrentVersionValue = 1;

		public const string RandomizeVersionKey = "FeederWebPageTestScheduleInterval.Version";

		[DataMember]
		[CPMember]
		public int Id { get; set; }

		[DataMember]
		[CPMember]
		public int FolderId { get; set; }

		[DataMember]
		[CPMember]
		public int IntervalIndex { get; set; }

		[DataMember]
		[CPMember]
		public DateTime ChangeDate { get; set; }

		public override byte CurrentVersion => CurrentVersionValue;

		public override int DictionaryCapacity => 19;

		/// <summary>
		/// Zero means "not yet resolved"; it is not serialized and takes no part in Equals.
		/// </summary>
		private short _scheduleDayIntervalGranularity;
		internal short ScheduleDayIntervalGranularity
		{
			get
			{
				// The folder is looked up again on every access while the value is still zero, so
				// a slot read before its folder is loaded picks up the granularity later.
				if (_scheduleDayIntervalGranularity == 0)
				{
					_scheduleDayIntervalGranularity = FeederWebPageTestFolderJob.Instance?[FolderId]?.ScheduleDayIntervalGranularity ?? 0;
				}

				return _scheduleDayIntervalGranularity;
			}

			set { _scheduleDayIntervalGranularity = value; }
		}

		public FeederWebPageTestScheduleInterval()
		{ }

		public FeederWebPageTestScheduleInterval(WptScheduleInterval data)
		{
			Id = data.Id;
			FolderId = data.FolderId;
			ChangeDate = data.CreateDate;
			IntervalIndex = data.IntervalIndex;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Returns "n/a" when the granularity is unknown (zero), which also prevents a division by
		/// zero below.
		/// </summary>
		public static string GetScheduleIntervalDesc(FeederWebPageTestScheduleInterval interval)
		{
			string result;
			if (interval.ScheduleDayIntervalGranularity == 0)
			{
				result = "n/a";
			}
			else
			{
				// Each slot is MsecsInADay / granularity long. For example, with a granularity of
				// 96 over a 24-hour day, a slot is 15 minutes and index 3 gives "00:45-01:00".
				int msecsInterval = FeederWebPageTestFolder.MsecsInADay / interval.ScheduleDayIntervalGranularity;
				TimeSpan timespanFrom = TimeSpan.FromMilliseconds(interval.IntervalIndex * msecsInterval);
				TimeSpan timespanTo = TimeSpan.FromMilliseconds((interval.IntervalIndex + 1) * msecsInterval);
				// The hh format wraps at 24 hours, so the last slot of the day ends in "00:00".
				result = $"{timespanFrom:hh\\:mm}-{timespanTo:hh\\:mm}";
			}

			return result;
		}

		#region Serialization

		public override void Write(System.IO.BinaryWriter writer)
		{
			base.Write(writer);
			JsonObject.WriteBson(this, writer, includeType: true, 4);
		}

		public override void Read(System.IO.BinaryReader reader)
		{
			base.Read(reader);

			JsonObject.ReadBson(this, reader, includeType: true);
		}

		// Export:
		public override void Write(System.Collections.Generic.IDictionary<string, JsonObject> writer) => SerializationLinker<FeederWebPageTestScheduleInterval>.SerializeJson(this, writer);

		// Import:
		public override void Read(System.Collections.Generic.IDictionary<string, JsonObject> reader)
		{
			// The deserializer takes the target by ref, and starting it with this makes it fill
			// the current instance.
			FeederWebPageTestScheduleInterval value = this;
			SerializationLinker<FeederWebPageTestScheduleInterval>.DeserializeJson(reader, ref value);
		}
		#endregion Serialization

		#region Equality

		public bool Equals(FeederWebPageTestScheduleInterval other)
		{
			return base.Equals(other) &&
					Id == other.Id &&
					FolderId == other.FolderId &&
					IntervalIndex == other.IntervalIndex &&
					ChangeDate == other.ChangeDate;
		}
		#endregion Equality

		#region Data Validation

		/// <summary>
		/// The upper bound 1440 equals the number of minutes in a day, so it allows one slot per
		/// minute at most.
		/// </summary>
		public bool IsDataValid() => IntervalIndex >= 0 && IntervalIndex < 1440;
		#endregion Data Validation

		/// <summary>
		/// Orders slots by index only, so slots from different folders with equal indexes compare
		/// as equal.
		/// </summary>
		public int CompareTo(FeederWebPageTestScheduleInterval other) => IntervalIndex.CompareTo(other.IntervalIndex);
	}
}
