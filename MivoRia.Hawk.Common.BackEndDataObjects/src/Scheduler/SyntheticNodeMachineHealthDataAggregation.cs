using System;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// This is a custom implmentation for this purpose and should not be used outside of 'client reporting'.
    /// It's used to aggregate the Synthetic Node Machine Health.
    /// </summary>
    public class SyntheticNodeMachineHealthDataAggregation : SyntheticNodeMachineHealthData
    {
        /// <summary>
        /// A simple date string 'YYYY-MM-DD' for querying the database.
        /// </summary>
        string _dateKey;

        /// <summary>   
        /// A simple date string 'YYYY-MM-DD' for querying the database.
        /// </summary>
        public string DateKey => _dateKey;

        /// <summary>
        /// Holds an aggregated CPU result set.
        /// </summary>
        ThinFloatMedianMeasurement _measurementCPU;

        /// <summary>
        /// Holds an aggregated C: Drive result set.
        /// </summary>
        ThinFloatMedianMeasurement _measurementDriveC;

        /// <summary>
        /// Holds an aggregated D: Drive result set.
        /// </summary>
        ThinFloatMedianMeasurement _measurementDriveD;

        /// <summary>
        /// Holds an aggregated Memory result set.
        /// </summary>
        ThinFloatMedianMeasurement _measurementMemory;

        /// <summary>
        /// Holds an aggregated process-handles result set.
        /// </summary>
        ThinIntMedianMeasurement _measurementProcessHandles;

        /// <summary>
        /// Holds an aggregated process-threads result set.
        /// </summary>
        ThinIntMedianMeasurement _measurementProcessThreads;

        /// <summary>
        /// Returns the CPU measurements.
        /// </summary>
        public ThinFloatMedianMeasurement MeasurementCPU => _measurementCPU;

        /// <summary>
        /// Returns the C: Drives measurements.
        /// </summary>
        public ThinFloatMedianMeasurement MeasurementDriveC => _measurementDriveC;

        /// <summary>
        /// Returns the D: Drives measurements.
        /// </summary>
        public ThinFloatMedianMeasurement MeasurementDriveD => _measurementDriveD;

        /// <summary>
        /// Returns the Memory measurements.
        /// </summary>
        public ThinFloatMedianMeasurement MeasurementMemory => _measurementMemory;

        /// <summary>
        /// Returns the process-handles measurements.
        /// </summary>
        public ThinIntMedianMeasurement MeasurementProcessHandles => _measurementProcessHandles;

        /// <summary>
        /// Returns the process-threads measurements.
        /// </summary>
        public ThinIntMedianMeasurement MeasurementProcessThreads => _measurementProcessThreads;


        /// <summary>
        /// Parameterless constructor for deserialization. It leaves the measurements null, so
        /// Aggregate and UpdateMembersFromMeasurements need the dateKey constructor to have been
        /// used.
        /// </summary>
        public SyntheticNodeMachineHealthDataAggregation()
        {
        }

        /// <summary>
        /// Initialize the underlying FloatMedianMeasurements.
        /// </summary>
        /// <remarks>NOT Synchronized.</remarks>
        public SyntheticNodeMachineHealthDataAggregation(string dateKey)
        {
            _dateKey = dateKey;
            // The timestamp comes from the date key, so every row for the same day gets the same
            // aggregated time.
            TimestampUtc = DateTimeUtility.ConvertStringToDateTimeUtc(_dateKey);
            _measurementCPU = new ThinFloatMedianMeasurement();
            _measurementDriveC = new ThinFloatMedianMeasurement();
            _measurementDriveD = new ThinFloatMedianMeasurement();
            _measurementMemory = new ThinFloatMedianMeasurement();
            _measurementProcessHandles = new ThinIntMedianMeasurement();
            _measurementProcessThreads = new ThinIntMedianMeasurement();
        }

        /// <remarks>NOT Synchronized.  No Poll Add to allow for other aggregation types.</remarks>
        public void Aggregate(SyntheticNodeMachineHealthData data)
        {
            SyntheticNodeMachineInfo.Aggregate(data.UsageCPU, _measurementCPU);
            SyntheticNodeMachineInfo.Aggregate(data.UsageDriveC, _measurementDriveC);
            SyntheticNodeMachineInfo.Aggregate(data.UsageDriveD, _measurementDriveD);
            SyntheticNodeMachineInfo.Aggregate(data.UsageMemory, _measurementMemory);
            SyntheticNodeMachineInfo.Aggregate(data.ProcessHandleCount, _measurementProcessHandles);
            SyntheticNodeMachineInfo.Aggregate(data.ProcessThreadCount, _measurementProcessThreads);
        }

        /// <summary>
        /// Copies each average back into the base fields, rounded to 2 places; for example, 37.456
        /// becomes 37.46. A metric with no samples keeps its original value instead of being set to
        /// 0.
        /// </summary>
        public void UpdateMembersFromMeasurements()
        {
            if (0 < _measurementCPU.Counter)
            {
                UsageCPU = (float)Math.Round(_measurementCPU.Average, 2);
            }
            if (0 < _measurementDriveC.Counter)
            {
                UsageDriveC = (float)Math.Round(_measurementDriveC.Average, 2);
            }
            if (0 < _measurementDriveD.Counter)
            {
                UsageDriveD = (float)Math.Round(_measurementDriveD.Average, 2);
            }
            if (0 < _measurementMemory.Counter)
            {
                UsageMemory = (float)Math.Round(_measurementMemory.Average, 2);
            }
            if (0 < _measurementProcessHandles.Counter)
            {
                // Handle and thread averages are rounded and then cast to int, so an average of
                // 12.5 becomes 12 under banker's rounding, and 13.5 becomes 14.
                ProcessHandleCount = (int)Math.Round(_measurementProcessHandles.Average);
            }
            if (0 < _measurementProcessThreads.Counter)
            {
                ProcessThreadCount = (int)Math.Round(_measurementProcessThreads.Average);
            }
        }
    }
}
