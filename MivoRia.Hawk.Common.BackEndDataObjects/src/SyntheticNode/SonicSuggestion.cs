/*
 * Describes one performance suggestion: its type, the URL it concerns, and optional size and
 * savings figures that may each be null. The class follows the same versioned-data pattern as the
 * image analysis result. Write and Read map the fields to short JSON keys. The BSON overrides and
 * ToJsonObject/FromJsonObject are built on that mapping. Randomize, Clone, Equals and the monitor
 * HTML all operate on the four fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class SonicSuggestion : BaseVersionedData, ICloneable, IEquatable<SonicSuggestion>, IRandomize
    {
        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        #region Public Properties
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SonicSuggestion";

        public const string RandomizeVersionKey = "SonicSuggestion.Version";
        public const string RandomizeSavingsKey = "SonicSuggestion.Savings";
        public const string RandomizeSizeKey = "SonicSuggestion.Size";
        public const string RandomizeSonicSuggestionTypeKey = "SonicSuggestion.SonicSuggestionType";
        public const string RandomizeUrlKey = "SonicSuggestion.Url";
        public const string RandomizeHasSavingsKey = "SonicSuggestion.HasSavings";
        public const string RandomizeHasSizeKey = "SonicSuggestion.HasSize";

        [DataMember]
        public int? Savings
        {
            get { return _savings; }
            set { _savings = value; }
        }

        [DataMember]
        public int? Size
        {
            get { return _size; }
            set { _size = value; }
        }

        [DataMember]
        public AvailableSonicSuggestions SonicSuggestionType
        {
            get { return _sonicSuggestionType; }
            set { _sonicSuggestionType = value; }
        }

        [DataMember]
        public string Url
        {
            get { return _url; }
            // Limits through SetMember with 2048 and RandomizeUrlKey, but without the
            // TrimEmptyToNull option. Read, the copy constructor and Randomize assign _url
            // directly and bypass this setter.
            set { ConfigParameter.SetMember(ref _url, value, 2048, RandomizeUrlKey); }
        }

        /// <summary>
        /// Builds a new array on each call listing the six suggestion types that Randomize may
        /// pick. Each value is cast to int and then widened to long for RandomizeParameter.
        /// </summary>
        public static long[] GetRandomSonicSuggestionList() {
            return new long[]
            {
                (int) AvailableSonicSuggestions.EnableCompression,
                (int) AvailableSonicSuggestions.LeverageBrowserCaching,
                (int) AvailableSonicSuggestions.MainResourceServerResponseTime,
                (int) AvailableSonicSuggestions.MinifyResources,
                (int) AvailableSonicSuggestions.MinimizeRenderBlockingResources,
                (int) AvailableSonicSuggestions.OptimizeImages
            };
        }
    

        #endregion

        #region Constructors
        public SonicSuggestion()
        {

        }

        public SonicSuggestion(AvailableSonicSuggestions suggestionType, string url, int? size, int? savings)
        {
            // All four values pass through property setters, so only url gets the SetMember
            // handling.
            SonicSuggestionType = suggestionType;
            Size = size;
            Savings = savings;
            Url = url;
        }

        public SonicSuggestion(SonicSuggestion copyFrom)
        {
            // Copies the four backing fields directly, skipping the setters.
            _savings = copyFrom._savings;
            _size = copyFrom._size;
            _sonicSuggestionType = copyFrom._sonicSuggestionType;
            _url = copyFrom._url;
        }

        #endregion

        #region Internal Members
        #region Interfaces

        #region IRandomize
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);
        /// <summary>
        /// Savings and size are each drawn from the 0 to 5000000 range, but only when the matching
        /// Has flag is true.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSavings = new RandomizeParameter(RandomizeSavingsKey, 0, 5000000);
        private static readonly RandomizeParameter RandomizeSize = new RandomizeParameter(RandomizeSizeKey, 0, 5000000);
        /// <summary>
        /// Restricts random types to the list built by GetRandomSonicSuggestionList.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSonicSuggestionType = new RandomizeParameter(RandomizeSonicSuggestionTypeKey, SonicSuggestion.GetRandomSonicSuggestionList());
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.FirstUpper, 8, 24);
        private static readonly RandomizeParameter RandomizeHasSavings = new BooleanRandomizeParameter(RandomizeHasSavingsKey);
        private static readonly RandomizeParameter RandomizeHasSize = new BooleanRandomizeParameter(RandomizeHasSizeKey);

        /// <summary>
        /// Delegates to RandomizeUtility with this class's CurrentVersionValue and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region JSON Serialization
        /// <summary>
        /// Read uses these same keys, so changing one stops previously written data from being read
        /// back.
        /// </summary>
        public const string JsonSavingsKey = "SAV";
        public const string JsonSizeKey = "SZ";
        public const string JsonSonicSuggestionTypeKey = "SST";
        public const string JsonUrlKey = "U";
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonSavingsKey, _savings)
                .AddEntry(JsonSizeKey, _size)
                .AddEntry(JsonSonicSuggestionTypeKey, (int) _sonicSuggestionType)
                .AddEntry(JsonUrlKey, _url);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var d = new JsonDeserializer(reader);
            _savings = d.GetIntNullable(JsonSavingsKey);
            _size = d.GetIntNullable(JsonSizeKey);
            // Read as a long and cast to the enum, while Write stores it as an int.
            _sonicSuggestionType = (AvailableSonicSuggestions)d.GetLong(JsonSonicSuggestionTypeKey);
            // Assigned directly, so a stored URL skips the setter's 2048 handling on the way in.
            _url = d.GetString(JsonUrlKey);
        }
        #endregion

        #region BSON Serialization
        /// <summary>
        /// Reads the base version data before the JSON dictionary, mirroring the order Write uses.
        /// </summary>
        public override void Read(BinaryReader r)
        {
            base.Read(r);
            JsonObject.ReadBson(this, r, true);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            JsonObject.WriteBson(this, w, true, 4);
        }
        #endregion

        #region IRandomize
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // When a flag is false, the field keeps its prior value, which is null on a new
            // instance. This leaves size and savings independently present or absent.
            if (RandomizeUtility.RandomBoolean(RandomizeHasSavings))
            {
                _savings = RandomizeUtility.RandomInt(parameters, RandomizeSavings);
            }
            if (RandomizeUtility.RandomBoolean(RandomizeHasSize))
            {
                _size = RandomizeUtility.RandomInt(parameters, RandomizeSize);
            }
            // The drawn value comes from the suggestion list and is cast back to the enum.
            _sonicSuggestionType = (AvailableSonicSuggestions)RandomizeUtility.RandomInt(parameters, RandomizeSonicSuggestionType);
            _url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
        }
        #endregion

        #region ICloneable
        public Object Clone()
        {
            return new SonicSuggestion(this);
        }
        #endregion

        #region IEquatable<SonicSuggestion>
        public bool Equals(SonicSuggestion o)
        {
            // String == on _url compares ordinally; null sizes or savings are equal only to null.
            return base.Equals(o)
                && _savings == o._savings
                && _size == o._size
                && _sonicSuggestionType == o._sonicSuggestionType
                && _url == o._url;
        }
        #endregion
        #endregion

        #region MIF Serializable
        /// <summary>
        /// The three header columns match the three cells GetMonitorContent emits, in the same
        /// order. The suggestion type has no column.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter h = new HtmlWriter();
            h.Table().Tr()
                .Th("Savings")
                .Th("Size")
                .Th("Url")
                .TrEnd();
            return h.ToString();

        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter h = new HtmlWriter();
            h.Tr()
                .Td(SonicData.GetNullableIntFieldHtmlValue(_savings))
                .Td(SonicData.GetNullableIntFieldHtmlValue(_size))
                .Td(_url)
                .TrEnd();
            return h.ToString();
        }
        #endregion

        internal JsonObject ToJsonObject()
        {
            var d = new Dictionary<string, JsonObject>();
            Write(d);
            return new JsonObject(d);
        }

        /// <summary>
        /// Overwrites this instance from the dictionary and returns it for chaining.
        /// </summary>
        internal SonicSuggestion FromJsonObject(JsonObject j)
        {
            Read(j.DictionaryObject);
            return this;
        }
        #endregion

        private int? _savings;
        private int? _size;
        private AvailableSonicSuggestions _sonicSuggestionType;
        private string _url;
    }
}
