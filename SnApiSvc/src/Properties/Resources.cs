using System.Resources;

namespace MivoRia.Hawk.Agent.Service.Api.Properties
{
    /// <summary>
    /// The API's string resources (the mock-up test results named in ActorBase). The .resx that
    /// held them is not in the tree, so GetString finds nothing; mock-up mode is never switched on.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ??= new ResourceManager("MivoRia.Hawk.Agent.Service.Api.Properties.Resources", typeof(Resources).Assembly);
    }
}
