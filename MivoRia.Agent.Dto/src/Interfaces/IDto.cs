/*
 * Contract for mapping one entity type into another, chosen by type arguments.
 */
namespace MivoRia.Agent.Dto.Interfaces
{
	public interface IDto
	{
		TDst MapEntity<TSrc, TDst>(TSrc src);
	}
}
