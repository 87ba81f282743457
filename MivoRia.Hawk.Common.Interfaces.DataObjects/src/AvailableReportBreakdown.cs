/*
 * Dimensions a report can be broken down by, numbered implicitly from None = 0 to StepOrder = 30.
 * A member added anywhere but the end renumbers every member after it.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReportBreakdown
    {
        None,
        Time,
        Test,
        Node,
        ISP,
        City,
        Step,
        Level,
        Host,
        Zone,
        Country,
        Continent,
        StepName,
        HopNumber,
        HopIP,
        HopHostname,
        ASN,
        HopCity,
        HopCountry,
        ErrorType,
        ErrorCode,
        TracepointValues,
        StepHopLevel,
        ErrorLevel,
        Domain,
        URL,
        Monitor,
        ErrorDescription,
        Facility,
        DestinationIP,
        StepOrder,
    }
}
