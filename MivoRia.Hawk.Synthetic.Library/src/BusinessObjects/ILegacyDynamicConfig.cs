/*
 * Internal contract that exposes the current synthetic node configuration data as a get-only
 * property.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    internal interface ILegacyDynamicConfig
    {
        SyntheticNodeConfigurationData CurrentConfigData { get; }
    }
}
