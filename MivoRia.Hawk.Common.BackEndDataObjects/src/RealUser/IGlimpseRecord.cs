/*
 * Real-user record contract: geography range data, user id and IP address, sample rate factor,
 * dirty and new-page-view flags and a key string. It carries a UTC timestamp, an optional override
 * and a separate TimestampUtcToUse; Validate and GetFirstInvalidInputData report bad input.
 */
using System.Net;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public interface IGlimpseRecord : IInvalidInput
    {
        GlimpseGeographyIpRangeFlyweight GeographyIpRangeData { get; set; }
        bool IsDirty { get; set; }
        bool IsNewPageView { get; }
        string KeyRecordString { get; }
        float SampleRateFactor { get; }
        System.DateTime TimestampUtc { get; set; }
        System.DateTime? TimestampOverrideUtc { get; set; }
        System.DateTime TimestampUtcToUse { get; }
        long UserId { get; set; }
        IPAddress UserIPAddress { get; set; }

        void Validate();
        IInvalidInput GetFirstInvalidInputData();
    }
}
