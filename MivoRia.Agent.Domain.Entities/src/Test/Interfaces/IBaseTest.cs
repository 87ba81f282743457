/*
 * Groups a test's settings, webhook publish settings and management data. The interface-level
 * mapping to ISyntheticNodeTest is flagged ManualImplementation, and no member gives a
 * PropertyName.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[SourceEntityMapping( typeof( ISyntheticNodeTest ), ManualImplementation = true )]
public interface IBaseTest
{
    [SourceEntityMapping( typeof( ISyntheticNodeTest ) )]
    ITestSettings Test { get; }

    [SourceEntityMapping( typeof( ISyntheticNodeTest ) )]
    IWebHookPublishSettings WebHookPublishSettings { get; }

    [SourceEntityMapping( typeof( ISyntheticNodeTest ) )]
    ITestManagement TestManagement { get; }
}
