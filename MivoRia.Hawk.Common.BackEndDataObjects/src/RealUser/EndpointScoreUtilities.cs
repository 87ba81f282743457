/*
 * Turns raw endpoint measurements into scores from 0 to 100 and combines them into app, network,
 * device, call-quality and overall experience scores. ComputeScore maps a value linearly between a
 * metric's two bounds and clamps values outside them. The Generate methods pass each non-null
 * input through UpdateScore, which adds to a weighted sum and a weight count held by ref. The
 * averaging methods then divide the sum by the count and return null when no input was given.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	public class EndpointScoreUtilities
	{
		/// <summary>
		/// Bounds come in pairs for each metric: the perfect bound scores 100 and the zero bound
		/// scores 0. A perfect bound below its zero bound means lower raw values score better.
		/// </summary>
		public const int DocCompletePerfectScoreBound = 3000;

		public const int DocCompleteZeroScoreBound = 20000;

		public const int ObjWaitTimePerfectScoreBound = 1000;

		public const int ObjWaitTimeZeroScoreBound = 5000;

		public const int CallQualityPerfectScoreBound = 50;

		public const int CallQualityZeroScoreBound = 0;

		private const int VisuallyCompletePerfectScoreBound = 3000;
				
		private const int VisuallyCompleteZeroScoreBound = 20000;

		// % is on 0-100 scale
		private const int PingPacketLossPctPerfectScoreBound = 0;

		// % is on 0-100 scale
		private const int PingPacketLossPctZeroScoreBound = 100;

		// % is on 0-100 scale
		private const int DowntimePctPerfectScoreBound = 0;

		// % is on 0-100 scale
		private const int DowntimePctZeroScoreBound = 100;

		// Msec is Ping Round Trip Time is an integer
		private const int PingRoundTripTimePerfectScoreBound = 20;

		// Msec is Ping Round Trip Time is an integer
		private const int PingRoundTripTimeZeroScoreBound = 100;

		// % is on 0-100 scale
		private const int CpuUtilPctPerfectScoreBound = 0;

		// % is on 0-100 scale
		private const int CpuUtilPctZeroScoreBound = 100;

		// % is on 0-100 scale
		private const int MemUtilPctPerfectScoreBound = 0;

		// % is on 0-100 scale
		private const int MemUtilPctZeroScoreBound = 100;
		// % is on 0-100 scale
		private const int WifiQualityPerfectScoreBound = 100;

		// % is on 0-100 scale
		private const int WifiQualityZeroScoreBound = 0;

		/// <summary>
		/// There is one metric at weight 1, so totalScore already equals its score; no division is
		/// needed and the result is never null. Example: 25 lies halfway between 0 and 50 and
		/// scores 50, and anything above 50 scores 100.
		/// </summary>
		public static double? GenerateCallQualityScore(long throughput)
		{
			var totalScore = 0.0;
			var scoreCount = 0;

			UpdateScore(CallQualityPerfectScoreBound, CallQualityZeroScoreBound, throughput, ref totalScore, ref scoreCount);

			return totalScore;
		}

		/// <summary>
		/// Plain mean of whichever sub-scores are present, added as given without clamping.
		/// Example: 80, 60 and null give 70.
		/// </summary>
		public static double? GenerateExperienceScore(double? deviceScore, double? networkScore, double? appScore)
		{
			var totalScore = 0.0;
			var scoreCount = 0;

			UpdateScore(deviceScore, ref totalScore, ref scoreCount);
			UpdateScore(networkScore, ref totalScore, ref scoreCount);
			UpdateScore(appScore, ref totalScore, ref scoreCount);

			if (scoreCount > 0)
			{
				return totalScore / scoreCount;
			}

			return null;
		}

		public static double? GenerateAppScore(int? docCompleteTimeMsec = null, int? visuallyCompleteTimeMsec = null, int? objectTestWaitTimeAvg = null, bool? hasFailure = null, double? pingPacketLossPct = null, int? pingRoundTripTimeMsec = null)
		{
			var scoreCount = 0;
			var totalScore = 0.0;
			
			UpdateScore(DocCompletePerfectScoreBound,
				DocCompleteZeroScoreBound,
				docCompleteTimeMsec,
				ref totalScore,
				ref scoreCount);

			UpdateScore(VisuallyCompletePerfectScoreBound,
				VisuallyCompleteZeroScoreBound,
				visuallyCompleteTimeMsec,
				ref totalScore,
				ref scoreCount);

			UpdateScore(ObjWaitTimePerfectScoreBound,
				ObjWaitTimeZeroScoreBound,
				objectTestWaitTimeAvg,
				ref totalScore,
				ref scoreCount);

			UpdateScore(PingPacketLossPctPerfectScoreBound,
						PingPacketLossPctZeroScoreBound,
						pingPacketLossPct,					
						ref totalScore,
				ref scoreCount);

			UpdateScore(PingRoundTripTimePerfectScoreBound,
						PingRoundTripTimeZeroScoreBound,
						pingRoundTripTimeMsec,					
						ref totalScore,
				ref scoreCount);

			// A failure becomes 100% downtime, which scores 0, and a success becomes 0%, which
			// scores 100. Weight 2 counts this metric twice. Example: docComplete 6400 scores 80
			// and hasFailure true adds 0 twice, giving 80 / 3 ≈ 26.67.
			UpdateScore(DowntimePctPerfectScoreBound,
						DowntimePctZeroScoreBound,
						hasFailure.HasValue ? hasFailure.Value ? 100 : 0 : (int?)null,
						ref totalScore,
				ref scoreCount,
						2);

			if (scoreCount > 0)
			{
				return totalScore / scoreCount;
			}

			return null;
		}
		
		public static double? GenerateNetworkScore(double? pingPacketLossPct = null, double? pingRoundTripTimeMsec = null)
		{
			var scoreCount = 0;
			var totalScore = 0.0;

			// Packet loss has weight 2 here. Example: 10% loss scores 90 and an RTT of 60 ms
			// scores 50, giving (180 + 50) / 3 ≈ 76.67.
			UpdateScore(PingPacketLossPctPerfectScoreBound,
						PingPacketLossPctZeroScoreBound,
						pingPacketLossPct,
						ref totalScore,
				ref scoreCount,
						2);

			UpdateScore(PingRoundTripTimePerfectScoreBound,
						PingRoundTripTimeZeroScoreBound,
						pingRoundTripTimeMsec,
						ref totalScore,
				ref scoreCount);
			


			if (scoreCount > 0)
			{
				return totalScore / scoreCount;
			}

			return null;
		}

		public static double? GenerateDeviceScore(double? cpuAvgUtilizationPct = null, double? memoryAvgUtilizationPct = null, int? wifiAvgSignalQuality = null)
		{
			var totalScore = 0.0;
			var scoreCount = 0;

			UpdateScore(CpuUtilPctPerfectScoreBound, CpuUtilPctZeroScoreBound, cpuAvgUtilizationPct, ref totalScore, ref scoreCount);
			UpdateScore(MemUtilPctPerfectScoreBound, MemUtilPctZeroScoreBound, memoryAvgUtilizationPct, ref totalScore, ref scoreCount);
			// Wi-Fi is the only device metric whose perfect bound is the higher one, so a higher
			// quality scores higher.
			UpdateScore(WifiQualityPerfectScoreBound, WifiQualityZeroScoreBound, wifiAvgSignalQuality, ref totalScore, ref scoreCount);
		
			if (scoreCount > 0)
			{
				return totalScore / scoreCount;
			}

			return null;
		}

		/// <summary>
		/// maxScoreLimit is the bound that scores 100 and minScoreLimit the bound that scores 0.
		/// Equal bounds return 0, which keeps the division below from dividing by zero.
		/// </summary>
		public static double ComputeScore(double maxScoreLimit, double minScoreLimit, double value)
		{
			if (maxScoreLimit == minScoreLimit)
			{
				return 0.0D;
			}

			double lowLimit;
			double highLimit;
			// When the 100-point bound is the smaller number, the value is scored upward from it
			// and flipped at the end. Example: bounds 3000/20000 and value 6400 give 3400 × 100 /
			// 17000 = 20, which flips to 80.
			var reverse = maxScoreLimit < minScoreLimit;
			if (reverse)
			{
				lowLimit = maxScoreLimit;
				highLimit = minScoreLimit;
			}
			else
			{
				lowLimit = minScoreLimit;
				highLimit = maxScoreLimit;
			}

			double score;
			// Clamping happens before the flip. In the reversed case, values under the 100-point
			// bound end at 100 and values over the 0-point bound end at 0.
			if (value < lowLimit)
			{
				score = 0.0D;
			}
			else if (value > highLimit)
			{
				score = 100.0D;
			}
			else
			{
				score = (value - lowLimit) * 100 / (highLimit - lowLimit);
			}

			score = reverse ? 100.0D - score : score;

			return score;
		}

		public static bool CheckIsValid(double? score)
		{
			// Null fails, and so does any value outside 0 to 100 inclusive.
			return score.HasValue && score.Value >= 0 && score.Value <= 100;
		}

		/// <summary>
		/// A null value leaves both totals unchanged, which is how a missing metric drops out of
		/// the average. Otherwise the mapped score is added weightCount times.
		/// </summary>
		private static void UpdateScore(double perfectScoreBound, double zeroScoreBound, double? value,
			ref double totalScore, ref int scoreCount, int weightCount = 1)
		{
			if (value == null)
			{
				return;
			}

			var score = ComputeScore(perfectScoreBound,
				zeroScoreBound,
				value.Value);

			totalScore += score * weightCount;
			scoreCount += weightCount;
		}

		/// <summary>
		/// Same accumulation for a value that is already a score, so no mapping is applied.
		/// </summary>
		private static void UpdateScore(double? score, ref double totalScore, ref int scoreCount, int weightCount = 1)
		{
			if (score == null)
			{
				return;
			}

			totalScore += score.Value * weightCount;
			scoreCount += weightCount;
		}
	}
}
