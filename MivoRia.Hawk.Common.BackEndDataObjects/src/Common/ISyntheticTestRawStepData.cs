/*
 * Extends raw test data to steps chained through NextStepData, each with a step name, its optional
 * DJB2 hash, a transaction failure string and a call forcing the name's serialization.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface ISyntheticTestRawStepData : ISyntheticTestRawData
	{
		ulong? HashDJB2StepName { get; }
		ISyntheticTestRawStepData NextStepData { get; set; }
		string StepName { get; set; }
		string TransactionCommandFailure { get; set; }

		void ForceStepNameSerialization();
	}
}
