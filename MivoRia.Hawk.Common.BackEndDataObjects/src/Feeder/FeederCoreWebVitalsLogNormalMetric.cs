using System;
using System.Runtime.Serialization;
using ProtoBuf;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Log-normal parameters for each month and metric type, fed with protobuf field numbers that
	/// must stay stable.
	/// </summary>
	[ProtoContract]
	[DataContract]
	public class FeederCoreWebVitalsLogNormalMetric : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederCoreWebVitalsLogNormalMetric>, IKey, IName
	{
		public const string ClassName = "FeederCoreWebVitalsLogNormalMetric";
		public const byte CurrentVersionValue = 1;

		/// <summary>
		/// Ids of 0 or less fail IsDataValid.
		/// </summary>
		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoMember(1)]
		public int Id { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(2)]
		public DateTime Month { get; set; }

		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoMember(3)]
		public short MetricTypeId { get; set; }

		/// <summary>
		/// Mean and standard deviation of the log of the timing, as used by
		/// CalculateLogNormalPercentile.
		/// </summary>
		[AutoMember]
		[DataMember]
		[ProtoMember(4)]
		public double MeanDesktop { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(5)]
		public double StandardDeviationDesktop { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(6)]
		public double MeanMobile { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(7)]
		public double StandardDeviationMobile { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(8)]
		public DateTime ChangeDate { get; set; }
		#region CPFile_Properties

		/// <summary>
		/// True if this class and its subclasses must serialize using protobuf.
		/// </summary>
		public override bool SerializeUsingProtobuf { get { return (true); } }

		/// <summary>
		/// Gets the value of <see cref="CurrentVersionValue"/> (public members must not be static, see <see cref="BaseVersionedDataAutoMember.CurrentVersion"/>).
		/// </summary>
		public override byte CurrentVersion { get { return CurrentVersionValue; } }

		#endregion
		#region IKey_Properties

		public object Key { get { return (Id); } }

		#endregion
		#region IName_Properties	

		/// <summary>
		/// Built from the month and the metric type. An undefined type id falls back to its number,
		/// so names are not unique keys.
		/// </summary>
		public string Name
		{
			get
			{
				var monthCh = DateTimeUtility.GetString(Month, DateTimeUtility.Format.Date_6_String);
				// Enum.IsDefined requires the value's type to match the enum's underlying type, so
				// MetricTypeId's short type has to match it.
				var metricTypeNameCh = Enum.IsDefined(typeof(AvailablePartitionTestReportMetricType), MetricTypeId) ? ((AvailablePartitionTestReportMetricType)MetricTypeId).ToString() : MetricTypeId.ToString();
				return (monthCh + " MetricType:" + metricTypeNameCh);
			}
		}

		#endregion
		#region Beta_Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public FeederCoreWebVitalsLogNormalMetric()
		{
		}

		public FeederCoreWebVitalsLogNormalMetric(CoreWebVitalsLogNormalMetric data)
		{
			Id = data.Id;
			Month = data.Month;
			MetricTypeId = data.MetricTypeId;
			MeanDesktop = data.MeanDesktop;
			StandardDeviationDesktop = data.StandardDeviationDesktop;
			MeanMobile = data.MeanMobile;
			StandardDeviationMobile = data.StandardDeviationMobile;
			ChangeDate = data.ChangeDate;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public FeederCoreWebVitalsLogNormalMetric(FeederCoreWebVitalsLogNormalMetric copyFrom)
			: base(copyFrom)
		{
		}

		#endregion
		#region Beta_PublicMethods

		/// <summary>
		/// Scales the fraction to a percentage, so a result of 0.5 comes back as 50.
		/// </summary>
		public double GetDesktopPercentile(double timing)
		{
			return CalculateLogNormalPercentile(timing, MeanDesktop, StandardDeviationDesktop) * 100;
		}

		public double GetMobilePercentile(double timing)
		{
			return CalculateLogNormalPercentile(timing, MeanMobile, StandardDeviationMobile) * 100;
		}

		#endregion
		#region IEquatable_PublicMethods

		/// <summary>
		/// Returns whether the two objects are equal.
		/// </summary>
		public bool Equals(FeederCoreWebVitalsLogNormalMetric other)
		{
			return (ObjectUtility.AutoMemberEquals(this, other));
		}

		#endregion
		#region IDataValidator_PublicMethods

		public bool IsDataValid()
		{
			// Only id, metric type and month are checked; the distribution parameters are not.
			return Id > 0 &&
			       MetricTypeId > 0 &&
			       Month > DateTime.MinValue;
		}
		#endregion	

		/// <summary>
		/// Returns 0 for a negative x or a sigma of 0 or less, and 1 for x equal to 0.
		/// </summary>
		private static double CalculateLogNormalPercentile(double x, double mu, double sigma)
		{
			double percentile = 0;
			// x should always be greater than 0, if the value is zero it will be removed or not included in the calculation somewhere else.
			if (x < 0 || sigma <= 0)
				return 0;

			// x will most likely never be zero, but we are playing it safe
			if (x == 0)
				return 1;

			// z-style term of the log-normal CDF; for example, x = e^mu gives 0.
			var @double = (Math.Log(x) - mu) / (sigma * Math.Sqrt(2));
			return (percentile);
		}
	}
} 
