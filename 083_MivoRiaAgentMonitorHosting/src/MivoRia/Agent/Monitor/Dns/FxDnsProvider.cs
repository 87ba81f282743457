using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Dns
{
   /// <summary>
   /// an <see cref="IDnsResolverProvider" /> implementation based on the facilities provided by the .NET Framework.
   /// </summary>
   public class FxDnsProvider : IDnsResolverProvider3
   {
      [Obsolete("[XPLAT] Portability issue.")]
      private const int WSANO_DATA = 11004;

      /// <summary>
      /// The cast from the constructor's ITimingProvider means every timing provider passed in must
      /// also implement ITimingProvider2.
      /// </summary>
      private ITimingProvider2 _timingProvider2;

      /// <summary>
      /// Instantiate FxDnsProvider.
      /// </summary>
      /// <param name="timingProvider"></param>
      public FxDnsProvider(ITimingProvider timingProvider)
      {
         // A provider that lacks ITimingProvider2 makes this cast throw InvalidCastException
         // during construction.
         _timingProvider2 = (ITimingProvider2)timingProvider;
      }


      /// <inheritdoc />
      public IPAddress[] GetHostAddresses(string hostNameOrAddress)
      {
         return Dns.GetHostAddresses(hostNameOrAddress);
      }


      /// <inheritdoc />
      public Tuple<TimeFrame, IPAddress> TimedResolveHost(string hostNameOrAddress, DnsAddressSelectionStrategy addressSelectStrategy)
      {
         // The resolution runs through the non-throwing path, and any captured failure is rethrown
         // here, so both entry points share one timing and selection path.
         var details = SafeTimedResolveHost(hostNameOrAddress, addressSelectStrategy);
         var time = details.Item1;
         var address = details.Item2;
         var ex = details.Item3;

         // Rethrowing the captured exception object resets its stack trace to this method.
         if (ex != null)
            throw ex;

         return Tuple.Create(time, address);
      }


      /// <inheritdoc />
      public (TimeFrame, IPAddress, Exception) SafeTimedResolveHost(string hostNameOrAddress, DnsAddressSelectionStrategy addressSelectStrategy)
      {
         
         IPAddress[] addrs = null;
         IPAddress resolvedAddress = null;

         // The lambda assigns addrs, so addrs stays null when the lookup throws; in that case the
         // exception travels in the tuple and the timing still covers the failed attempt.
         var (timing, ex) = _timingProvider2.SafeTimeExecution(() => addrs = GetHostAddresses(hostNameOrAddress));

         if(addrs != null)
         {
            // SelectAddress runs outside the timed and guarded call; an empty result is returned
            // in the tuple.
            try
            {
               resolvedAddress = SelectAddress(addrs, addressSelectStrategy);
            }
            catch(SocketException selectEx)
            {
               ex = selectEx;
            }
         }
         
         return (timing, resolvedAddress, ex);
      }

      public (TimeFrame, IPAddress, Exception) SafeTimedResolveHostUsingDnsServer(IPEndPoint dnsServer, string hostNameOrAddress, AddressFamily hostAddressFamily, DnsAddressSelectionStrategy addressSelectStrategy, System.Threading.CancellationToken cancellationToken)
      {
         // Not supported on this legacy Agent .NET implementation as the built-in .NET DNS implementation lacks this functionality.
         // This provider will be supported only in the Harmony stack, where this functionality comes built-in.
         TimeFrame timing = TimeFrame.Invalid;
         IPAddress address = null;
         // The exception is returned, not thrown, so callers must check the third item even though
         // timing is Invalid.
         Exception ex = new NotImplementedException("Method intended for Harmony stack only, not to be called in legacy Agent.");

         return (timing, address, ex);
      }



      private IPAddress SelectAddress(IPAddress[] addrs, DnsAddressSelectionStrategy addressSelectionStrategy)
      {
         // An empty address list becomes a SocketException with the no-data code, so callers see a
         // socket error instead of a null address.
         if(addrs.Length == 0)
         {
            throw new SocketException(WSANO_DATA);
         }

         switch(addressSelectionStrategy)
         {
            // Unknown strategy values fall back to the first address.
            default:
            case DnsAddressSelectionStrategy.FirstAvailableAddress:
               return addrs.First();

            case DnsAddressSelectionStrategy.LastAvailableAddress:
               return addrs.Last();

            case DnsAddressSelectionStrategy.RandomAddress:
               // A new Random is created on every call; calls close together may share a seed and
               // pick the same index.
               var rand = new Random();
               // Next(n) returns 0 to n-1, so with 3 addresses the index is 0, 1 or 2.
               int index = rand.Next(addrs.Length);
               return addrs[index];


         }

      }

      
   }
}
