/*
 * Holds the outcome of one alert for a HAR record: the alert id, whether it fired, whether it
 * counts as a page failure, and the transaction step index where it fired. Write turns the four
 * values into a JSON dictionary and Read loads them back from one. Read and Randomize both call
 * Clear first, so any value they do not set stays at its default. Equals compares all four values,
 * and Randomize fills them for tests using named parameters that callers can override.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Har {
    public class HarAlertResult : IEquatable<HarAlertResult>, IJsonReaderWriter, IRandomize {
        /// <summary>
        /// Callers can override the random alert id range by putting this key in the parameters
        /// dictionary passed to Randomize.
        /// </summary>
        public const string                 RandomizeAlertIdKey       = "HarAlertError.AlertId";
        public const string                 RandomizeTriggeredStepIndexKey = "HarAlertError.TriggeredStepIndex";
        internal const string               JsonKeyAlertId            = "alertId";
        internal const string               JsonKeyIsTriggered        = "isTriggered";
        internal const string               JsonKeyTreatAsPageFailure = "treatAsPageFailure";
        internal const string               JsonKeyTriggeredStepIndex = "triggeredTransactionStepIndex";
        /// <summary>
        /// The default alert id range used when the parameters dictionary does not override it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAlertId = new RandomizeParameter(RandomizeAlertIdKey, 0, 999);
        private static readonly RandomizeParameter RandomizeTriggeredStepIndex = new RandomizeParameter(RandomizeTriggeredStepIndexKey, 0, 30);
        private                 int                 _alertId;
        private                 bool                _treatAsPageFailure;
        private                 bool                _isTriggered;
        private                 int                 _triggeredStepIndex;
        /// <summary>
        /// Set to the last object passed to Read.
        /// </summary>
        private                 JsonObject          _jsonReader;

        public int AlertId {
            get { return _alertId; }
        }

        public bool IsTriggered {
            get { return _isTriggered; }
        }

        public bool TreatAsPageFailure {
            get { return _treatAsPageFailure; }
        }

        public int TriggeredStepIndex {
            get { return _triggeredStepIndex; }
        }

        public HarAlertResult() {
        }

        public HarAlertResult(int alertId, bool treatAsPageFailure, bool isTriggered, int triggeredStepIndex) {
            _alertId = alertId;
            _treatAsPageFailure = treatAsPageFailure;
            _isTriggered = isTriggered;
            _triggeredStepIndex = triggeredStepIndex;
        }
        public bool Equals(HarAlertResult other) {
            // Value equality over all four fields, in the same set of fields that Write and Read
            // handle.
            bool equals = AlertId == other.AlertId && TreatAsPageFailure == other.TreatAsPageFailure && IsTriggered == other.IsTriggered && TriggeredStepIndex == other.TriggeredStepIndex;
            return equals;
        }

        public void Write(out JsonObject writer) {
            // The capacity of 4 matches the four keys written below.
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(4);
            // The ints are widened to long for the JSON integer value, and Read narrows them back
            // with an int cast.
            dictionary[JsonKeyAlertId] = new JsonObject((long) AlertId);
            dictionary[JsonKeyTreatAsPageFailure] = new JsonObject(TreatAsPageFailure);
            dictionary[JsonKeyIsTriggered] = new JsonObject(IsTriggered);
            dictionary[JsonKeyTriggeredStepIndex] = new JsonObject((long) TriggeredStepIndex);
            writer = new JsonObject(dictionary);
        }

        public void Read(JsonObject reader) {
            // Clearing first means a missing key, or a key whose value has the wrong JSON type,
            // leaves that field at 0 or false instead of keeping an earlier value.
            Clear();
            _jsonReader = reader;
            JsonObject jsonObject;
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            // If the reader is not a JSON dictionary, nothing is loaded and the object stays
            // cleared.
            if (null != dictionary) {
                if (dictionary.TryGetValue(JsonKeyAlertId, out jsonObject) && jsonObject.IsInteger) _alertId = (int) jsonObject.IntegerObject;
                if (dictionary.TryGetValue(JsonKeyTreatAsPageFailure, out jsonObject) && jsonObject.IsBoolean) _treatAsPageFailure = jsonObject.BooleanObject;
                if (dictionary.TryGetValue(JsonKeyIsTriggered, out jsonObject) && jsonObject.IsBoolean) _isTriggered = jsonObject.BooleanObject;
                if (dictionary.TryGetValue(JsonKeyTriggeredStepIndex, out jsonObject) && jsonObject.IsInteger) _triggeredStepIndex = (int) jsonObject.IntegerObject;
            }
        }

        public void Clear() {
            _alertId = 0;
            _treatAsPageFailure = false;
            _isTriggered = false;
            _triggeredStepIndex = 0;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Clear();
            // The parameters dictionary can replace the default 0 to 999 range through
            // RandomizeAlertIdKey.
            _alertId = RandomizeUtility.RandomInt(parameters, RandomizeAlertId);
            // Each flag is an independent coin flip with a 50 percent chance.
            _treatAsPageFailure = RandomizeUtility.RandomBoolean(50);
            _isTriggered = RandomizeUtility.RandomBoolean(50);
            _triggeredStepIndex = _isTriggered ? 0 : RandomizeUtility.RandomInt(parameters, RandomizeTriggeredStepIndex);
        }
    }
}
