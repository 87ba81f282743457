/*
 * Maps a MessagePack map keyed by integers onto a web page test queue, filling the given
 * destination or a factory-made one and converting each present key's value through the context
 * mapper.
 */
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class WebPageTestQueueConverter : ITypeConverter<object, IWebPageTestQueue>
    {
        /// <summary>
        ///     The factory for entity/value objects.
        /// </summary>
        protected IDtoEntityFactory Factory { get; }


        /// <summary>
        ///     Constructs a new instance of <see cref="WebPageTestQueueConverter" />.
        /// </summary>
        /// <param name="factory">The factory for entity/value objects.</param>
        public WebPageTestQueueConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }


        /// <inheritdoc />
        public IWebPageTestQueue Convert(object src, IWebPageTestQueue dst, ResolutionContext context)
        {
            // The cast throws InvalidCastException when the source is not an integer-keyed
            // dictionary.
            var dict = (IDictionary<int, object>)src;
            if (dst == null) dst = Factory.Create<IWebPageTestQueue>();
            // Properties are set through the mutable interface, so the factory's instance must
            // implement it or this cast throws.
            var mut = (IWebPageTestQueueMutable)dst;

            // Keys are checked independently; a missing key leaves that property as it was on a
            // reused destination.
            if (dict.TryGetValue(2, out var runningTests))
                mut.RunningTests = context.Mapper.Map<Dictionary<string, IWebPageTestRunData>>(runningTests);

            if (dict.TryGetValue(3, out var syntheticLocationId))
                mut.SyntheticLocationId = context.Mapper.Map<int>(syntheticLocationId);

            if (dict.TryGetValue(1, out var testData))
                mut.TestData = context.Mapper.Map<List<IWebPageTestRunData>>(testData);

            if (dict.TryGetValue(0, out var version))
                mut.Version = context.Mapper.Map<byte>(version);

            return dst;
        }
    }
}
