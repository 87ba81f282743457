/*
 * Holds the HTTPS forwarder's settings on top of the shared Policy base, with each property
 * starting from the matching value in the nested Default class. Setters are protected, so only
 * this class or derived types can replace a value. Header settings are comma-separated name lists.
 * ResponseTimeoutMsec is what HttpClientService uses as its HttpClient timeout.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
  internal class HttpsForwarderPolicy : Policy, IHttpsForwarderPolicy2
  {
    public string ForwardedRequestHeaders { get; protected set; } = Default.ForwardedRequestHeaders;

    public string ForwardedResponseHeaders { get; protected set; } = Default.ForwardedResponseHeaders;

    public int ReadBufferSize { get; protected set; } = Default.ReadBufferSize;

    public int ResponseTimeoutMsec { get; protected set; } = Default.ResponseTimeoutMsec;

    public int StreamReadWriteTimeoutMsec { get; protected set; } = Default.StreamReadWriteTimeoutMsec;

    public Milliseconds HarvestedMachineInfoAgeOut { get; protected set; } = Default.HarvestedMachineInfoAgeOut;

    public Milliseconds InitialDynamicConfigRequestDelayForDynamicConfigWorkerResponseInterval { get; protected set; } =
      Default.InitialDynamicConfigRequestDelayForDynamicConfigWorkerResponseInterval;

    public Milliseconds InitialDynamicConfigRequestDelayCheckInterval { get; protected set; } =
      Default.InitialDynamicConfigRequestDelayCheckInterval;

    public TempLegacyTestRequestForwardingMode TempLegacyTestRequestForwardingMode { get; protected set; } =
      Default.TempLegacyTestRequestForwardingMode;

    public HttpsForwarderPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(
      systemPolicy, policyDictionary, null)
    {
    }

    /// <summary>
    /// Fallback values used when a property has not been replaced.
    /// </summary>
    private static class Default
    {
      public const string ForwardedRequestHeaders = "CPM,CPID";

      public const string ForwardedResponseHeaders =
        "CPS,CPT,build,config,timestamp,version,checksum,Content-Disposition";

      /// <summary>
      /// 65536 bytes is 64 KiB.
      /// </summary>
      public const int ReadBufferSize = 65536;

      /// <summary>
      /// 900000 ms is 15 minutes; the stream read/write timeout below uses the same value.
      /// </summary>
      public const int ResponseTimeoutMsec = 900000;

      public const int StreamReadWriteTimeoutMsec = 900000;

      /// <summary>
      /// 5 × 60000 ms = 300000 ms, five minutes.
      /// </summary>
      public static readonly Milliseconds HarvestedMachineInfoAgeOut = new Milliseconds(5 * 60000);

      public static readonly Milliseconds InitialDynamicConfigRequestDelayForDynamicConfigWorkerResponseInterval =
        new Milliseconds(15000);

      public static readonly Milliseconds InitialDynamicConfigRequestDelayCheckInterval = new Milliseconds(1000);

      public static readonly TempLegacyTestRequestForwardingMode TempLegacyTestRequestForwardingMode = TempLegacyTestRequestForwardingMode.BrowserMonitorSetOnly;
    }
  }
}
