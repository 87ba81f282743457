/*
 * Holds one analysis result: an optional total score, an ordered list of per-rule result
 * containers, and a timing span that is shown by GetTotalScoreInfo but is not carried by Write,
 * Read, the copy constructor or Equals. The score and containers travel three ways. Binary
 * Write/Read follow the base record. JSON Write/Read use a three-slot array. Randomize fills them
 * with test data. Cloning, equality and version checks all descend into the containers, so each
 * container's own implementation and the list order shape the outcome. Add caps the list at 255
 * entries, which fits the byte-sized CountResultContainers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
	/// <summary>
	/// DataContract exposes TotalScore and ListResultContainers as data members; SpanMSec is marked
	/// IgnoreDataMember and stays out.
	/// </summary>
	[Serializable]
	[DataContract]
	public class PageSpeedOutput : BaseVersionedData, ICloneable, IEquatable<PageSpeedOutput>, IJsonReaderWriter, IRandomize
	{
		#region C O N S T A N T S        Section

		/// <summary>
		/// Returned by CurrentVersion and passed to RandomizeUtility.GetVersionParameters as the
		/// current version.
		/// </summary>
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "PageSpeedOutput";

		/// <summary>
		/// Each key is ClassName plus a suffix, e.g. "PageSpeedOutput.TotalScore", and is the key
		/// of the matching RandomizeParameter below.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeHasTotalScoreKey = ClassName + ".HasTotalScore";
		public const string RandomizeTotalScoreKey = ClassName + ".TotalScore";
		public const string RandomizeCountResultContainersKey = ClassName + ".CountResultContainers";

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeHasTotalScore = new RandomizeParameter(RandomizeHasTotalScoreKey, 1, 1, 1, 1, 0);
		private static readonly RandomizeParameter RandomizeTotalScore = new RandomizeParameter(RandomizeTotalScoreKey, 0, 100);
		private static readonly RandomizeParameter RandomizeCountResultContainers = new RandomizeParameter(RandomizeCountResultContainersKey, 1, 19);

		/// <summary>
		/// The JSON form is a fixed three-slot array: version, score or null, container list; Read
		/// passes this size to ValidateArray before indexing.
		/// </summary>
		private const int JsonSizeV1 = 3;

		#endregion

		#region F I E L D        Section

		// Version 01 - options
		private byte? _totalScore;
		// Version 01 - analysis output
		private List<PageSpeedResultContainer> _listResultContainers = new List<PageSpeedResultContainer>(64);

		// Extra - spanMsec
		private int _spanMSec;

		#endregion

		#region P R O P E R T Y        Section

        // Version 01 - count result containers
        public byte CountResultContainers
        {
            // Add keeps lists it fills at 255 entries or fewer, which fits this byte cast.
            get { return (byte) _listResultContainers.Count; }
        }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822")]
		public int JsonSize
		{
			get { return JsonSizeV1; }
		}

		// Version 01 - core
		[IgnoreDataMember]
		public int SpanMSec
		{
			get { return _spanMSec; }
			set { _spanMSec = value; }
		}

		[DataMember]
		public byte? TotalScore
		{
			get { return _totalScore; }
			set { _totalScore = value; }
		}

		[DataMember]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227")]
		public List<PageSpeedResultContainer> ListResultContainers
		{
			get { return _listResultContainers; }
			set { _listResultContainers = value; }
		}

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		#endregion

		#region C O N S T R U C T O R        Section

		public PageSpeedOutput()
			:
			base()
		{
		}

		/// <summary>
		/// Deep copy: each container goes through its own copy constructor, so clone and source
		/// share neither the list nor its entries; capacity is at least 1 even for an empty source.
		/// </summary>
		public PageSpeedOutput(PageSpeedOutput copyFrom)
			:
			base(copyFrom)
		{
			_totalScore = copyFrom._totalScore;
			_listResultContainers = new List<PageSpeedResultContainer>(Math.Max(1, copyFrom._listResultContainers.Count));
			foreach (PageSpeedResultContainer resultContainer in copyFrom._listResultContainers)
			{
				_listResultContainers.Add(new PageSpeedResultContainer(resultContainer));
			}
		}

		#endregion

		#region M E T H O D        Section

		#region PUBLIC        Sub-Section

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#region  Interface-ICloneable        Implementation

		public object Clone()
		{
			return new PageSpeedOutput(this);
		}

		#endregion

		#region  Interface IEquatable<PageSpeedOutput>        Implementation

		/// <summary>
		/// Compares the base data, the score, the count, then the containers pairwise by index,
		/// stopping at the first mismatch; the same containers in a different order are not equal.
		/// </summary>
		public bool Equals(PageSpeedOutput other)
		{
			bool equals = base.Equals(other)
				&& ObjectUtility.Equals(_totalScore, other._totalScore)
				&& CountResultContainers.Equals(other.CountResultContainers);

			byte count = CountResultContainers;
			if (equals && 0 < count)
			{
				for (byte index = 0; index < count; index++)
				{
					equals = _listResultContainers[index].Equals(other._listResultContainers[index]);
					if (!equals)
					{
						break;
					}
				}
			}

			return equals;
		}

		#endregion

		#region  Interface IBinaryReaderWriter        Implementation

		/// <summary>
		/// Layout is base record, nullable score, container collection, end-of-record marker;
		/// Read(BinaryReader) consumes exactly this order, so the two must change together.
		/// </summary>
		public override void Write(System.IO.BinaryWriter writer)
		{
			base.Write(writer);

			BinaryFileUtility.WriteNullable(writer, _totalScore);
			BinaryFileUtility.WriteCollection1<PageSpeedResultContainer>(writer, _listResultContainers);

			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		#endregion

		#region  Interface IJsonReaderWriter        Implementation

		/// <summary>
		/// A missing score is written as JSON null, which Read turns back into a null score.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			List<JsonObject> listFields = new List<JsonObject>(JsonSize);

			// Version 1
			listFields.Add(new JsonObject(Version));
			if (_totalScore.HasValue)
			{
				listFields.Add(new JsonObject(_totalScore.Value));
			}
			else
			{
				listFields.Add(JsonObject.Null);
			}
			listFields.Add(JsonObject.ConvertListToJsonObject(_listResultContainers));

			writer = new JsonObject(listFields);
		}

		#endregion

		public override void Read(System.IO.BinaryReader reader)
		{
			base.Read(reader);

			BinaryFileUtility.ReadNullable(reader, out _totalScore);
			BinaryFileUtility.ReadList1<PageSpeedResultContainer>(reader, ref _listResultContainers);

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Slots are read in the order Write produced them; any non-integer score slot, not only
		/// null, yields a null score.
		/// </summary>
		public void Read(JsonObject reader)
		{
			reader.ValidateArray(JsonSize);
			IList<JsonObject> fields = reader.ArrayObject;

			// Version 1
			int index = 0;
			Version = (byte) fields[index++].IntegerObject;

			JsonObject totalScore = fields[index++];
			if (totalScore.IsInteger)
			{
				_totalScore = (byte) totalScore.IntegerObject;
			}
			else
			{
				_totalScore = null;
			}
			JsonObject.ConvertJsonObjectToList(fields[index++], ref _listResultContainers);
		}

		/// <summary>
		/// Random version, then a score only when the HasTotalScore draw is true, then a list whose
		/// size is drawn from the CountResultContainers parameter.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTotalScore))
			{
				_totalScore = RandomizeUtility.RandomByte(parameters, RandomizeTotalScore);
			}
			else
			{
				_totalScore = null;
			}
			RandomizeUtility.RandomizeList<PageSpeedResultContainer>(ref _listResultContainers, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountResultContainers));
			// The list arrives by ref from RandomizeList, so it is checked before sorting with the
			// containers' default comparer.
			if (null != _listResultContainers)
			{
				_listResultContainers.Sort();
			}
		}

        /// <summary>
        /// Builds an HTML key/value table: the score text, the container count, and the containers
        /// rendered by MonitorQuerySingleton in the requested format.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
			writer.TableKeyValueRecord("Total-Score", GetTotalScoreInfo());
			writer.TableKeyValueRecord("Count-Rules", _listResultContainers.Count);
			writer.TableKeyValueRecord(
                "Rules",
                MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listResultContainers)
            );
			return writer.ToString();
        }

		/// <summary>
		/// Checks this object's version first, then the version of each container.
		/// </summary>
		public override void ValidateVersion()
		{
			base.ValidateVersion();
			BinaryFileUtility.ValidateListVersion(_listResultContainers);
		}

		#endregion

		#region D E B U G        Section

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024")]
		public string GetTotalScoreInfo()
		{
			// Score 87 gives "87 - span=<timing>" and no score gives "NA - span=<timing>", with
			// the timing text from BaseWaterfallMetric.GetTimingString.
			string span = BaseWaterfallMetric.GetTimingString(_spanMSec);
			return string.Format(CultureInfo.InvariantCulture, "{0} - span={1:f3}",
				null != _totalScore ? _totalScore.Value.ToString(CultureInfo.InvariantCulture) : "NA", span);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024")]
		public string GetRuleScoresInfo()
		{
			// One line per container using its ToString, numbered from 1 with two digits and
			// joined by CRLF: two containers give "01:  a\r\n02:  b"; an empty list gives an empty
			// string.
			StringBuilder strb = new StringBuilder();
			int countItem = _listResultContainers.Count;
			for (int index = 0; index < countItem; index++)
			{
				if (0 < index)
				{
					strb.Append("\r\n");
				}
				strb.AppendFormat(CultureInfo.InvariantCulture, "{0:d2}:  {1}", (index + 1), _listResultContainers[index]);
			}
			return strb.ToString();
		}

		#endregion

		#endregion

		#region M E T H O D        Section

		/// <summary>
		/// Empties the list in place, so anyone holding the list sees it cleared; Version and
		/// SpanMSec keep their values.
		/// </summary>
		public void Clear()
		{
			_totalScore = null;
			_listResultContainers.Clear();
		}

		// Version 01 - accumulator
		public bool Add(PageSpeedResultContainer resultContainer)
		{
			// Null is refused; otherwise appends while fewer than 255 are stored, so with 254
			// stored the add succeeds and the next one returns false.
			if (null == resultContainer)
			{
				return false;
			}
			bool success = byte.MaxValue > _listResultContainers.Count;
			if (success)
			{
				_listResultContainers.Add(resultContainer);
			}
			return success;
		}

		public void Sort()
		{
			// Equals is order-sensitive, so sorting both objects lines their containers up by the
			// default comparer before comparing.
			_listResultContainers.Sort();
		}

		#endregion
	}
}
