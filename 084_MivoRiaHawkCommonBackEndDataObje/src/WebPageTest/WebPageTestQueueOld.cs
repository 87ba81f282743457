/*
 * Keeps a queue of web page test runs for one synthetic location, serialized by byte keys, plus a
 * trailing JSON block that maps days to sets of interval strings. Assigning TestData replaces the
 * backing list and rebuilds QueuedTests and the SaaS-test-id index under _lockQueue;
 * AddSaasTestToDictionary takes the same lock. Write and Read must stay mirrored: both handle the
 * byte-key members first and then the JSON block, only when Version is above 1. Randomize refills
 * the day map with one interval string per running test, all under today's UTC date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
	[CPDataContract(
		AllowByteKeySerialization = true,
		Key = 36,
		AllowProtoBufSerialization = false,
		ProtoContractContext = SerializationContext.Internal)]
	public class WebPageTestQueueOld : BaseVersionedDataAutoMember, IEquatable<WebPageTestQueueOld>
	{
		#region ConstantDeclarations

		/// <summary>
		/// Write, Read and Randomize only touch the day-to-interval map when Version is above 1,
		/// which this value meets.
		/// </summary>
		public const byte CurrentVersionValue = 2;

		public const string ClassName = "WebPageTestQueueOld";

		#endregion

		#region Serialization Keys

		private const byte ByteKeyQueuedTests = 1;

		private const byte ByteKeyRunningTests = 2;

        private const byte ByteKeySyntheticLocationId = 3;

        /// <summary>
        /// Used both on the member attribute and as the single key of the byte dictionary written
        /// by WriteSaasTestRunsDictionary, where ReadSaasTestRunsFromJsonReaderDictionary looks it
        /// up again.
        /// </summary>
        private const byte CustomByteKeySaasRunIntervals = 4;

		#endregion

		#region Randomize parameter keys

		public const string RandomizeHasSaasRunIntervalsKey = "WebPageTestQueueOld.HasDictionaryDayToSaasTestRunIntervals";

		private static readonly RandomizeParameter RandomizeHasSaasRunIntervals = TrueBooleanRandomizeParameter.Instance;

		public const string RandomizeSaasRunIntervalKey = "WebPageTestQueueOld.RadomizeSaasRunInterval";

		/// <summary>
		/// Supplies the hour offset that Randomize subtracts from now, bounded by the 1 and 3 given
		/// here.
		/// </summary>
		private static readonly RandomizeParameter RadomizeSaasRunInterval = new RandomizeParameter(
			RandomizeSaasRunIntervalKey, 1, 3);

		#endregion

        [CPMember(Key = ByteKeySyntheticLocationId)]
        public int SyntheticLocationId { get; set; }

		/// <summary>
		/// Generic randomization is turned off here; the Randomize override fills this map, and
		/// Write adds it as the trailing JSON block.
		/// </summary>
		[CPMember(
			CustomByteKeySaasRunIntervals, 
			DoRandomize = false, 
			UsageFlags = CPMemberAttribute.Usage.Randomize)]
		public Dictionary<DateTime, HashSet<string>> DictionaryDayToSaasTestRunIntervals { get; set; }

		/// <value>The running tests.</value>
		[CPMember(
			Key = ByteKeyRunningTests, 
			RndHasValuePercentage = 100)]
		[AutoMember(
			RndName = "$Value", 
			RndHasValuePercentage = 100)]
		public Dictionary<string, WebPageTestRunData> RunningTests { get; set; } 

		/// <value>The queued tests.</value>
		public HashSet<string> QueuedTests { get; set; }

        /// <value>The test data.</value>
        [CPMember(
			Key = ByteKeyQueuedTests, 
			RndHasValuePercentage = 100)]
		[AutoMember(
			RndName = "$Value", 
			RndHasValuePercentage = 100)]
		public List<WebPageTestRunData> TestData
		{
            get => WebPageTests;
            set
            {
                // A null assignment is ignored, so the previous list and both indexes stay as they
                // were.
                if (value != null)
                {
                    lock (_lockQueue)
                    {
                        // The list is kept by reference, so items added to it later are not
                        // reflected in QueuedTests or the SaaS index.
                        WebPageTests = value;
                        var count = value.Count;
                        // Both indexes are rebuilt from scratch, so keys from a previous list are
                        // dropped; duplicate TestKeys collapse into one entry.
                        QueuedTests = new HashSet<string>();
                        DictionarySaasTestId2TestKeys = new Dictionary<long, HashSet<string>>();
                        for (var i = 0; i < count; i++)
                        {
                            QueuedTests.Add(value[i].TestKey);
                            if (value[i].SaasTestId.HasValue)
                            {
                                // AddSaasTestToDictionary locks _lockQueue again; C# locks are
                                // reentrant on the same thread, so this nested call does not
                                // block.
                                AddSaasTestToDictionary(
                                    value[i].SaasTestId.Value, 
                                    value[i].TestKey);
                            }
                        }
                    }
                }
            }
        }

        /// <value>The test data.</value>
        private List<WebPageTestRunData> WebPageTests { get; set; }

	    /// <value>The <see cref="T:System.Collections.Generic.Dictionary`2"/>.</value>
		public Dictionary<long, HashSet<string>> DictionarySaasTestId2TestKeys { get; set; }

	    /// <summary>
	    /// Guards WebPageTests, QueuedTests and DictionarySaasTestId2TestKeys during rebuilds and
	    /// additions.
	    /// </summary>
	    private readonly object _lockQueue = new object();

#region Properties

		public override byte CurrentVersion => CurrentVersionValue;

#endregion

		/// <summary>
		/// QueuedTests is not created here and stays null until TestData is assigned a non-null
		/// list.
		/// </summary>
		public WebPageTestQueueOld()
		{
			DictionarySaasTestId2TestKeys = new Dictionary<long, HashSet<string>>();
			DictionaryDayToSaasTestRunIntervals = new Dictionary<DateTime, HashSet<string>>();
			WebPageTests = new List<WebPageTestRunData>();
			RunningTests = new Dictionary<string, WebPageTestRunData>();
        }

		public bool Equals(WebPageTestQueueOld other)
		{
			return ObjectUtility.AutoMemberEquals(this, other);
		}

		public override void Write(BinaryWriter writer)
		{
			SerializationLinker<WebPageTestQueueOld>.SerializeByteKeys(writer, this);
			// The JSON block follows the byte-key data in the stream, so Read must parse the byte
			// keys before it reads this block.
			if (Version > 1)
			{
				WriteSaasTestRunsDictionary(writer);
			}
		}

		/// <param name="reader">The reader.</param>
		public override void Read(BinaryReader reader)
		{
			var queue = this;
			SerializationLinker<WebPageTestQueueOld>.DeserializeByteKeys(reader, ref queue);
			if (Version > 1)
			{
				ReadSaasTestRunsFromJsonReaderDictionary(reader);
			}
		}

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			if (Version > 1)
			{
				// Cleared first so that repeated randomization replaces earlier intervals instead
				// of adding to them.
				DictionaryDayToSaasTestRunIntervals.Clear();
				if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSaasRunIntervals))
				{
					var now = DateTime.UtcNow;
					foreach (var tr in RunningTests.Values)
					{
						var randomInt = RandomizeUtility.RandomInt(parameters, RadomizeSaasRunInterval);
						// Every interval goes under today's date, whatever its hour offset, so the
						// map ends with at most one day entry.
						var day = now.Date;
						if (!DictionaryDayToSaasTestRunIntervals.TryGetValue(day, out var hashSet))
						{
							hashSet = new HashSet<string>();
							DictionaryDayToSaasTestRunIntervals[day] = hashSet;
						}

						// Builds a one-hour span ending randomInt-1 hours before now; with now at
						// 14:30 and randomInt 2, it gives 12:30 to 13:30, both in the
						// yyyyMMdd_HH_mm_ss format and joined by a dash.
						var key = DateTimeUtility.GetString(
							          now.AddHours(-randomInt), 
							          DateTimeUtility.Format.yyyyMMdd_HH_mm_ss) +
						          "-" +
						          DateTimeUtility.GetString(
							          now.AddHours(-randomInt + 1), DateTimeUtility.Format.yyyyMMdd_HH_mm_ss);

						hashSet.Add(key);
					}
				}
			}
		}

        /// <summary>
        /// Creates the key set for a test id on first use and returns false when that test key was
        /// already recorded for the id.
        /// </summary>
        public bool AddSaasTestToDictionary(long testId, string testKey)
        {
            lock (_lockQueue)
            {
                if (!DictionarySaasTestId2TestKeys.TryGetValue(testId, out var hashSet))
                {
                    hashSet = new HashSet<string>();
                    DictionarySaasTestId2TestKeys[testId] = hashSet;
                }
                return hashSet.Add(testKey);
            }
        }

        /// <summary>
        /// Turns each day key into a formatted string mapped to an array of interval strings, then
        /// wraps the result in a one-entry byte dictionary under CustomByteKeySaasRunIntervals.
        /// </summary>
        private void WriteSaasTestRunsDictionary(BinaryWriter writer)
		{
			var keysObjs = new Dictionary<string, JsonObject>(
				DictionaryDayToSaasTestRunIntervals.Count);

			foreach (var kvp in DictionaryDayToSaasTestRunIntervals)
			{
				var key = DateTimeUtility.GetString(kvp.Key, DateTimeUtility.Format.yyyyMMdd_HH_mm_ss);
				IList<JsonObject> intervalList =
					new List<JsonObject>(kvp.Value.Count);
				foreach (var interval in kvp.Value)
				{
					intervalList.Add(new JsonObject(interval));
				}

				keysObjs[key] = new JsonObject(intervalList);
			}

			var dic = new Dictionary<byte, JsonObject>(1);
            dic[CustomByteKeySaasRunIntervals] = new JsonObject(keysObjs);

			var dicObj = (BaseVersionedData)new JsonObject(dic);
			// The wrapper's Version is set explicitly before writing and does not depend on this
			// object's own Version.
			dicObj.Version = 4;
			dicObj.Write(writer);
		}

		/// <summary>
		/// Always clears the map first, so an unexpected JSON shape leaves it empty rather than
		/// holding stale entries.
		/// </summary>
		private void ReadSaasTestRunsFromJsonReaderDictionary(BinaryReader reader)
		{
			DictionaryDayToSaasTestRunIntervals.Clear();

			var jsonObj = new JsonObject();
			jsonObj.Read(reader);

			if (!jsonObj.IsByteDictionary)
			{
				return;
			}

			var keysObj = jsonObj.ByteDictionaryObject[CustomByteKeySaasRunIntervals];
			if (keysObj == null || !keysObj.IsDictionary)
			{
				return;
			}

			var keyObjDictionary = keysObj.DictionaryObject;
			var keys = keyObjDictionary.Keys;
			foreach (var stringKey in keys)
			{
				var intervalObj = keyObjDictionary[stringKey];

				var date = DateTimeUtility.ConvertStringToDateTimeUtc(stringKey);
				// Day keys that convert to DateTime.MinValue or earlier, and values that are not
				// arrays, are skipped without error.
				if (date > DateTime.MinValue && intervalObj.IsArray)
				{
					var dicValue = new HashSet<string>(intervalObj.Count);
					foreach (var interval in intervalObj.ArrayObject)
					{
						dicValue.Add(interval.StringObject);
					}
					DictionaryDayToSaasTestRunIntervals[date] = dicValue;
				}
			}
		}
	}
}
