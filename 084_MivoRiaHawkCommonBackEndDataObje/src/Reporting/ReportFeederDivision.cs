using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Alert;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
#if !DATACONVERTER
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
#endif
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using IgnoreDataMemberAttribute = System.Runtime.Serialization.IgnoreDataMemberAttribute;
using MonitorQuerySingleton = MivoRia.Common.Core.Monitor.MonitorQuerySingleton;
using MonitorUtility = MivoRia.Common.Core.Monitor.MonitorUtility;
using SerializableAttribute = System.SerializableAttribute;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
	[DataContract]
	[Serializable]
	public class ReportFeederDivision : FeederDivision, IEquatable<ReportFeederDivision>
	{
		public const byte CurrentVersionValueReport = 2;
		public const string ClassName = "ReportFeederDivision";
		public const string RandomizeVersionReportKey = ClassName + ".Version";
		public const string RandomizeCountCustomReportDivisionHostsKey = ClassName + ".CountCustomReportDivisionHosts";
		public const string RandomizeHostKey = ClassName + ".Host";

		private static readonly RandomizeParameter RandomizeVersionReport = new RandomizeParameter(RandomizeVersionReportKey, new long[] {CurrentVersionValueReport});
		private static readonly RandomizeParameter RandomizeCountCustomReportDivisionHosts = new RandomizeParameter(RandomizeCountCustomReportDivisionHostsKey, 1, 10);
		private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey, RandomizeStringCase.Lower, 8, 24);

		private Dictionary<string, bool> _dictionaryCustomReportDivisionHosts;
		private List<long> _listTestIds;

		private byte _versionReport = CurrentVersionValueReport;

		#region Version Report

		public byte CountCustomReportDivisionHosts
		{
			get { return (byte) (null != _dictionaryCustomReportDivisionHosts ? _dictionaryCustomReportDivisionHosts.Count : 0); }
		}

		[DataMember]
		public byte VersionReport
		{
			get { return _versionReport; }
			set { _versionReport = ValidateVersionForReading(value, CurrentVersionValueReport); }
		}

		#endregion Version Report

		public int CountTestIds => null != _listTestIds ? _listTestIds.Count : 0;

		public IList<long> ListTestIds => _listTestIds;

		public override int DictionaryCapacity => 1 + 72;

		#region Constructors

		public ReportFeederDivision()
		{
		}

		public ReportFeederDivision(int id)
			: base(id)
		{
		}

		public ReportFeederDivision(Division data)
			: base(data)
		{
		}

		public ReportFeederDivision(ReportFeederDivision copyFrom)
			: base(copyFrom)
		{
			_versionReport = copyFrom._versionReport;
			if (null != copyFrom._dictionaryCustomReportDivisionHosts)
				_dictionaryCustomReportDivisionHosts = new Dictionary<string, bool>(copyFrom._dictionaryCustomReportDivisionHosts);
			if (null != copyFrom._listTestIds)
				_listTestIds = new List<long>(copyFrom._listTestIds);
		}

		#endregion Constructors

		#region Get Version Parameters

		public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			var baseVersion = (byte) (version < CurrentVersionValueReport ? 15 : 26);
			var parameterizedVersionParameters = FeederDivision.GetVersionParameters(baseVersion, parameters);

			return RandomizeUtility.GetVersionParameters(version, parameterizedVersionParameters, CurrentVersionValueReport, RandomizeVersionReportKey);
		}

		#endregion Get Version Parameters

		public override byte CurrentVersion => base.CurrentVersion;

		#region ICloneable

		public override object Clone()
		{
			return new ReportFeederDivision(this);
		}

		#endregion ICloneable

		#region Json

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			base.Read(reader);

			_versionReport = CurrentVersionValueReport;

			_dictionaryCustomReportDivisionHosts?.Clear();
		}

		#endregion Json

		#region Binary

		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			if (Version > 15)
				return;

			writer.Write(ValidateVersionForWriting(ref _versionReport, CurrentVersionValueReport));

			if (_versionReport == 1)
			{
				var countCustomReportDivisionHosts = CountCustomReportDivisionHosts;
				writer.Write(countCustomReportDivisionHosts);
				if (0 < countCustomReportDivisionHosts)
				{
					foreach (var kvp in _dictionaryCustomReportDivisionHosts)
					{
						BinaryFileUtility.WriteVarString1(writer, kvp.Key);
					}
				}
			}
		}

		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			if (Version > 15)
				return;

			VersionReport = reader.ReadByte();

			_dictionaryCustomReportDivisionHosts?.Clear();

			if (_versionReport == 1)
			{
				var countCustomReportDivisionHosts = reader.ReadByte();
				string host = null;
				if (0 < countCustomReportDivisionHosts)
				{
					_dictionaryCustomReportDivisionHosts ??= new Dictionary<string, bool>(1 + 2 * countCustomReportDivisionHosts);

					for (byte idx = 0; idx < countCustomReportDivisionHosts; idx++)
					{
						BinaryFileUtility.ReadVarString1(reader, ref host);
						_dictionaryCustomReportDivisionHosts[host] = true;
					}
				}
			}
		}

		#endregion Binary

		#region IEquatable

		public bool Equals(ReportFeederDivision other)
		{
			var isEqual = base.Equals(other) &&
			              _versionReport.Equals(other._versionReport) &&
			              CountCustomReportDivisionHosts.Equals(other.CountCustomReportDivisionHosts);

			if (isEqual)
			{
				if (0 < CountCustomReportDivisionHosts)
				{
					foreach (var kvp in _dictionaryCustomReportDivisionHosts)
					{
						isEqual = other._dictionaryCustomReportDivisionHosts.TryGetValue(kvp.Key, out var unUsed);
						if (!isEqual) break;
					}
				}
			}
			return isEqual;
		}

		#endregion IEquatable

		#region IRandomize

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			VersionReport = RandomizeUtility.RandomByte(parameters, RandomizeVersionReport);
			_dictionaryCustomReportDivisionHosts?.Clear();
			if (_versionReport == 1)
			{
				var countCustomReportDivisionHosts = RandomizeUtility.RandomByte(parameters, RandomizeCountCustomReportDivisionHosts);
				if (0 < countCustomReportDivisionHosts)
				{
					_dictionaryCustomReportDivisionHosts ??= new Dictionary<string, bool>(1 + 2 * countCustomReportDivisionHosts);
					for (byte idx = 0; idx < countCustomReportDivisionHosts; idx++)
					{
						var host = string.Format(CultureInfo.InvariantCulture, "www.{0}.com", RandomizeUtility.RandomString(parameters, RandomizeHost));
						_dictionaryCustomReportDivisionHosts[host] = true;
					}
				}
			}
		}

		#endregion IRandomize

		#region Monitor

		public override string GetMonitorContent(MonitorFormat format)
		{
			var hw = new HtmlWriter();
			hw.Append(base.GetMonitorContent(format));

			hw.TableKeyValueRecord("Version-Report", _versionReport);
			var countCustomReportDivisionHosts = CountCustomReportDivisionHosts;
			if (0 < countCustomReportDivisionHosts)
			{
				hw.Tr()
				  .Td(string.Format(CultureInfo.InvariantCulture, "Custom-Report-Division-Hosts ({0})", countCustomReportDivisionHosts))
				  .Td()
                  .Table();
				foreach (var kvp in _dictionaryCustomReportDivisionHosts)
				{
					hw.Tr().Td(kvp.Key).TrEnd();
				}
				hw
                  .TableEnd()
                  .TdEnd()
                  .TrEnd();
			}
			return hw.ToString();
		}

		#endregion Monitor

		public void AddTestId(long testId)
		{
			_listTestIds ??= new List<long>();
			_listTestIds.Add(testId);
		}

		public void ClearTestIds()
		{
			_listTestIds?.Clear();
		}
	}
}
