using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Interfaces
{
    /// <summary>
    /// This is track of type <see cref="SyntheticNodeWaterfallMetric"/> creation.
    /// AutoMapper controls the method so that the object creation is controlled
    /// by injected references.
    /// </summary>
    public interface ISyntheticNodeWaterfallMetricFactory
    {
        /// <summary>
        /// Create a <see cref="SyntheticNodeWaterfallMetric"/> initialized for use.
        /// </summary>
        SyntheticNodeWaterfallMetric Create();
    }
}
