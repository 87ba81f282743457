/*
 * Holds an ordered list of alert results and passes JSON reading and writing of that list to the
 * JsonObject list helpers. Equals compares the lists element by element in order, and Randomize
 * fills the list with between 1 and 50 random alerts unless the parameters override the count.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Har {
    public class HarAlertResultContainer : IEquatable<HarAlertResultContainer>, IJsonReaderWriter, IRandomize {
        public const            string                  RandomizeCountKey   = "HarAlertResultContainer.Count";
        internal const          string                  JsonParentkeyAlertResults = "alertResults";
        private static readonly RandomizeParameter      RandomizeCount      = new RandomizeParameter(RandomizeCountKey, 1, 50);
        /// <summary>
        /// The list is passed by ref to the JSON and randomize helpers, so those calls can fill or
        /// replace it.
        /// </summary>
        private                 List<HarAlertResult>    _alertResults       = new List<HarAlertResult>();

        public int Count {
            get { return _alertResults.Count; }
        }

        /// <summary>
        /// Returns the live list, so changes made through it also change Count, the indexer, Write
        /// and Equals.
        /// </summary>
        public IList<HarAlertResult> Data {
            get { return _alertResults; }
        }

        public HarAlertResult this[int index] {
            get { return _alertResults[index]; }
        }

        public void Write(out JsonObject writer) {
            writer = JsonObject.ConvertListToJsonObject(_alertResults);
        }

        public void Read(JsonObject reader) {
            JsonObject.ConvertJsonObjectToList(reader, ref _alertResults);
        }

        public bool Equals(HarAlertResultContainer other) {
            // Lists of different length are unequal without comparing any elements.
            bool    equals  = Count.Equals(other.Count);
            int count = Count;
            if (equals && 0 < count) {
                for (int i = 0; i < count; i++) {
                    // Compares by position, so the same alerts in a different order are unequal.
                    equals = _alertResults[i].Equals(other._alertResults[i]);
                    if (false == equals) { break; }
                }
            }
            return equals;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Clear();
            int count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            // The count is tested because a parameters override can set a range that includes zero
            // or negative values.
            if (0 < count) RandomizeUtility.RandomizeList(ref _alertResults, count, true);
        }

        public void Clear() { _alertResults.Clear(); }
    }
}
