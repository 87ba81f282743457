/*
 * Holds byte limits of 30 for indicators and tracepoints, plus custom HTTP header names and the
 * "0" and "1" values of the status response header.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public static partial class RealUserConstants
    {
        public const byte MaxIndicators = 30;
        
        public const byte MaxTracepoints = 30;

        public const string RequestHeaderEndpointAgentDumpUploadConfiguration = "X-CP-EADUC";

        public const string ResponseHeaderStatus = "X-CP-R";
        public const string ResponseHeaderStatusFailure = "0";
        public const string ResponseHeaderStatusSuccess = "1";

        public const string ResponseHeaderLogServerFailureStatus = "X-CP-RF";
    }
}
