/*
 * Converts an original URL and a display URL string into a mapped URL.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

public interface IEndPointMappingProvider
{
    Uri ConvertToMivoriaUrl(Uri originalUrl, string requestDisplayUrlStr);
}
