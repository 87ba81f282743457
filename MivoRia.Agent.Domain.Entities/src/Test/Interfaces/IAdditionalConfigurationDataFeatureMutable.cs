/*
 * Settable counterpart of the AdditionalConfigurationData feature, declared without any source
 * mapping.
 */
namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[CpAddon]
public interface IAdditionalConfigurationDataFeatureMutable
{
    string AdditionalConfigurationData { get; set; }
}
