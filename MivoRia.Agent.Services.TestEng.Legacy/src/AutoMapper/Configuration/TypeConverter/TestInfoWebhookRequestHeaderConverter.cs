/*
 * Copies a request header definition onto its feeder flyweight, four fields one to one, and
 * creates the flyweight when AutoMapper supplies none.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;


namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter
{
    public class TestInfoWebhookRequestHeaderConverter : ITypeConverter<TestInfoRequestHeader, FeederAssociatedRequestHeaderFlyweight>
    {
        public FeederAssociatedRequestHeaderFlyweight Convert(TestInfoRequestHeader source, FeederAssociatedRequestHeaderFlyweight destination, ResolutionContext context)
        {
            if (destination == null)
                destination = new FeederAssociatedRequestHeaderFlyweight();

            // ChildHostPattern, HeaderName and RequestValue are copied as given, nulls included.
            destination.ChildHostPattern = source.ChildHostPattern;
            destination.HeaderName = source.HeaderName;
            // The names differ here: the source's RequestHeaderId feeds the destination's
            // RequestHeaderTypeId.
            destination.RequestHeaderTypeId = source.RequestHeaderId;
            destination.RequestValue = source.RequestValue;

            return destination;
        }
    }
}
