/*
 * Models alert outcomes in a HAR result: HarAlertResult carries an alert id, a triggered flag, a
 * page-failure flag and a triggering step index, and HarAlertResultContainer keeps an ordered list
 * of them. Each result writes to and reads from a JsonObject dictionary under fixed keys, while
 * the container goes through the JsonObject list helpers. Randomize fills either type with random
 * values. Equals compares field by field for a result and element by element in order for the
 * container.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
    public class HarAlertResult:IEquatable<HarAlertResult>,IJsonReaderWriter,IRandomize
    {
        internal const string JsonKeyAlertId = "alertId";
        internal const string JsonKeyIsTriggered = "isTriggered";
        internal const string JsonKeyTreatAsPageFailure = "treatAsPageFailure";
        /// <summary>
        /// The stored key is triggeredTransactionStepIndex, not the property name.
        /// </summary>
        internal const string JsonKeyTriggeredStepIndex = "triggeredTransactionStepIndex";

        public const string RandomizeAlertIdKey = "HarAlertError.AlertId";
        public const string RandomizeTriggeredStepIndexKey = "HarAlertError.TriggeredStepIndex";


        /// <summary>
        /// Default ranges handed to RandomizeUtility.RandomInt together with the caller's
        /// parameters, under these keys.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAlertId = new RandomizeParameter(RandomizeAlertIdKey, 0, 999);
        private static readonly RandomizeParameter RandomizeTriggeredStepIndex = new RandomizeParameter(RandomizeTriggeredStepIndexKey, 0, 30);

        private int _alertId;
        public int AlertId
        {
            get { return _alertId; }
        }

        private bool _treatAsPageFailure;
        private bool _isTriggered;
        private int _triggeredStepIndex;


        public bool IsTriggered
        {
            get { return _isTriggered; }
        }
        public bool TreatAsPageFailure
        {
            get { return _treatAsPageFailure; }
        }
        public int TriggeredStepIndex
        {
            get { return _triggeredStepIndex; }
        }

        /// <summary>
        /// Holds the last JsonObject given to Read; Clear does not reset it.
        /// </summary>
        private JsonObject _jsonReader;
        public JsonObject JsonReader
        {
            get { return _jsonReader; }
        }



        public HarAlertResult() { }

        public HarAlertResult(int alertId, bool treatAsPageFailure, bool isTriggered, int triggeredStepIndex)
        {
            _alertId = alertId;
            _treatAsPageFailure = treatAsPageFailure;
            _isTriggered = isTriggered;
            _triggeredStepIndex = triggeredStepIndex;
        }

        /// <summary>
        /// All four values must match; other must not be null, since its properties are read
        /// directly.
        /// </summary>
        public bool Equals(HarAlertResult other)
        {
            var ret = (AlertId == other.AlertId &&
                       TreatAsPageFailure == other.TreatAsPageFailure &&
                       IsTriggered == other.IsTriggered &&
                       TriggeredStepIndex == other.TriggeredStepIndex);

            return ret;
        }

        /// <summary>
        /// All four keys are always written; the ints widen to long to build JSON integer objects.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var dict = new Dictionary<string, JsonObject>(4);
            dict[JsonKeyAlertId] = new JsonObject((long)AlertId);
            dict[JsonKeyTreatAsPageFailure] = new JsonObject(TreatAsPageFailure);
            dict[JsonKeyIsTriggered] = new JsonObject(IsTriggered);
            dict[JsonKeyTriggeredStepIndex] = new JsonObject((long)TriggeredStepIndex);

            writer = new JsonObject(dict);
        }

        public void Read(JsonObject reader)
        {
            // Clearing first means a missing key, a value of the wrong JSON type, or a reader that
            // is not a dictionary leaves that field at 0 or false.
            Clear();
            _jsonReader = reader;
            JsonObject jsonObject;

            var readerDict = reader.DictionaryObject;
            if (null != readerDict)
            {
                if (readerDict.TryGetValue(JsonKeyAlertId, out jsonObject) && jsonObject.IsInteger)
                {
                    // The long is narrowed to int, so values outside int range do not come back
                    // unchanged.
                    _alertId = (int)jsonObject.IntegerObject;
                }
                if (readerDict.TryGetValue(JsonKeyTreatAsPageFailure, out jsonObject) && jsonObject.IsBoolean)
                {
                    _treatAsPageFailure = jsonObject.BooleanObject;
                }
                if (readerDict.TryGetValue(JsonKeyIsTriggered, out jsonObject) && jsonObject.IsBoolean)
                {
                    _isTriggered = jsonObject.BooleanObject;
                }
                if (readerDict.TryGetValue(JsonKeyTriggeredStepIndex, out jsonObject) && jsonObject.IsInteger)
                {
                    _triggeredStepIndex = (int) jsonObject.IntegerObject;
                }
            }
        }

        public void Clear()
        {
            _alertId = 0;
            _treatAsPageFailure = false;
            _isTriggered = false;
            _triggeredStepIndex = 0;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            _alertId = RandomizeUtility.RandomInt(parameters, RandomizeAlertId);
            _treatAsPageFailure = RandomizeUtility.RandomBoolean(50);
            _isTriggered = RandomizeUtility.RandomBoolean(50);
            // A triggered result always gets step index 0; only untriggered results get a random
            // index, 0 to 30 by default.
            _triggeredStepIndex = (_isTriggered ? 0 : RandomizeUtility.RandomInt(parameters, RandomizeTriggeredStepIndex));
        }
    }

    /// <summary>
    /// Keeps HarAlertResult items in insertion order; Data returns the live list, so changes
    /// through it alter the container.
    /// </summary>
    public class HarAlertResultContainer : IEquatable<HarAlertResultContainer>, IJsonReaderWriter, IRandomize
    {
        internal const string JsonParentkeyAlertResults = "alertResults";
        public const string RandomizeCountKey = "HarAlertResultContainer.Count";
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 50);

        /// <summary>
        /// Initialized empty so Count, Data and Equals work before any Read or Randomize.
        /// </summary>
        private List<HarAlertResult> _alertResults = new List<HarAlertResult>();

        public int Count
        {
            get { return _alertResults.Count; }
        }

        public IList<HarAlertResult> Data
        {
            get { return _alertResults; }
        }

        public HarAlertResult this[int index]
        {
            get { return _alertResults[index]; }
        }

        public void Write(out JsonObject writer)
        {
            writer = JsonObject.ConvertListToJsonObject(_alertResults);
        }

        public void Read(JsonObject reader)
        {
            JsonObject.ConvertJsonObjectToList(reader, ref _alertResults);
        }

        /// <summary>
        /// Counts are compared first; two empty containers are equal, and otherwise elements are
        /// compared pairwise until the first mismatch.
        /// </summary>
        public bool Equals(HarAlertResultContainer other)
        {
            var ret = Count.Equals(other.Count);
            var count = Count;
            if (ret && 0 < count)
            {
                for (int i = 0; i < count; i++)
                {
                    ret = _alertResults[i].Equals(other._alertResults[i]);
                    if (!ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            // Count defaults to 1 through 50; the list is filled only when the count is positive,
            // so zero leaves it empty after Clear.
            var randCount = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            if (0 < randCount)
            {
                RandomizeUtility.RandomizeList(ref _alertResults, randCount, true);
            }
            
        }

        public void Clear()
        {
            _alertResults.Clear();
        }
    }
}
