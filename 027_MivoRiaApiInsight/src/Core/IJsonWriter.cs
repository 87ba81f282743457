/*
 * Declares a contract for writing an object's state out to a JsonObject.
 */
namespace MivoRia.Api.Insight.Core
{
	public interface IJsonWriter
	{
		void Write(out JsonObject writer);
	}
}
