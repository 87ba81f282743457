/*
 * Supplies the JSON converter for IBandwidthThrottleSettings, paired with its
 * BandwidthThrottleSettings model; the generic base does the work and receives the injected object
 * factory.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class BandwidthThrottleSettingsJsonConverter : MessageEntityJsonConverter<IBandwidthThrottleSettings, BandwidthThrottleSettings>
    {
        #region Public Constructor(s)

        public BandwidthThrottleSettingsJsonConverter(IObjectFactory factory) : base(factory) { }

        #endregion
    }
}
