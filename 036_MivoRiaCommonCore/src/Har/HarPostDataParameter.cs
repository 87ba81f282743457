/*
 * Extends the name/value pair from HarNameValueData with an optional file name and content type.
 * Every override runs the base step first and then handles the two extra strings. Write omits null
 * or empty strings, and Read sets a string only when its key is present.
 */
using System;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
    public class HarPostDataParameter : HarNameValueData, IEquatable<HarPostDataParameter>
    {
        #region randomizer keys

        public const string RandomizeFileNameKey = "HarPostParameter.FileName";
        public const string RandomizeContentTypeKey = "HarPostParameter.Value";

        #endregion

        #region randomizer parameters

        /// <summary>
        /// Built with the matching key constants; the content type parameter gets no string case
        /// argument, unlike the file name one.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFileName =
            new EnglishStringRandomizeParameter(RandomizeFileNameKey, RandomizeStringCase.Any, 8, 32);

        private static readonly RandomizeParameter RandomizeContentType =
            new EnglishStringRandomizeParameter(RandomizeContentTypeKey, 8, 32);

        #endregion

        #region json keys

        internal const string JsonKeyFileName = "fileName";
        internal const string JsonKeyContentType = "contentType";

        #endregion

        #region data

        private string _fileName;
        private string _contentType;

        #endregion

        #region properties

        public string FileName
        {
            get => _fileName;
            set => _fileName = value;
        }

        public string ContentType
        {
            get => _contentType;
            set => _contentType = value;
        }

        #endregion

        public HarPostDataParameter() { }

        /// <summary>
        /// Strings are immutable, so copying the references gives an independent copy of both
        /// values.
        /// </summary>
        public HarPostDataParameter(HarPostDataParameter copyFrom) : base(copyFrom)
        {
            _contentType = copyFrom._contentType;
            _fileName = copyFrom._fileName;
        }

        public HarPostDataParameter(string name,
                                    string value,
                                    string fileName,
                                    string contentType) : base(name, value)
        {
            FileName = fileName;
            ContentType = contentType;
        }

        public override void Write(out JsonObject writer)
        {
            base.Write(out writer);
            var dictionary = writer.DictionaryObject;
            // If the base produced no dictionary, a new one replaces writer so the two strings
            // have somewhere to go; any non-dictionary value the base wrote is dropped.
            if (dictionary == null)
            {
                dictionary = new System.Collections.Generic.Dictionary<string, JsonObject>();
                writer = new JsonObject(dictionary);
            }
            // An empty string is skipped just like null, so an empty file name is not written and
            // its key is missing when the JSON is read back.
            if (!string.IsNullOrEmpty(_fileName)) dictionary[JsonKeyFileName] = new JsonObject(_fileName);
            if (!string.IsNullOrEmpty(_contentType))
                dictionary[JsonKeyContentType] = new JsonObject(_contentType);
        }

        public override void Read(JsonObject reader)
        {
            base.Read(reader);
            JsonObject childReader;
            var dictionary = reader.DictionaryObject;
            if (dictionary != null)
            {
                // This method does not reset the two strings first, so a missing key leaves the
                // current value in place.
                if (dictionary.TryGetValue(JsonKeyFileName, out childReader)) FileName = childReader.StringObject;
                if (dictionary.TryGetValue(JsonKeyContentType, out childReader))
                    ContentType = childReader.StringObject;
            }
        }

        public bool Equals(HarPostDataParameter other)
        {
            // string.Equals is ordinal and case-sensitive, and treats null and an empty string as
            // different.
            var result = base.Equals(other)
                         && string.Equals(_fileName, other._fileName)
                         && string.Equals(_contentType, other._contentType);
            return result;
        }

        public override void Randomize(System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // Both strings are drawn every time, with no presence draw like the one HarPageTimings
            // uses.
            FileName = RandomizeUtility.RandomString(parameters, RandomizeFileName);
            ContentType = RandomizeUtility.RandomString(parameters, RandomizeContentType);
        }

        public override void Clear()
        {
            base.Clear();
            _fileName = null;
            _contentType = null;
        }
    }
}
