/*
 * Stores per-zone counters and timings: connection, request, failure and JavaScript error counts,
 * response bytes, overall duration, and an optional error code and impact time. Each value sits in
 * one public auto-property that the read-only and mutable interfaces both forward to, so writes
 * through the mutable view show up in the read-only one.
 */
using System;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class BaseZoneData : IBaseZoneData, IBaseZoneDataMutable
    {
        #region Properties


        #region Interfaces Properties


        /// <summary>
        /// Byte counters cap at 255; a producer casting a larger int in an unchecked context wraps,
        /// so (byte)300 is stored as 44.
        /// </summary>
        public byte CountConnections { get; set; }
        byte IBaseZoneData.CountConnections => CountConnections;
        byte IBaseZoneDataMutable.CountConnections
        {
            get => CountConnections;
            set => CountConnections = value;
        }


        /// <summary>
        /// Short counters run from -32768 to 32767, so a count above 32767 cannot be stored here.
        /// </summary>
        public short CountJsErrors { get; set; }
        short IBaseZoneData.CountJsErrors => CountJsErrors;
        short IBaseZoneDataMutable.CountJsErrors
        {
            get => CountJsErrors;
            set => CountJsErrors = value;
        }


        public byte CountRequestFailures { get; set; }
        byte IBaseZoneData.CountRequestFailures => CountRequestFailures;
        byte IBaseZoneDataMutable.CountRequestFailures
        {
            get => CountRequestFailures;
            set => CountRequestFailures = value;
        }


        public short CountRequests { get; set; }
        short IBaseZoneData.CountRequests => CountRequests;
        short IBaseZoneDataMutable.CountRequests
        {
            get => CountRequests;
            set => CountRequests = value;
        }


        /// <summary>
        /// An int, so a byte total above 2147483647 does not fit.
        /// </summary>
        public int CountResponseBytes { get; set; }
        int IBaseZoneData.CountResponseBytes => CountResponseBytes;
        int IBaseZoneDataMutable.CountResponseBytes
        {
            get => CountResponseBytes;
            set => CountResponseBytes = value;
        }


        /// <summary>
        /// Nullable, so null stays distinct from 0; readers should check HasValue rather than
        /// assume a code exists.
        /// </summary>
        public ushort? ErrorCode { get; set; }
        ushort? IBaseZoneData.ErrorCode => ErrorCode;
        ushort? IBaseZoneDataMutable.ErrorCode
        {
            get => ErrorCode;
            set => ErrorCode = value;
        }


        public int? ImpactTimeMSec { get; set; }
        int? IBaseZoneData.ImpactTimeMSec => ImpactTimeMSec;
        int? IBaseZoneDataMutable.ImpactTimeMSec
        {
            get => ImpactTimeMSec;
            set => ImpactTimeMSec = value;
        }


        public int StartToEndTimeMSec { get; set; }
        int IBaseZoneData.StartToEndTimeMSec => StartToEndTimeMSec;
        int IBaseZoneDataMutable.StartToEndTimeMSec
        {
            get => StartToEndTimeMSec;
            set => StartToEndTimeMSec = value;
        }


        public byte Version { get; set; }
        byte IBaseZoneData.Version => Version;
        byte IBaseZoneDataMutable.Version
        {
            get => Version;
            set => Version = value;
        }

        #endregion


        #endregion
    }
}
