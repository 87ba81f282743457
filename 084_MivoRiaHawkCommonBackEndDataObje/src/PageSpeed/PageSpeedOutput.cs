/*
 * Holds the scored result of one page-speed analysis: an optional total score and an ordered list
 * of rule result containers. The base data, the score and the list travel together through the
 * binary form, a three-element JSON array, the copy constructor and Equals, so a field added to
 * one must be added to the others. Randomize builds test instances from named parameters and sorts
 * the list. GetMonitorContent and the Info methods render the data as text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Globalization;
using System.Text;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Exceptions;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;


namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    [Serializable]
    [DataContract]
    public class PageSpeedOutput : BaseVersionedData, ICloneable, IEquatable<PageSpeedOutput>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName    = "PageSpeedOutput";

        public const string RandomizeVersionKey = "PageSpeedOutput.Version";
        public const string RandomizeHasTotalScoreKey = "PageSpeedOutput.HasTotalScore";
        public const string RandomizeTotalScoreKey = "PageSpeedOutput.TotalScore";
        public const string RandomizeCountResultContainersKey = "PageSpeedOutput.CountResultContainers";

        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        static readonly RandomizeParameter RandomizeHasTotalScore = new RandomizeParameter(RandomizeHasTotalScoreKey, 1, 1, 1, 1, 0);
        static readonly RandomizeParameter RandomizeTotalScore = new RandomizeParameter(RandomizeTotalScoreKey, 0, 100);
        static readonly RandomizeParameter RandomizeCountResultContainers = new RandomizeParameter(RandomizeCountResultContainersKey, 1, 19);

        /// <summary>
        /// The JSON form is a fixed array holding the version, the score (or JSON null) and the
        /// container list.
        /// </summary>
        const int JsonSizeV1 = 3;

        #region Private Members
        /// <summary>
        /// Add refuses entries beyond 255, which keeps CountResultContainers exact, since it casts
        /// the count to byte.
        /// </summary>
        private List<PageSpeedResultContainer> _listResultContainers = new List<PageSpeedResultContainer>(64);
        private byte? _totalScore;
        private int _spanMSec = 0;
        #endregion

        #region Public Properties
        public byte CountResultContainers { get { return (byte) _listResultContainers.Count; } }

        public int JsonSize { get { return JsonSizeV1; } }

        /// <summary>
        /// Holds timing only: it is excluded from the data contract, the binary and JSON forms,
        /// Equals and the copy constructor, and is read only by GetTotalScoreInfo.
        /// </summary>
        [IgnoreDataMember]
        public int SpanMSec { get { return (_spanMSec); } set { _spanMSec = value; } }

        [DataMember]
        public byte? TotalScore { get { return (_totalScore); } set { _totalScore = value; } }

        [DataMember]
        public List<PageSpeedResultContainer> ListResultContainers { get { return (_listResultContainers); } set { _listResultContainers = value; } }

        public override byte CurrentVersion { get { return (CurrentVersionValue); } }
        #endregion

        #region Constructor(s)
        public PageSpeedOutput()
            : base()
        { }

        /// <summary>
        /// Builds a new container from each source container instead of sharing them; the capacity
        /// is at least 1 even for an empty source.
        /// </summary>
        public PageSpeedOutput(PageSpeedOutput copyFrom)
            : base(copyFrom)
        {
            _totalScore = copyFrom._totalScore;
            _listResultContainers = new List<PageSpeedResultContainer>(Math.Max(1, copyFrom._listResultContainers.Count));
            foreach (PageSpeedResultContainer resultContainer in copyFrom._listResultContainers)
            {
                _listResultContainers.Add(new PageSpeedResultContainer(resultContainer));
            }
        }
        #endregion

        #region Version Access
        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }
        #endregion

        #region ICloneable Implementation
        public object Clone()
        {
            return (new PageSpeedOutput(this));
        }
        #endregion

        #region IEquatable<PageSpeedOutput> Implementation
        /// <summary>
        /// Compares the base data, the score and the count, then the containers pairwise by
        /// position, so two outputs with the same containers in a different order are unequal
        /// unless both were sorted.
        /// </summary>
        public bool Equals(PageSpeedOutput other)
        {
            bool result = base.Equals(other)
                && ObjectUtility.Equals(_totalScore, other._totalScore)
                && CountResultContainers.Equals(other.CountResultContainers);

            byte countResultsContainers = CountResultContainers;
            if (result && 0 < countResultsContainers)
            {
                for (byte ndxResultsContainers = 0; ndxResultsContainers < countResultsContainers; ndxResultsContainers++)
                {
                    result = _listResultContainers[ndxResultsContainers].Equals(other._listResultContainers[ndxResultsContainers]);
                    if (!result)
                        break;
                }
            }
            return result;
        }
        #endregion

        #region IBinaryReaderWriter Implementation
        /// <summary>
        /// The field order here must match Read: base data, nullable score, the container
        /// collection, then an end-of-record marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.WriteNullable(_totalScore);
            writer.WriteCollection1(_listResultContainers);
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Produces [version, score or null, containers]; for example, version 1 with score 87
        /// writes 1, then 87, then the converted list.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> listObjects = new List<JsonObject>(JsonSize);
            listObjects.Add(new JsonObject((long) Version));
            if (_totalScore.HasValue)
                listObjects.Add(new JsonObject((long) _totalScore.Value));
            else
                listObjects.Add(JsonObject.Null);
            listObjects.Add(JsonObject.ConvertListToJsonObject(_listResultContainers));

            writer = new JsonObject(listObjects);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            reader.ReadNullable(out _totalScore);
            reader.ReadList1(ref _listResultContainers);
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Reads the layout that Write(out JsonObject) produces, position by position; any
        /// non-integer in the score slot, such as JSON null, reads back as no score.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> arrayObject = reader.ArrayObject;
            int ndx = 0;

            base.Version = (byte) arrayObject[ndx++].IntegerObject;
            JsonObject totalScore = arrayObject[ndx++];
            if (totalScore.IsInteger)
                _totalScore = (byte) totalScore.IntegerObject;
            else
                _totalScore = null;
            JsonObject.ConvertJsonObjectToList(arrayObject[ndx++], ref _listResultContainers);
        }
        #endregion

        #region IRandomize Implementation
        /// <summary>
        /// Draws the version, whether a score exists, the score and the container count using the
        /// given parameters and the static RandomizeParameter entries. It then sorts the list so
        /// the list has a defined order.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTotalScore))
                _totalScore = RandomizeUtility.RandomByte(parameters, RandomizeTotalScore);
            else
                _totalScore = null;

            RandomizeUtility.RandomizeList(ref _listResultContainers, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountResultContainers), true);
            if (_listResultContainers != null)
                _listResultContainers.Sort();
        }
        #endregion

        #region IMonitorContent<MonitorFormat> Implementation
        /// <summary>
        /// Renders an HTML key/value table with the score info, the rule count and the rendered
        /// rule list.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();

            htmlWriter.TableKeyValueRecord("Total-Score", this.GetTotalScoreInfo());
            htmlWriter.TableKeyValueRecord("Count-Rules", _listResultContainers.Count);
            htmlWriter.TableKeyValueRecord("Rules", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listResultContainers, -1));

            return (htmlWriter.ToString());
        }
        #endregion

        #region IBinaryField Implementation
        /// <summary>
        /// Checks the base version, then the list's versions through BinaryFileUtility.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            BinaryFileUtility.ValidateListVersion(_listResultContainers);
        }
        #endregion

        #region PageSpeedOutput Methods
        /// <summary>
        /// Formats the score, or "NA" when there is none, followed by the span timing text from
        /// BaseWaterfallMetric.
        /// </summary>
        public string GetTotalScoreInfo()
        {
            return (string.Format(CultureInfo.InvariantCulture, "{0} - span={1:f3}",
                (_totalScore.HasValue ? _totalScore.Value.ToString(CultureInfo.InvariantCulture) : "NA"),
                BaseWaterfallMetric.GetTimingString(_spanMSec, true, true)));
        }

        /// <summary>
        /// Numbers the containers from 01 in two digits and separates them with CRLF, with none at
        /// the end; two containers give "01:  A", CRLF, "02:  B".
        /// </summary>
        public string GetRuleScoresInfo()
        {
            StringBuilder sb = new StringBuilder();
            int countRuleResults = _listResultContainers.Count;
            for (int ndx = 0; ndx < countRuleResults; ndx++)
            {
                if (0 < ndx)
                    sb.Append("\r\n");
                sb.AppendFormat(CultureInfo.InvariantCulture,
                    "{0:d2}:  {1}", ndx + 1, _listResultContainers[ndx].ToString());
            }
            return (sb.ToString());
        }

        /// <summary>
        /// Resets the score and the containers but leaves the version and SpanMSec unchanged.
        /// </summary>
        public void Clear()
        {
            _totalScore = null;
            _listResultContainers.Clear();
        }

        /// <summary>
        /// Returns false for null or when the list already holds 255 containers; with 255 entries,
        /// the next container is refused.
        /// </summary>
        public bool Add(PageSpeedResultContainer resultContainer)
        {
            bool result = false;
            if (resultContainer != null)
            {
                result = (byte.MaxValue > _listResultContainers.Count);
                if (result)
                    _listResultContainers.Add(resultContainer);
            }
            return (result);
        }

        /// <summary>
        /// Uses the containers' default comparison; Equals depends on the order this produces.
        /// </summary>
        public void Sort()
        {
            _listResultContainers.Sort();
        }
        #endregion
    }
}
