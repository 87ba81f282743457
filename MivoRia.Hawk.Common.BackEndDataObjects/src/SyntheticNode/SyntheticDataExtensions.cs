using System;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// A static class containing static methods that  act as extensions for the SyntheticBaseTestResults types.
    /// </summary>
    public static class SyntheticDataExtensions
    {
        /// <summary>
        /// Gives us the Run-Number
        /// </summary>
        /// <param name="nodeMonitorRawData">the SyntheticNode raw monitor data</param>
        /// <returns>run number</returns>
        public static byte RunNumber(this ISyntheticNodeMonitorRawData nodeMonitorRawData)
        {
            // Every overload in this class ignores its argument and returns a fixed value, so
            // callers always see run 0, first view and device 0; a null receiver does not throw.
            return 0;
        }
        /// <summary>
        /// Gives us the Is-RepeatView
        /// </summary>
        /// <param name="nodeMonitorRawData">the SyntheticNode raw monitor data</param>
        /// <returns>true if repeat view else false</returns>
        public static bool IsRepeatView(this ISyntheticNodeMonitorRawData nodeMonitorRawData)
        {
            // Always false, so callers never treat this data as a repeat view.
            return false;
        }
        /// <summary>
        /// Gives us the Run-Number
        /// </summary>
        /// <param name="nodeMonitorRawData">the SyntheticNode raw monitor data</param>
        /// <returns>run number</returns>
        public static byte RunNumber(this SyntheticNodeMonitorRawData nodeMonitorRawData)
        {
            // Same fixed value as the interface overload; this one binds when the static type is
            // the concrete class.
            return 0;
        }
        /// <summary>
        /// Gives us the Is-RepeatView
        /// </summary>
        /// <param name="nodeMonitorRawData">the SyntheticNode raw monitor data</param>
        /// <returns>true if repeat view else false</returns>
        public static bool IsRepeatView(this SyntheticNodeMonitorRawData nodeMonitorRawData)
        {
            return false;
        }
        /// <summary>
        /// Gives us the Device-Type
        /// </summary>
        /// <param name="nodeMonitorRawData">the SyntheticNode raw monitor data</param>
        /// <returns>device type-Id</returns>
        public static int DeviceTypeId(this ISyntheticNodeMonitorRawData nodeMonitorRawData)
        {
            // Always 0, whatever the data holds.
            return 0;
        }
        /// <summary>
        /// Gives us the Device-Type
        /// </summary>
        /// <param name="nodeMonitorRawData">the SyntheticNode raw monitor data</param>
        /// <returns>device type-Id</returns>
        public static int DeviceTypeId(this SyntheticNodeMonitorRawData nodeMonitorRawData)
        {
            return 0;
        }
        /// <summary>
        /// Gives us the Device
        /// </summary>
        /// <param name="nodeMonitorRawData">the SyntheticNode raw monitor data</param>
        /// <returns>device-Id</returns>
        public static int DeviceId(this ISyntheticNodeMonitorRawData nodeMonitorRawData)
        {
            return 0;
        }
        /// <summary>
        /// Gives us the Device
        /// </summary>
        /// <param name="nodeMonitorRawData">the SyntheticNode raw monitor data</param>
        /// <returns>device-Id</returns>
        public static int DeviceId(this SyntheticNodeMonitorRawData nodeMonitorRawData)
        {
            return 0;
        }

        /// <summary>
        /// The ITestResultsData overloads return the same constants as the raw-data ones, so both
        /// kinds of data report alike.
        /// </summary>
        public static int DeviceTypeId(this ITestResultsData results)
        {
            return 0;
        }
        public static byte RunNumber(this ITestResultsData results)
        {
            return 0;
        }
        public static bool IsRepeatView(this ITestResultsData results)
        {
            return false;
        }
    }
}
