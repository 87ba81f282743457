/*
 * Declares a contract that exposes an untyped key value for an object.
 */
namespace MivoRia.Api.Insight.Core
{
	public interface IKey
	{
		object Key { get; }
	}
}
