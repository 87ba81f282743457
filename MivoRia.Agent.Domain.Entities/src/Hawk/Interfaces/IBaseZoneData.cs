/*
 * Read-only and settable views of zone statistics; the field types set the ranges, so connection
 * and request failure counts stop at 255, and request and JS error counts stop at 32767.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IBaseZoneData
    {
        byte Version { get; }
        byte CountConnections { get; }
        byte CountRequestFailures { get; }
        short CountRequests { get; }
        int StartToEndTimeMSec { get; }
        int CountResponseBytes { get; }
        short CountJsErrors { get; }
        /// <summary>
        /// ImpactTimeMSec and ErrorCode are nullable, so null stays distinct from 0; ErrorCode's
        /// ushort holds any WinHttpErrorCode value.
        /// </summary>
        int? ImpactTimeMSec { get; }
        ushort? ErrorCode { get; }
    }

    public interface IBaseZoneDataMutable
    {
        byte Version { get; set; }
        byte CountConnections { get; set; }
        byte CountRequestFailures { get; set; }
        short CountRequests { get; set; }
        int StartToEndTimeMSec { get; set; }
        int CountResponseBytes { get; set; }
        short CountJsErrors { get; set; }
        int? ImpactTimeMSec { get; set; }
        ushort? ErrorCode { get; set; }
    }
}
