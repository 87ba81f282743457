/*
 * Keeps a count for one URL together with the UTC time of its latest increment. The count and time
 * are driven by IncrementCounter, which the URL constructor calls once. Write and Read store the
 * three fields in a fixed order after the base versioned data. The monitor methods render the
 * record as a key-value table, or as a pivoted header plus one row in HTML, CSV or JSON. Randomize
 * fills every field from caller-supplied parameters looked up by the string keys below, and Key
 * exposes the URL as the record's identity.
 */
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable]
    [DataContract]
    public class GlimpseUnmappedDomain: BaseVersionedData, IKey, IRandomize, ICloneable, IComparable<GlimpseUnmappedDomain>, IEquatable<GlimpseUnmappedDomain>, IMonitorHeaderContentFooterPivoted
    {
        private const string ClassName = "GlimpseUnmappedDomain";

        #region Constants (Static)

        /// <summary>
        /// Returned by CurrentVersion, used as the fixed value of the randomized version, and
        /// passed to RandomizeUtility.GetVersionParameters.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        #region Randomize

        /// <summary>
        /// These keys name entries in the dictionary handed to Randomize; RandomizeUrlKey is also
        /// passed to ConfigParameter.SetMember by the Url setter.
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseUnmappedDomain.Version";

        public const string RandomizeCountKey = "GlimpseUnmappedDomain.Count";
        public const string RandomizeLastUpdateTimeKey = "GlimpseUnmappedDomain.LastUpdateTime";
        public const string RandomizeUrlKey = "GlimpseUnmappedDomain.Url";

        #endregion Randomize

        #endregion Constants (Static)

        #region Variables (Instance)

        private DateTime _lastUpdateTime;
        private int _count;
        private string _url;

        #region Randomize

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Default bounds of 1 and 10 for a randomized count.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount =
            new RandomizeParameter(RandomizeCountKey, 1, 10);

        /// <summary>
        /// Default long bounds of 0 and 100 handed to RandomizeUtility.RandomDateTime for the last
        /// update time.
        /// </summary>
        private static readonly RandomizeParameter RandomizeLastUpdateTime =
            new RandomizeParameter(RandomizeLastUpdateTimeKey, 0L, 100L);

        private static readonly RandomizeParameter RandomizeUrl =
            new EnglishStringRandomizeParameter(RandomizeUrlKey, 1, 10);

        private object _lockObject = new object();
        #endregion Randomize

        #endregion Variables (Instance)

        #region Properties (Instance)

        #region Public

        #region Domain
        public DateTime LastUpdateTime
        {
            get { return _lastUpdateTime; }
            set { _lastUpdateTime = value; }
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }
        public string Url
        {
            get { return _url; }
            set
            {
                // Null is turned into an empty string first, so this setter never hands null to
                // SetMember; the 255 and the key are passed along for SetMember to apply.
                ConfigParameter.SetMember(ref _url, value ?? string.Empty, 255, RandomizeUrlKey);
            }
        }




        #endregion Domain


        #endregion Public

        #endregion Properties (Instance)

    #region IBaseVersionedData

    #region Public

    public override byte CurrentVersion
    {
        get { return CurrentVersionValue; }
    }

    #endregion Public

    #endregion IBaseVersionedData
    #region IKey

    #region Public

    public object Key
    {
        // Only the URL forms the key, so two records for the same URL share a key whatever their
        // counts or times.
        get { return _url; }
    }

    #endregion Public

    #endregion IKey


        #region Constructors

        /// <summary>
        /// Leaves the count at 0, the time at default(DateTime) and the URL null until it is set.
        /// </summary>
        public GlimpseUnmappedDomain()
        {
            
        }

        public GlimpseUnmappedDomain(string url)
        {
            // Runs before the URL is stored, so a new record starts with count 1 and the current
            // UTC time.
            IncrementCounter();
            Url = url;
        }

        /// <summary>
        /// Copies the fields directly, bypassing the Url setter; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public GlimpseUnmappedDomain(GlimpseUnmappedDomain copyFrom)
        {            
            _lastUpdateTime = copyFrom._lastUpdateTime;
            _count = copyFrom._count;
            _url = copyFrom._url;

        }

        #endregion Constructors

        #region Methods (Static)

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                                                                                   IDictionary<string, RandomizeParameter>
                                                                                       parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion Methods (Static)

        #region Methods (Instance)

        #region Public

        public object Clone()
        {
            // Produces a separate instance through the copy constructor.
            return new GlimpseUnmappedDomain(this);
        }


        #region IBinaryReaderWriter

        public override void Write(BinaryWriter writer)
        {
            // Base data comes first, then time, count as Int32, URL, and an end-of-record marker;
            // Read consumes the same sequence, so any change here must be mirrored there.
            base.Write(writer);
            BinaryFileUtility.WriteDateTime(writer, _lastUpdateTime);
            writer.Write(_count);
            BinaryFileUtility.WriteVarString1(writer,_url);
           
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            // Mirrors Write step for step; reading out of order would misalign every later field
            // of the stream.
            base.Read(reader);
            BinaryFileUtility.ReadDateTime(reader, ref _lastUpdateTime);
            _count = reader.ReadInt32();
             BinaryFileUtility.ReadVarString1(reader,ref _url);
            
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion IBinaryReaderWriter

        #region IMonitorContent

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            // Version comes from the base class; the other rows show this record's fields.
            html.TableKeyValueRecord("Version", Version);
            html.TableKeyValueRecord("Url", _url);
            html.TableKeyValueRecord("Count", _count);
            html.TableKeyValueRecord("Last-Update-Time (UTC)", _lastUpdateTime);
            return html.ToString();
        }

        #region IMonitorHeaderPivoted

        /// <summary>
        /// Column order here must match the cells produced by GetMonitorContentPivoted. JSON and
        /// any other format get an empty header, and only the CSV header ends with CRLF.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            switch (format)
            {
                case MonitorFormat.Html:
                    {
                        HtmlWriter html = new HtmlWriter();
                        html.Table().Tr().Th("Url")
                            .Th("Count")
                            .Th("Last-Update-Time (UTC)").TrEnd();

                        return html.ToString();
                    }
                case MonitorFormat.Csv:
                    {
                        return "Url,Count,Last-Update-Time (UTC)\r\n";
                    }
                default:
                    return string.Empty;
            }
        }
        #endregion IMonitorHeaderPivoted

        #region IMonitorContentPivoted

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            // Formatted once in the Sql format for HTML and CSV; the JSON case uses the raw
            // DateTime instead.
            string dateTime = DateTimeUtility.GetString(_lastUpdateTime, DateTimeUtility.Format.Sql);

            switch (format)
            {
                case MonitorFormat.Html:
                    {
                        HtmlWriter html = new HtmlWriter();
                        html.Tr().Td(_url)
                            .Td(_count)
                            .Td(dateTime).TrEnd();
                        return html.ToString();
                    }
                case MonitorFormat.Csv:
                    {
                        // Fields follow the CSV header order, with no line ending after the row.
                        return $"{_url},{_count},{dateTime}";
                    }
                case MonitorFormat.Json:
                    {
                        Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
                        dictionary.Add("Url", new JsonObject(_url) );
                        // The count is widened to long before being wrapped in a JsonObject.
                        dictionary.Add("Count", new JsonObject((long)_count));
                        dictionary.Add("LastUpdateTime", new JsonObject(_lastUpdateTime) );
                        JsonObject json = new JsonObject(dictionary);
                        return json.ToString();
                    }
                default:
                    return string.Empty;
            }
        }

        #endregion IMonitorContentPivoted

        #endregion IMonitorContent

        #region IEquatable

        public bool Equals(GlimpseUnmappedDomain other)
        {
            // The base comparison runs first, and && stops at the first mismatch; static
            // String.Equals treats two null URLs as equal.
            bool equals = base.Equals(other);
            equals = equals && _count.Equals(other._count);
            equals = equals && _lastUpdateTime.Equals(other._lastUpdateTime);
            equals = equals && String.Equals(_url, other._url);
            return equals;

        }
        #endregion IEquatable

        #region IRandomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Each value comes from RandomizeUtility, given the caller's dictionary and the
            // matching static default parameter.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            _lastUpdateTime = RandomizeUtility.RandomDateTime(parameters, RandomizeLastUpdateTime);
            _url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
        }

        #endregion IRandomize

        #region IComparable

        public int CompareTo(GlimpseUnmappedDomain other)
        {
            // Orders by count, then time, then URL; for example, counts 3 and 5 give a negative
            // result whatever the times. The URL step uses string.CompareTo, which compares by the
            // current culture.
            var result=_count.CompareTo(other._count);
            if (result == 0)
            {
                result=_lastUpdateTime.CompareTo(other._lastUpdateTime);
                if(result==0)
                    result=_url.CompareTo(other._url);
            }
            return result;
        }

        #endregion IComparable

        public void IncrementCounter()
        {
            // Stamps the time before incrementing, so a count of 2 becomes 3 with the time set to
            // now. In the default unchecked context, int.MaxValue wraps to int.MinValue.
            _lastUpdateTime = DateTime.UtcNow;
            _count++;

        }

        #endregion Public

        #endregion Methods (Instance)

    }
}
