/*
 * Contract that decides whether a given synthetic node test counts as a legacy test.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Agent.Dto.Interfaces
{
	public interface ILegacyMonoTestFilter
	{
		bool IsLegacyMonoTest(ISyntheticNodeTest test);
	}
}
