/*
 * Declares the additional monitor kinds, including None, and the ICMP, UDP or TCP protocol
 * choices.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
   public enum AvailableAdditionalMonitor
   {
      None,
      TraceRoute,
      Ping,
   }

   public enum AvailableAdditionalMonitorProtocol
   {
      ICMP,     // default
      UDP,
      TCP
   }
}
