/*
 * Declares the settings an HTTPS forwarder reads. The base interface covers forwarded request and
 * response headers, read buffer size and timeouts. The derived interface adds the age-out for
 * harvested machine info, the delays around the initial dynamic config request, and a legacy test
 * request forwarding mode.
 */
using System;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

using Enum = System.Enum;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    /// <summary>
    /// Each member has an explicit value, so a stored numeric setting keeps its meaning even if the
    /// members are reordered.
    /// </summary>
    internal enum TempLegacyTestRequestForwardingMode
    {
        PreviousBuggyMode     = 0,
        BrowserMonitorSetOnly = 1,
        AllMonitorSets        = 2
    }

    internal interface IHttpsForwarderPolicy
    {
        string       ForwardedRequestHeaders          { get; }
        string       ForwardedResponseHeaders         { get; }
        int          ReadBufferSize                   { get; }
        /// <summary>
        /// These timeouts are plain int milliseconds, while the derived interface uses the
        /// Milliseconds type.
        /// </summary>
        int          ResponseTimeoutMsec              { get; }
        int          StreamReadWriteTimeoutMsec       { get; }
    }

    /// <summary>
    /// Any implementation of this interface must also supply every base setting. Code that holds
    /// only the base interface cannot see these members.
    /// </summary>
    internal interface IHttpsForwarderPolicy2 : IHttpsForwarderPolicy
    {
        [PolicyDescription("(Standalone Gateway Mode Only) Defines when harvested Agent machine information of an Agent being impersonated by the " +
                           "Gateway expires and cleared if the impersonated Agent has not made a dynamic config request to the Gateway within " +
                           "this specified time interval.")]
        Milliseconds HarvestedMachineInfoAgeOut { get; }

        [PolicyDescription("Delay interval used to allow the background dynamic config worker to respond and update the IDynamicConfigState " +
                           "object with dynamic config response data with which to reply back to the legacy Agent. This is done to accommodate " +
                           "the initial dynamic config request made by the legacy Agent to prevent activation from taking minutes to occur " +
                           "since dynamic config requests from legacy Agent are now directly handled in the ISimpleHttpsForwarder web server " +
                           "middleware.")]
        Milliseconds InitialDynamicConfigRequestDelayForDynamicConfigWorkerResponseInterval { get; }
        Milliseconds InitialDynamicConfigRequestDelayCheckInterval                          { get; }

        TempLegacyTestRequestForwardingMode TempLegacyTestRequestForwardingMode { get; }
    }
}
