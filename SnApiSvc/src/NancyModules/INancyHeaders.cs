/*
 * Contract for assigning headers using the given Nancy request context.
 */
namespace MivoRia.Hawk.Agent.Service.Api.NancyModules
{
    using Nancy;

    public interface INancyHeaders
    {
        void AssignHeaders(NancyContext Context);
    }
}
