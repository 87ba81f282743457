/*
 * Holds the content block of a HAR response: the decompressed size, the bytes saved by compression
 * and a text encoding, layered on the MIME type and text kept by the base class. Each override
 * calls the base first and then handles its own three fields, so JSON reading, writing, equality,
 * randomizing and clearing cover both layers. Reading accepts short or full key names, while
 * writing emits only the full names.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
    public class HarResponseContent : HarMimeTypeTextData, IEquatable<HarResponseContent>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
    {
        public const string RandomizeEncodingKey = "HarResponseContent.Encoding";
        public const string RandomizeSizeKey = "HarResponseContent.Size";
        public const string RandomizeCompressionKey = "HarResponseContent.Compression";

        internal const string JsonParentKeyContent = "content";
        internal const string JsonParentKeyContentAbbreviated = "co";
        internal const string JsonKeyEncoding = "encoding";
        internal const string JsonKeySize = "size";
        internal const string JsonKeySizeAbbreviated = "sz";
        internal const string JsonKeyCompression = "compression";
        internal const string JsonKeyCompressionAbbreviated = "cm";

        private long _compression;
        private long _size;
        private string _encoding;

        private static readonly RandomizeParameter RandomizeEncoding = new EnglishStringRandomizeParameter(RandomizeEncodingKey, 8, 16);
        private static readonly RandomizeParameter RandomizeSize = new RandomizeParameter(RandomizeSizeKey, 10000, 99999);
        private static readonly RandomizeParameter RandomizeCompression = new EnglishStringRandomizeParameter(RandomizeCompressionKey, 0, 1000);

        public long Compression { get { return _compression; } set { _compression = value; } }
        /// <summary>
        /// Derived as decompressed size minus compression savings, so a size of 5000 with
        /// compression 1200 gives 3800.
        /// </summary>
        public long ContentBytes { get { return (int)(_size - _compression); } }
        public long ContentBytesDecompressed { get { return _size; } }
        public string Encoding { get { return _encoding; } set { _encoding = value; } }
        public long Size { get { return _size; } set { _size = value; } }

        public HarResponseContent() { }

        public HarResponseContent(HarResponseContent copyFrom)
         : base(copyFrom)
        {
            _compression = copyFrom._compression;
            _encoding = copyFrom._encoding;
            _size = copyFrom._size;
        }

        public HarResponseContent(int size, int compression, string mimeType, string text, string encoding)
            : base(mimeType, text)
        {
            _size = size;
            _compression = compression;

            Encoding = encoding;
        }

        /// <summary>
        /// Relies on the base Write to create writer with a dictionary object, since this method
        /// only adds keys to that dictionary. Size is always written, compression only when
        /// positive and encoding only when non-empty, so a zero compression or empty encoding
        /// leaves its key out entirely.
        /// </summary>
        public override void Write(out JsonObject writer)
        {
            base.Write(out writer);

            IDictionary<string, JsonObject> dict = writer.DictionaryObject;
            dict[JsonKeySize] = new JsonObject(_size);

            if (0 < _compression)
                dict[JsonKeyCompression] = new JsonObject(_compression);

            if (!string.IsNullOrEmpty(_encoding))
                dict[JsonKeyEncoding] = new JsonObject(_encoding);
        }

        /// <summary>
        /// Abbreviated keys are tried before full ones, so when both sz and size are present the
        /// abbreviated value wins; encoding has no short form. Nothing here resets the three
        /// fields, so any whose keys are absent keep the value they had before the call.
        /// </summary>
        public override void Read(JsonObject reader)
        {
            base.Read(reader);

            JsonObject value;

            IDictionary<string, JsonObject> dict = reader.DictionaryObject;
            if (null != dict)
            {
                if (dict.TryGetValue(JsonKeySizeAbbreviated, out value) || dict.TryGetValue(JsonKeySize, out value))
                    _size = value.IntegerObject;

                if (dict.TryGetValue(JsonKeyCompressionAbbreviated, out value) || dict.TryGetValue(JsonKeyCompression, out value))
                    _compression = value.IntegerObject;

                if (dict.TryGetValue(JsonKeyEncoding, out value))
                    Encoding = value.StringObject;
            }
        }

        /// <summary>
        /// Compares both layers; the encoding uses ordinal string equality, so two null encodings
        /// match but null and empty do not.
        /// </summary>
        public bool Equals(HarResponseContent other)
        {
            bool result = base.Equals(other) && _size.Equals(other._size) && string.Equals(_encoding, other._encoding) &&
                _compression.Equals(other._compression);

            return result;
        }

        /// <summary>
        /// Lets the base randomize its own fields first, then draws size, compression and encoding
        /// through RandomizeUtility from the caller's parameters together with this class's static
        /// default parameters.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            _size = RandomizeUtility.RandomLong(parameters, RandomizeSize);
            _compression = RandomizeUtility.RandomLong(parameters, RandomizeCompression);

            Encoding = RandomizeUtility.RandomString(parameters, RandomizeEncoding);
        }

        public override void Clear()
        {
            base.Clear();

            _size = 0;
            _compression = 0;
            _encoding = null;
        }
    }
}
