/*
 * Exposes the AdditionalConfigurationData string, mapped by attribute to the property of the same
 * name on ISyntheticNodeTest.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[CpAddon]
[SourceEntityMapping( typeof( ISyntheticNodeTest ) )]
public interface IAdditionalConfigurationDataFeature
{
    [SourceEntityMapping( typeof( ISyntheticNodeTest ), PropertyName = "AdditionalConfigurationData" )]
    string AdditionalConfigurationData { get; }
}
