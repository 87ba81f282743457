/*
 * Holds the outcome of analysing one image: its type, URL, file name, size before and after
 * optimization, and an optional compression level. OptimizedSize also serves as a status, where 0
 * marks an original image and -1 a failed optimization, and IsOptimizationNecessary combines both
 * cases with the size comparison. Persistence runs through a short-key JSON dictionary in Write
 * and Read. The BSON overrides and ToJsonObject/FromJsonObject reuse that dictionary after the
 * base class handles its own part. Randomize fills every serialized field from the static
 * parameter definitions, and Clone, Equals and the monitor HTML cover the same six fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class SonicImageAnalysisResult : BaseVersionedData, ICloneable, IEquatable<SonicImageAnalysisResult>, IRandomize
    {
        /// <summary>
        /// Can be negative: InitialSize 1000 and OptimizedSize 600 give 400, but OptimizedSize 1200
        /// gives -200. The sentinel values 0 and -1 also flow into this difference unchanged.
        /// </summary>
        public int Savings => InitialSize - OptimizedSize;
        public bool IsOriginalImage => OptimizedSize == 0;
        public bool IsOptimizationFailed => OptimizedSize == -1;

        /// <summary>
        /// Reports CurrentVersionValue, the same constant GetVersionParameters passes to
        /// RandomizeUtility.
        /// </summary>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        #region Public Properties

        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SonicImageAnalysisResult";

        /// <summary>
        /// Each key names one of the static RandomizeParameter definitions in the IRandomize region
        /// below.
        /// </summary>
        public const string RandomizeCompressionLevelKey = "SonicImageAnalysisResult.CompressionLevel";
        public const string RandomizeFilenameKey = "SonicImageAnalysisResult.Filename";
        public const string RandomizeHasCompressionLevelKey = "SonicImageAnalysisResult.HasCompressionLevel";
        public const string RandomizeImageTypeKey = "SonicImageAnalysisResult.ImageType";
        public const string RandomizeInitialSizeKey = "SonicImageAnalysisResult.InitialSize";
        public const string RandomizeOptimizedSizeKey = "SonicImageAnalysisResult.OptimizedSize";
        public const string RandomizeVersionKey = "SonicImageAnalysisResult.Version";
        public const string RandomizeUrlKey = "SonicImageAnalysisResult.Url";

        // v1 properties
        [DataMember]
        public int? CompressionLevel
        {
            get { return _compressionLevel; }
            set { _compressionLevel = value; }
        }

        [DataMember]
        public string FileName
        {
            get { return _filename; }
            // Goes through ConfigParameter.SetMember with a 2048 limit and the TrimEmptyToNull
            // option rather than a plain assignment. Read, the copy constructor and Randomize all
            // assign through this property, so they share that handling.
            set { ConfigParameter.SetMember(ref _filename, value, 2048, "ImageAnalysisResult.FileName", ConfigParameter.SetMemberOptions.TrimEmptyToNull); }
        }

        [DataMember]
        public PageSpeedImageType ImageType
        {
            get { return _imageType; }
            set { _imageType = value; }
        }

        [DataMember]
        public int InitialSize
        {
            get { return _initialSize; }
            set { _initialSize = value; }
        }

        [DataMember]
        public int OptimizedSize
        {
            get { return _optimizedSize; }
            set { _optimizedSize = value; }
        }

        [DataMember]
        public string Url
        {
            get { return _url; }
            set { ConfigParameter.SetMember(ref _url, value, 2048, "ImageAnalysisResult.Url", ConfigParameter.SetMemberOptions.TrimEmptyToNull); }
        }

        /// <summary>
        /// Has no DataMember attribute and is left out of Write and Equals, so its bytes live only
        /// on this in-memory instance.
        /// </summary>
        public byte[] TemporaryImageToSave { get { return _temporaryImageToSave; } set { _temporaryImageToSave = value; } }

        #endregion

        #region Constructors

        public SonicImageAnalysisResult()
        {
        }

        public SonicImageAnalysisResult(
            PageSpeedImageType imageType,
            string url,
            int initialSize,
            int optimizedSize,
            int? compressionLevel)
        {
            _imageType = imageType;
            // Only Url goes through its property setter here, so it gets the SetMember handling;
            // the numeric fields are stored as given.
            Url = url;
            _initialSize = initialSize;
            _optimizedSize = optimizedSize;
            _compressionLevel = compressionLevel;
        }

        public SonicImageAnalysisResult(SonicImageAnalysisResult copyFrom)
        {
            // The copied strings pass through the setters again, so they are re-trimmed and
            // re-checked rather than assigned raw.
            FileName = copyFrom._filename;
            _imageType = copyFrom._imageType;
            Url = copyFrom._url;
            _initialSize = copyFrom._initialSize;
            _optimizedSize = copyFrom._optimizedSize;
            _compressionLevel = copyFrom._compressionLevel;
        }
        #endregion

        #region Public Members

        #region Interfaces

        #region JSON Serialization
        /// <summary>
        /// Read looks values up by these same keys, so renaming one stops data written under the
        /// old key from being read back.
        /// </summary>
        public const string JsonCompressionLevelKey = "CL";
        public const string JsonFilenameKey = "FN";
        public const string JsonImageTypeKey = "IT";
        public const string JsonInitialSizeKey = "IS";
        public const string JsonOptimizedSizeKey = "OS";
        public const string JsonUrlKey = "U";
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonCompressionLevelKey, _compressionLevel)
                .AddEntry(JsonFilenameKey, _filename)
                .AddEntry(JsonImageTypeKey, (int)_imageType)
                .AddEntry(JsonInitialSizeKey, _initialSize)
                .AddEntry(JsonOptimizedSizeKey, _optimizedSize)
                .AddEntry(JsonUrlKey, _url);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var d = new JsonDeserializer(reader);
            _compressionLevel = d.GetIntNullable(JsonCompressionLevelKey);
            FileName = d.GetString(JsonFilenameKey);
            _imageType = (PageSpeedImageType)d.GetByte(JsonImageTypeKey);
            _initialSize = d.GetInt(JsonInitialSizeKey);
            _optimizedSize = d.GetInt(JsonOptimizedSizeKey);
            Url = d.GetString(JsonUrlKey);
        }
        #endregion

        #region BSON Serialization
        public override void Write(BinaryWriter w)
        {
            // The base version data must come first, and Read consumes the stream in the same
            // order: base part, then the JSON dictionary.
            base.Write(w);
            JsonObject.WriteBson(this, w, true, 4);
        }
        public override void Read(BinaryReader r)
        {
            base.Read(r);
            JsonObject.ReadBson(this, r, true);
        }
        #endregion
        #endregion

        #region ICloneable Members
        public Object Clone()
        {
            // Copies the six serialized fields through the copy constructor.
            return new SonicImageAnalysisResult(this);
        }
        #endregion

        #region IEquatable<SonicImageAnalysisResult> Members
        public bool Equals(SonicImageAnalysisResult other)
        {
            // Compares the base data and the six serialized fields, with culture-invariant
            // comparison of url and filename. Two results that differ only in TemporaryImageToSave
            // count as equal.
            return base.Equals(other)
                   && Equals(_compressionLevel, other._compressionLevel)
                   && _initialSize == other._initialSize
                   && _optimizedSize == other._optimizedSize
                   && _imageType == other._imageType
                   && string.Equals(_url, other._url, StringComparison.InvariantCulture)
                   && string.Equals(_filename, other._filename, StringComparison.InvariantCulture);
        }
        #endregion

        #region IRandomize
        /// <summary>
        /// When the HasCompressionLevel flag comes up true, the compression level is drawn from the
        /// 1 to 100 range.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCompressionLevel = new RandomizeParameter(SonicImageAnalysisResult.RandomizeCompressionLevelKey, 1, 100);
        private static readonly RandomizeParameter RandomizeFilename = new EnglishStringRandomizeParameter(SonicImageAnalysisResult.RandomizeFilenameKey, RandomizeStringCase.LowerAndUpper, 8, 24);
        private static readonly RandomizeParameter RandomizeHasCompressionLevel = new BooleanRandomizeParameter(SonicImageAnalysisResult.RandomizeHasCompressionLevelKey);
        /// <summary>
        /// The image type is limited to the four listed enum values, widened to long.
        /// </summary>
        private static readonly RandomizeParameter RandomizeImageType = new RandomizeParameter(SonicImageAnalysisResult.RandomizeImageTypeKey, (long) PageSpeedImageType.Gif,(long) PageSpeedImageType.Jpeg,(long) PageSpeedImageType.Png,(long) PageSpeedImageType.Other);
        private static readonly RandomizeParameter RandomizeInitialSize = new RandomizeParameter(SonicImageAnalysisResult.RandomizeInitialSizeKey, 1, 50000);
        /// <summary>
        /// Drawn independently of InitialSize, so a random OptimizedSize can exceed it;
        /// IsOptimizationNecessary then returns false.
        /// </summary>
        private static readonly RandomizeParameter RandomizeOptimizedSize = new RandomizeParameter(SonicImageAnalysisResult.RandomizeOptimizedSizeKey, 1, 50000);
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(SonicImageAnalysisResult.RandomizeVersionKey, 1);
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(SonicImageAnalysisResult.RandomizeUrlKey, RandomizeStringCase.LowerAndUpper, 8, 24);
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // When the flag is false, _compressionLevel keeps whatever it held, which is null on a
            // freshly constructed instance.
            if (RandomizeUtility.RandomBoolean(RandomizeHasCompressionLevel))
            {
                _compressionLevel = RandomizeUtility.RandomInt(parameters, RandomizeCompressionLevel);
            }
            FileName = RandomizeUtility.RandomString(parameters, RandomizeFilename);
            _imageType = (PageSpeedImageType)RandomizeUtility.RandomInt(parameters, RandomizeImageType);
            _initialSize = RandomizeUtility.RandomInt(parameters, RandomizeInitialSize);
            _optimizedSize = RandomizeUtility.RandomInt(parameters, RandomizeOptimizedSize);
            Url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
        }
        #endregion

        #region MIF Serializable
        /// <summary>
        /// The header columns must match the order of the cells GetMonitorContent emits per row.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter h = new HtmlWriter();
            h.Table().Tr()
                .Th("Version")
                .Th("Compression-Level")
                .Th("Filename")
                .Th("Image-Type")
                .Th("Initial-Size")
                .Th("Optimized-Size")
                .Th("Url")
                .TrEnd();
            return h.ToString();

        }

        /// <summary>
        /// Emits one row; the nullable compression level is rendered through
        /// SonicData.GetNullableIntFieldHtmlValue instead of being passed directly.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter h = new HtmlWriter();
            h.Tr()
                .Td(Version)
                .Td(SonicData.GetNullableIntFieldHtmlValue(_compressionLevel))
                .Td(_filename)
                .Td(_imageType)
                .Td(_initialSize)
                .Td(_optimizedSize)
                .Td(_url)
                .TrEnd();
            return h.ToString();
        }

        #endregion
        #endregion

        #region Internal Members

        /// <summary>
        /// Excludes both sentinels before comparing. InitialSize 1000 with OptimizedSize 600 gives
        /// true; OptimizedSize 0, -1 or 1200 gives false.
        /// </summary>
        public bool IsOptimizationNecessary()
        {
            return !IsOriginalImage && !IsOptimizationFailed && OptimizedSize < InitialSize;
        }

        internal JsonObject ToJsonObject()
        {
            var d = new Dictionary<string, JsonObject>();
            Write(d);
            return new JsonObject(d);
        }

        /// <summary>
        /// Overwrites this instance's fields from the dictionary and returns the same instance, so
        /// it can be chained after a constructor.
        /// </summary>
        internal SonicImageAnalysisResult FromJsonObject(JsonObject j)
        {
            Read(j.DictionaryObject);
            return this;
        }

        #endregion

        #region Internal and Private

        #region Members

        private int? _compressionLevel;
        private string _filename;
        private PageSpeedImageType _imageType;
        private int _initialSize;
        private int _optimizedSize;
        private string _url;
        private byte[] _temporaryImageToSave;

        #endregion

        #endregion

        /// <summary>
        /// Delegates to RandomizeUtility with this class's CurrentVersionValue and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
    }
}
