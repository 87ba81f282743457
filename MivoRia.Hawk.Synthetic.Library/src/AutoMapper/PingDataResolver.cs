/*
 * Hands AutoMapper's call for a test-results member to a static Resolve that maps it to ping data.
 * Source, destination and context are ignored, so the static form can also be called directly.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
   public class PingDataResolver :
      IMemberValueResolver<Object, Object, IMonitorTestResults, PingData>
   {
      public PingData Resolve(Object source, Object destinationi, IMonitorTestResults sourceMember, PingData destinationMember, ResolutionContext context)
      {
         return Resolve(sourceMember);
      }

      public static PingData Resolve(IMonitorTestResults sourceMember)
      {
         return null;
      }
   }
}
