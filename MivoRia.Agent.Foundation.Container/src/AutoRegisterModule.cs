using Autofac;

namespace MivoRia.Agent.Foundation.Container
{
    /// <summary>
    /// A base class used to single out modules that need to be automatically registered when building the
    /// container.
    /// </summary>
    /// <remarks>
    /// In addition to auto registering any modules that inherit from this class in the current entry assembly,
    /// all auto register modules that are in assemblies of the current AppContext's dependency assemblies.
    /// This allows for auto register modules to be shared amongst projects. For example, a shared project
    /// may contain a global utility type registered with an auto register module. When that shared project
    /// is referenced by an executable project, the auto register module defined in the shared project will
    /// also be registered.
    /// </remarks>
    public abstract class AutoRegisterModule : Module
    {
        /// <summary>
        /// Protected so only derived modules can be created; assembly module scanning finds
        /// concrete subclasses by this base type.
        /// </summary>
        protected AutoRegisterModule()
        {
        }
    }
}
