/*
 * Common feeder job contract: a name, flags naming the machines that receive the feed, a way to
 * add configuration parameters for an application type, and a reset.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IFeederGenericJob
	{
		string FeederName { get; }
		FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed { get; }

		void AddParameters(AvailableApplicationType applicationType, ConfigParameterContainer parameters);
		void Reset();
	}
}
