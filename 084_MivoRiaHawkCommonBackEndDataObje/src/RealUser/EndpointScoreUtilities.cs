using System;
using MivoRia.Hawk.Common.BackEndDataObjects.Dal;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.DataObjectsEF.App;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Objects.DataObjects.Schedule;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Scores are 0 to 100 and are built by mapping each reading linearly between a perfect bound
    /// and a zero bound, then taking a weighted average of the readings that are present.
    /// </summary>
    public class EndpointScoreUtilities
    {
        /* App score */
        
        /* Document Complete */
        public const int DocCompletePerfectScoreBound = 3000; // values equal or below 3000 result in 100%
        /// <summary>
        /// With perfect bound 3000 and zero bound 20000, a document-complete time of 11500 ms
        /// scores 50.
        /// </summary>
        public const int DocCompleteZeroScoreBound = 20000;   // values equal or higher than 20000 result in 0%
        
        /* Total wait time */
        public const int ObjWaitTimePerfectScoreBound = 1000; // values equal or below 1000 result in 100%
        public const int ObjWaitTimeZeroScoreBound = 5000;    // values equal or higher than 5000 result in 0%
        
        /* Call quality */
        public const int CallQualityPerfectScoreBound = 50;   // values equal or higher than 50 result in 100%
        /// <summary>
        /// Here the perfect bound is above the zero bound, so higher values are better;
        /// ComputeScore handles either direction.
        /// </summary>
        public const int CallQualityZeroScoreBound = 0;       // values equal or lower than 0 result in 0%
        
        /* Visually Complete time */
        private const int VisuallyCompletePerfectScoreBound = 3000; // values equal or below 3000 result in 100%
        private const int VisuallyCompleteZeroScoreBound = 20000;    // values equal or higher than 20000 result in 0%
        
        /* Network score */
        
        /* Packet loss */
        private const int PingPacketLossPctPerfectScoreBound = 0; // values equal or below 0 result in 100%
        private const int PingPacketLossPctZeroScoreBound = 100;    // values equal or higher than 100 result in 0%
        
        /* Downtime */
        private const int DowntimePctPerfectScoreBound = 0; // values equal or below 0 result in 100%
        private const int DowntimePctZeroScoreBound = 100;    // values equal or higher than 100 result in 0%
        
        /* Round trip time */
        private const int PingRoundTripTimePerfectScoreBound = 20; // values equal or below 20 result in 100%
        private const int PingRoundTripTimeZeroScoreBound = 100;    // values equal or higher than 100 result in 0%
        
        /* Device score */
        
        /* CPU utilization */
        private const int CpuUtilPctPerfectScoreBound = 0;  // values equal or lower than 0 result in 100%
        private const int CpuUtilPctZeroScoreBound = 100;   // values equal or higher than 100 result in 0%
        
        /* Memory utilization */
        private const int MemUtilPctPerfectScoreBound = 0;  // values equal or lower than 0 result in 100%
        private const int MemUtilPctZeroScoreBound = 100;   // values equal or higher than 100 result in 0%
        
        /* WiFi quality */
        private const int WifiQualityPerfectScoreBound = 100;  // values equal or higher than 100 result in 100%
        private const int WifiQualityZeroScoreBound = 0;       // values equal or lower than 0 result in 0%

        /// <summary>
        /// A single reading is scored here. Unlike the other generators this never returns null;
        /// throughput 25 scores 50, and 50 or more scores 100.
        /// </summary>
        public static double? GenerateCallQualityScore(long throughput)
        {
            var score = (double) 0;
            var totalScoreCount = 0;

            UpdateScore(CallQualityPerfectScoreBound, CallQualityZeroScoreBound,
                throughput, ref score, ref totalScoreCount);

            return score;
        }

        /// <summary>
        /// Averages the three sub-scores with equal weight, leaving out any that are null: 80 for
        /// device, null for network and 60 for app gives 70. If all three are null the result is
        /// null.
        /// </summary>
        public static double? GenerateExperienceScore(double? deviceScore, double? networkScore, double? appScore)
        {
            var score = (double) 0;
            var totalScoreCount = 0;

            UpdateScore(deviceScore, ref score, ref totalScoreCount);
            UpdateScore(networkScore, ref score, ref totalScoreCount);
            UpdateScore(appScore, ref score, ref totalScoreCount);

            // A zero count means no input was present; returning null avoids dividing by zero.
            return totalScoreCount <= 0 ? null : (double?) (score / totalScoreCount);
        }
        
        public static double? GenerateAppScore(int? docCompleteTimeMsec = null, int? visuallyCompleteTimeMsec = null, int? objectTestWaitTimeAvg = null,
            bool? hasFailure = null, double? pingPacketLossPct = null, int? pingRoundTripTimeMsec = null)
        {
            var totalScoreCount = 0;
            double score = 0;

            // Points (evaluations) with weight factor 1
            UpdateScore(DocCompletePerfectScoreBound, DocCompleteZeroScoreBound, docCompleteTimeMsec, ref score, ref totalScoreCount);
            UpdateScore(VisuallyCompletePerfectScoreBound, VisuallyCompleteZeroScoreBound, visuallyCompleteTimeMsec, ref score, ref totalScoreCount);
            UpdateScore(ObjWaitTimePerfectScoreBound, ObjWaitTimeZeroScoreBound, objectTestWaitTimeAvg, ref score, ref totalScoreCount);
            UpdateScore(PingPacketLossPctPerfectScoreBound, PingPacketLossPctZeroScoreBound, pingPacketLossPct, ref score, ref totalScoreCount);
            UpdateScore(PingRoundTripTimePerfectScoreBound, PingRoundTripTimeZeroScoreBound, pingRoundTripTimeMsec, ref score, ref totalScoreCount);
            
            // Points with higher weight factor
            UpdateScore(0, 100, hasFailure.HasValue ? (double?) (hasFailure.Value ? 100 : 0) : null, ref score, ref totalScoreCount, 2);

            return totalScoreCount <= 0 ? null : (double?) (score / totalScoreCount);
        }

        public static double? GenerateNetworkScore(double? pingPacketLossPct = null, double? pingRoundTripTimeMsec = null)
        {
            var score = (double) 0;
            var totalScoreCount = 0;

            // Packet loss counts twice as much as round-trip time: 0% loss and 60 ms round trip
            // give (100*2 + 50) / 3, about 83.3.
            UpdateScore(PingPacketLossPctPerfectScoreBound, PingPacketLossPctZeroScoreBound,
                pingPacketLossPct, ref score, ref totalScoreCount, 2);
            
            UpdateScore(PingRoundTripTimePerfectScoreBound, PingRoundTripTimeZeroScoreBound,
                pingRoundTripTimeMsec, ref score, ref totalScoreCount);
            
            return totalScoreCount <= 0 ? null : (double?)(score / totalScoreCount);
        }

        public static double? GenerateDeviceScore(double? cpuAvgUtilizationPct = null, double? memoryAvgUtilizationPct = null,
            int? wifiAvgSignalQuality = null)
        {
            
            var score = (double) 0;
            var totalScoreCount = 0;

            UpdateScore(CpuUtilPctPerfectScoreBound, CpuUtilPctZeroScoreBound,
                cpuAvgUtilizationPct, ref score, ref totalScoreCount);
            
            UpdateScore(MemUtilPctPerfectScoreBound, MemUtilPctZeroScoreBound,
                memoryAvgUtilizationPct, ref score, ref totalScoreCount);
            
            UpdateScore(WifiQualityPerfectScoreBound, WifiQualityZeroScoreBound,
                wifiAvgSignalQuality, ref score, ref totalScoreCount);

            return totalScoreCount <= 0 ? null : (double?) (score / totalScoreCount);
            
        }

        /// <summary>
        /// Maps a value linearly to 0-100. A maxScoreLimit below minScoreLimit means lower values
        /// are better. Equal limits always return 0.
        /// </summary>
        public static double ComputeScore(double maxScoreLimit, double minScoreLimit, double value)
        {
            if (maxScoreLimit == minScoreLimit)
                return 0;

            double lowScoreLimit, highScoreLimit;
            // When inverted, the scale is first computed in ascending order and then flipped, so
            // the perfect bound still ends up at 100.
            var inverted = maxScoreLimit < minScoreLimit;
            
            if (inverted)
            {
                lowScoreLimit = maxScoreLimit;
                highScoreLimit = minScoreLimit;
            }
            else
            {
                lowScoreLimit = minScoreLimit;
                highScoreLimit = maxScoreLimit;
            }

            double score;
            
            // Values outside the limits are clamped, so the result always stays within 0 to 100.
            if (value < lowScoreLimit)
                score = 0;
            else if (value > highScoreLimit)
                score = 100;
            else
                score = (value - lowScoreLimit) * 100 / (highScoreLimit - lowScoreLimit);

            // Inverted example: limits 20 and 100 with a value of 60 give 50 before the flip, and
            // 100 - 50 = 50; a value of 40 gives 75.
            score = inverted ? 100 - score : score;
            
            return score;
        }
        
        public static bool CheckIsValid(double? score)
        {
            // A null score counts as invalid, as does any score outside 0 to 100.
            var isValid = score != null && score >= 0 && score <= 100;
            return isValid;
        }

        #region Common
        
        /// <summary>
        /// A null value leaves both totals unchanged, so a missing reading neither lowers the score
        /// nor counts in the divisor.
        /// </summary>
        private static void UpdateScore(double perfectScoreBound, double zeroScoreBound, double? value,
            ref double totalScore, ref int scoreCount, int weightCount = 1)
        {
            if (value != null)
            {
                var score = ComputeScore(perfectScoreBound, zeroScoreBound, value.Value);
                totalScore = totalScore + (score * weightCount);
                // The count increases by the weight, so the caller's division gives a weighted
                // mean.
                scoreCount = scoreCount + weightCount;
            }
        }

        /// <summary>
        /// This overload adds a score that has already been computed, with no clamping; the input
        /// is assumed to be on the 0 to 100 scale already.
        /// </summary>
        private static void UpdateScore(double? score, ref double totalScore, ref int scoreCount, int weightCount = 1)
        {
            if (score != null)
            {
                totalScore = totalScore + (score.Value * weightCount);
                scoreCount = scoreCount + weightCount;
            }
        }
        
        #endregion
    }
}
