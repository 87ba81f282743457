/*
 * Dimensions a report can be broken down by, numbered 1 to 29 without gaps, with None at 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReportBreakdown
    {
        None = 0,

        Time = 1,
        Test = 2,
        Node = 3,

        ISP = 4,
        City = 5,

        Step = 6,

        Level = 7,
        Host = 8,
        Zone = 9,

        Country = 10,
        Continent = 11,

        StepName = 12,

        /// <summary>
        /// Hop breakdowns are split into two runs: HopNumber, HopIP and HopHostname at 13 to 15,
        /// and HopCity and HopCountry at 17 to 18, with ASN at 16 between them.
        /// </summary>
        HopNumber = 13,
        HopIP = 14,
        HopHostname = 15,
        ASN = 16,

        HopCity = 17,
        HopCountry = 18,

        ErrorType = 19,
        ErrorCode = 20,

        TracepointValues = 21,

        StepHopLevel = 22,
        ErrorLevel = 23,

        Domain = 24,
        URL = 25,
        Monitor = 26,

        ErrorDescription = 27,

        Facility = 28,
        DestinationIP    = 29,
    }
}
