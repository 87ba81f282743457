/*
 * Pairs AutoMapper's resolver interface with a static Resolve that maps monitor test results to
 * PingData. The interface method returns whatever the static method gives, which is null for every
 * input.
 */
#region using
using AutoMapper;

using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Agent.Monitor.Domain.Entities;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
	internal class PingDataResolver : IMemberValueResolver<object, object, IMonitorTestResults, PingData>
	{
		public PingData Resolve(object source, object destinationi, IMonitorTestResults sourceMember, PingData destinationMember, ResolutionContext context)
		{
			return Resolve(sourceMember);
		}

		public static PingData Resolve(IMonitorTestResults sourceMember)
		{
			PingData value = null;

			return value;
		}
	}
}
