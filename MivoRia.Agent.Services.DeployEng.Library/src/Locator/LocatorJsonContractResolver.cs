/*
 * Json.NET contract resolver that adds nothing to the behavior of DefaultContractResolver.
 */
using Newtonsoft.Json.Serialization;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    internal class LocatorJsonContractResolver : DefaultContractResolver
    {
        public LocatorJsonContractResolver()
        {

        }
    }
}
