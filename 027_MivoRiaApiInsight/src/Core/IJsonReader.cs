/*
 * Declares a contract for reading an object's state from a JsonObject.
 */
namespace MivoRia.Api.Insight.Core
{
	public interface IJsonReader
	{
		void Read(JsonObject reader);
	}
}
