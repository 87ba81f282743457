/*
 * Wraps the two optional cache snapshots of a HAR entry, one taken before the request and one
 * after. Write emits only the snapshots that are set, under the beforeRequest and afterRequest
 * keys. Read clears both and then loads whichever keys are present, so a missing key leaves that
 * side null. Equals compares both sides, and Randomize decides each side separately with a boolean
 * parameter before building a random HarCache for it.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Har {
    public class HarCacheContainer : IEquatable<HarCacheContainer>, IJsonReaderWriter, IRandomize {
        public const            string              RandomizeHasAfterRequestKey           = "HarCacheContainer.HasAfterRequest";
        public const            string              RandomizeHasBeforeRequestKey          = "HarCacheContainer.HasBeforeRequest";
        internal const          string              JsonParentKeyCache                    = "cache";
        internal const          string              JsonKeyAfterRequest                   = "afterRequest";
        internal const          string              JsonKeyBeforeRequest                  = "beforeRequest";
        /// <summary>
        /// Boolean parameters that decide whether Randomize creates each snapshot, and callers can
        /// override them through the matching public keys.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeHasAfterRequest              = new BooleanRandomizeParameter(RandomizeHasAfterRequestKey);
        private static readonly RandomizeParameter  RandomizeHasBeforeRequest             = new BooleanRandomizeParameter(RandomizeHasBeforeRequestKey);
        private                 HarCache            _afterRequest;
        private                 HarCache            _beforeRequest;

        public HarCache AfterRequest {
            get { return _afterRequest; }
            set { _afterRequest = value; }
        }

        public HarCache BeforeRequest {
            get { return _beforeRequest; }
            set { _beforeRequest = value; }
        }

        public HarCacheContainer() { }

        public HarCacheContainer(HarCache beforeRequest, HarCache afterRequest) {
            _beforeRequest = beforeRequest;
            _afterRequest  = afterRequest;
        }

        public void Write(out JsonObject writer) {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(5);
            // The writer wraps the dictionary before the entries are added to it.
            writer = new JsonObject(dictionary);

            JsonObject keyValue;
            // A null snapshot is left out of the JSON entirely rather than written as a JSON null.
            if (null != _beforeRequest) {
                _beforeRequest.Write(out keyValue);
                dictionary[JsonKeyBeforeRequest] = keyValue;
            }
            if (null != _afterRequest) {
                _afterRequest.Write(out keyValue);
                dictionary[JsonKeyAfterRequest] = keyValue;
            }
        }

        public void Read(JsonObject reader) {
            // Clearing first makes sure a key that is absent from the input gives null, not a
            // value left from an earlier read.
            Clear();
            JsonObject keyValue;
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (null != dictionary) {
                // The field is passed by ref so the helper can create the HarCache and assign it
                // when the field is null.
                if (dictionary.TryGetValue(JsonKeyAfterRequest, out keyValue))  JsonObject.ConvertJsonObjectToObject(keyValue, ref _afterRequest);
                if (dictionary.TryGetValue(JsonKeyBeforeRequest, out keyValue)) JsonObject.ConvertJsonObjectToObject(keyValue, ref _beforeRequest);
            }
        }

        public bool Equals(HarCacheContainer other) {
            // Both sides must match, and the comparison goes through ObjectUtility.Equals, which
            // takes the two references, either of which may be null.
            bool equals = ObjectUtility.Equals(_beforeRequest, other._beforeRequest) && ObjectUtility.Equals(_afterRequest, other._afterRequest);
            return equals;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Clear();
            // Each side is decided on its own, so a result can have both snapshots, one of them,
            // or neither.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasAfterRequest)) _afterRequest = RandomizeUtility.RandomizeObject<HarCache>(parameters);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasBeforeRequest)) _beforeRequest = RandomizeUtility.RandomizeObject<HarCache>(parameters);
        }

        public void Clear() {
            _afterRequest = null;
            _beforeRequest = null;
        }
    }
}
