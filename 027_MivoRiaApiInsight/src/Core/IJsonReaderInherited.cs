/*
 * Adds a Read overload that takes an index, which it can advance.
 */
namespace MivoRia.Api.Insight.Core
{
	public interface IJsonReaderInherited : IJsonReader
	{
		void Read(JsonObject reader, ref int index);
	}
}
