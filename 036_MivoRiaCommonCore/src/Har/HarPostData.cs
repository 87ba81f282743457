/*
 * Adds a container of parameters to the MIME type and text handled by HarMimeTypeTextData. Each
 * override runs the base step first and then the same step on that container.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Har
{
    public class HarPostData : HarMimeTypeTextData, IEquatable<HarPostData>, IJsonReaderWriter
    {
        #region json keys

        internal const string JsonParentKeyPostData = "postData";
        internal const string JsonKeyParams = "params";

        #endregion

        #region data

        private HarPostDataParameterContainer _parameters = new();

        #endregion

        #region properties

        public HarPostDataParameterContainer Parameters
        {
            get => _parameters;
            set => _parameters = value;
        }

        #endregion

        public HarPostData() { }

        /// <summary>
        /// The parameter container is rebuilt through its own copy constructor, so the new object
        /// does not share that container instance with copyFrom.
        /// </summary>
        public HarPostData(HarPostData copyFrom) : base(copyFrom)
        {
            _parameters = new HarPostDataParameterContainer(copyFrom._parameters);
        }

        public HarPostData(string mimeType,
                           string text,
                           HarPostDataParameterContainer parameters) : base(mimeType, text)
        {
            // A null argument keeps the empty container from the field initializer, so this
            // constructor never leaves _parameters null.
            if (parameters != null) _parameters = parameters;
        }

        public override void Write(out JsonObject writer)
        {
            base.Write(out writer);
            var dictionary = writer.DictionaryObject;
            // An empty container writes no params key at all; this step relies on base.Write
            // leaving a non-null DictionaryObject in writer.
            if (0 < _parameters.Count)
            {
                _parameters.Write(out var childWriter);
                dictionary[JsonKeyParams] = childWriter;
            }
        }

        public override void Read(JsonObject reader)
        {
            base.Read(reader);
            JsonObject childReader = null;
            // Only the long key params is looked up, with no short form; when it is missing, this
            // method leaves _parameters as it was.
            if (reader.DictionaryObject?.TryGetValue(JsonKeyParams, out childReader) ?? false)
            {
                _parameters.Read(childReader);
            }
        }

        public bool Equals(HarPostData other)
        {
            var result = base.Equals(other) && ObjectUtility.Equals(_parameters, other._parameters);
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            _parameters.Randomize(parameters);
        }

        public override void Clear()
        {
            base.Clear();
            _parameters.Clear();
        }
    }
}
