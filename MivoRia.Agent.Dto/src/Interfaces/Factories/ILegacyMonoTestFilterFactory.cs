using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Dto.Interfaces.Factories
{
    /// <summary>
    /// The factory implementing this interface exists for all the services supporting MonoTest styled test descriptors
    /// </summary>
    public interface ILegacyMonoTestFilterFactory
    {
        /// <summary>
        /// Each call yields a filter for older single-test descriptors, so services handling that
        /// format depend on this factory.
        /// </summary>
        ILegacyMonoTestFilter Create();
    }
}
