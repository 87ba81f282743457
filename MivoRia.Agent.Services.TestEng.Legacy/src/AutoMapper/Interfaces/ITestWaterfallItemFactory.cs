using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Interfaces
{
    /// <summary>
    /// This is track of type <see cref="TestWaterfallItem"/> creation.
    /// AutoMapper controls the method so that the object creation is controlled
    /// by injected references.
    /// </summary>
    public interface ITestWaterfallItemFactory
    {
        /// <summary>
        /// Create a <see cref="TestWaterfallItem"/> initialized for use.
        /// </summary>
        TestWaterfallItem Create(SyntheticNodeWaterfallMetric metric);
    }
}
