/*
 * Resolves a URL's host through an injected provider and turns the outcome into a DnsResult
 * instead of letting the listed argument and socket errors escape. On success, the host name,
 * address and resolution time are filled in and the error code stays null. On a caught failure,
 * only an error code is set, and host, address and time stay null, null and TimeFrame.Invalid.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;

using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Sdk.Tools
{
  public class SafeTimedDnsResolver : IDnsResolver
  {
    private readonly IDnsResolverProvider _dnsProvider;

    public SafeTimedDnsResolver( IDnsResolverProvider dnsProvider )
    {
      _dnsProvider = dnsProvider;
    }

    public DnsResult Resolve( Uri url, DnsAddressSelectionStrategy strategy )
    {
      string errorCode = null;
      string hostName = null;
      IPAddress address = null;
      var dnsTime = TimeFrame.Invalid;

      try
      {
        // The results are assigned only after the provider returns, so a failed call leaves all
        // three at their defaults.
        var (time, resolvedAddress) = _dnsProvider.TimedResolveHost( url.DnsSafeHost, strategy );
        hostName = url.DnsSafeHost;
        address = resolvedAddress;
        dnsTime = time;
      }
      catch( ArgumentNullException )
      {
        // ArgumentNullException derives from ArgumentException, so it must be caught first to get
        // this more specific code.
        errorCode = "cp-ntp.results.error.missing-host-name-or-address";
      }
      catch( ArgumentOutOfRangeException )
      {
        // ArgumentOutOfRangeException also derives from ArgumentException and must likewise stay
        // ahead of the general catch.
        errorCode = "cp-ntp.results.error.host-name-too-long";
      }
      catch( ArgumentException )
      {
        errorCode = "cp-ntp.results.error.invalid-host-name";
      }
      catch( System.Net.Sockets.SocketException )
      {
        errorCode = "cp-ntp.results.error.dns-resolution-failure";
      }

      // Both success and failure reach DnsResult.Create. Exception types not caught above
      // propagate to the caller.
      return DnsResult.Create( errorCode, hostName, address, dnsTime );
    }
  }
}
