/*
 * Holds one cookie name and value as versioned data that can be read and written as a binary
 * stream, as a positional JSON array, or as HTML table cells for monitoring. The binary form
 * writes the base fields first and then the key and value strings. The JSON form is an array of
 * version, key and value. JSON reading assigns through the property setters, which pass each value
 * to ConfigParameter.SetMember with a maximum length; binary reading fills the fields directly.
 * Randomize fills the version, key and value from a parameter dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.Calculations;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [CPDataContract(59)]
    [DataContract]
    [KnownType(typeof (SyntheticNodeCookieMetric))]
    public class SyntheticNodeCookieMetricFlyweight : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeCookieMetricFlyweight>, IJsonReaderWriterInherited, IKey, IRandomize
    {
        #region Constructors

        public SyntheticNodeCookieMetricFlyweight()
        {
        }

        /// <summary>
        /// Assigns through the properties, so both strings go through SetMember with their length
        /// limits.
        /// </summary>
        public SyntheticNodeCookieMetricFlyweight(
            string key,
            string value)
        {
            CookieKey = key;
            CookieValue = value;
        }

        /// <summary>
        /// Copies the base state and then the raw fields, without going through the setters; Clone
        /// relies on this.
        /// </summary>
        public SyntheticNodeCookieMetricFlyweight(
            SyntheticNodeCookieMetricFlyweight copyFrom)
            : base(copyFrom)
        {
            _cookieKey = copyFrom._cookieKey;
            _cookieValue = copyFrom._cookieValue;
        }

        #endregion

        #region Parameter

        public const byte
            CurrentVersionValue = 1;

        #region Randomize

        /// <summary>
        /// Each name is used to build the matching RandomizeParameter, and the key and value names
        /// are also passed to SetMember by the setters.
        /// </summary>
        public const string
            RandomizeVersionKey = "SyntheticNodeCookieMetricFlyweight.Version",
            RandomizeCookieKeyKey = "SyntheticNodeCookieMetricFlyweight.CookieKey",
            RandomizeCookieValueKey = "SyntheticNodeCookieMetricFlyweight.CookieValue";

        /// <summary>
        /// The version default is CurrentVersionValue; the key is generated in camel case and the
        /// value in lower case, each with the bounds 8 and 24.
        /// </summary>
        private static readonly RandomizeParameter
            RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue),
            RandomizeCookieKey =
                new EnglishStringRandomizeParameter(RandomizeCookieKeyKey, RandomizeStringCase.Camel, 8, 24),
            RandomizeCookieValue =
                new EnglishStringRandomizeParameter(RandomizeCookieValueKey, RandomizeStringCase.Lower, 8, 24);

        #endregion

        #region JSON

        /// <summary>
        /// Matches the three array entries that Write produces: version, key and value.
        /// </summary>
        private const int
            JsonSizeV1 = 3;

        private const string
            JsonKeyCookieKey = "K",
            JsonKeyCookieValue = "CV";

        #endregion

        #region Bytes

        private const byte
            ByteKeyCookieKey = 1,
            ByteKeyCookieValue = 2;

        #endregion

        #region Member Max

        /// <summary>
        /// Each limit goes both to the CPMember attribute and to SetMember in the matching setter.
        /// </summary>
        private const int
            KeyMaxLength = 64,
            ValueMaxLength = 255;

        #endregion

        #endregion

        #region Fields

        private string
            _cookieKey;

        private string
            _cookieValue;

        #endregion

        #region Attributes

        [CPMember(ByteKeyCookieKey, JsonKey = JsonKeyCookieKey, Max = KeyMaxLength)]
        [DataMember]
        public string CookieKey
        {
            get { return _cookieKey; }
            set { ConfigParameter.SetMember(ref _cookieKey, value, KeyMaxLength, RandomizeCookieKeyKey); }
        }

        [CPMember(ByteKeyCookieValue, JsonKey = JsonKeyCookieValue, Max = ValueMaxLength)]
        [DataMember]
        public string CookieValue
        {
            get { return _cookieValue; }
            set { ConfigParameter.SetMember(ref _cookieValue, value, ValueMaxLength, RandomizeCookieValueKey); }
        }

        public int CountBytes
        {
            // Computed again on every call from the current key and value.
            get { return Formulas.CookieByteCount(_cookieKey, _cookieValue); }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public object Key
        {
            get { return _cookieKey; }
        }

        /// <summary>
        /// Virtual, so a derived type can declare a longer array; it sets the list capacity in
        /// Write and the size check in Read.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get { return JsonSizeV1; }
        }

        #endregion

        #region Methods

        public static IDictionary<string, RandomizeParameter>
            GetVersionParameters(
            byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The key and value use different var-string routines, and Read must use the same
            // pairing in the same order, after the base fields.
            BinaryFileUtility.WriteVarString1(writer, _cookieKey);
            BinaryFileUtility.WriteVarString2(writer, _cookieValue);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Fills the fields directly, so the setters' SetMember handling does not run here.
            BinaryFileUtility.ReadVarString1(reader, ref _cookieKey);
            BinaryFileUtility.ReadVarString2(reader, ref _cookieValue);
        }

        public virtual void Write(out JsonObject writer)
        {
            List<JsonObject>
                aWriter = new List<JsonObject>(JsonSize);

            // The order here fixes the positions: 0 is the version, 1 the key and 2 the value.
            aWriter.Add(new JsonObject((long) Version));
            aWriter.Add(new JsonObject(_cookieKey));
            aWriter.Add(new JsonObject(_cookieValue));

            writer = new JsonObject(aWriter);
        }

        public void Read(JsonObject reader)
        {
            int
                index = 0;

            Read(reader, ref index);
        }

        /// <summary>
        /// The index moves past each element it consumes, so starting at 0 it ends at 3. A derived
        /// override can continue reading from that point.
        /// </summary>
        public virtual void Read(JsonObject reader, ref int index)
        {
            reader.ValidateArray(JsonSize);
            IList<JsonObject>
                array = reader.ArrayObject;

            // The stored integer is cast down to a byte.
            Version = (byte) array[index++].IntegerObject;
            CookieKey = array[index++].StringObject;
            CookieValue = array[index++].StringObject;
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter
                writer = new HtmlWriter();

            // Opens the table and the header row, but no table end is written, so header output
            // has to come before the content rows.
            writer.Table().Tr();

            GetMonitorHeaderFields(writer);

            writer.TrEnd();

            return writer.ToString();
        }

        public virtual void GetMonitorHeaderFields(HtmlWriter writer)
        {
            writer
                .Th("Key", "left")
                .Th("Value", "left");
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter
                writer = new HtmlWriter();

            writer.Tr();
            GetMonitorContentFields(writer);
            writer.TrEnd();

            return writer.ToString();
        }

        public virtual void GetMonitorContentFields(HtmlWriter writer)
        {
            // A null value is shown as a non-breaking space entity, which keeps the cell from
            // being empty; the key is passed as it is.
            writer
                .Td(_cookieKey)
                .Td(_cookieValue ?? "&nbsp;");
        }

        public virtual object Clone()
        {
            return new SyntheticNodeCookieMetricFlyweight(this);
        }

        public bool Equals(SyntheticNodeCookieMetricFlyweight other)
        {
            // The static String.Equals compares ordinally and counts two nulls as equal.
            bool
                pass = base.Equals(other)
                       && String.Equals(_cookieKey, other._cookieKey)
                       && String.Equals(_cookieValue, other._cookieValue);

            return pass;
        }

        public virtual void Randomize(
            IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn as well, so a randomized object may carry a version other than
            // CurrentVersionValue.
            Version =
                RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            CookieKey =
                RandomizeUtility.RandomString(parameters, RandomizeCookieKey);

            CookieValue =
                RandomizeUtility.RandomString(parameters, RandomizeCookieValue);
        }

        #endregion
    }
}
