/*
 * Builds a BaseTestListConverter whose test filter comes from an ILegacyMonoTestFilterFactory
 * rather than being passed in. The constructor calls the static CreateTestFilter before the base
 * constructor runs, then hands the created filter and the serializer to the base.
 */
using AutoMapper;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Dto.Interfaces.Factories;
using MivoRia.Agent.Dto.Internal.AutoMapper.Converters;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk;
using System;

namespace MivoRia.Agent.Dto
{
    internal class BaseTestListConverter2 : BaseTestListConverter
    {
        public BaseTestListConverter2(ISerializer serializer, ILegacyMonoTestFilterFactory testFilterFactory) : base(CreateTestFilter(testFilterFactory), serializer)
        { }

        protected static ILegacyMonoTestFilter CreateTestFilter(ILegacyMonoTestFilterFactory filterFactory)
        {
            // A null factory throws here, before the base constructor is reached.
            if (filterFactory is null) throw new ArgumentNullException(nameof(filterFactory));

            return filterFactory.Create();
        }
    }
}
