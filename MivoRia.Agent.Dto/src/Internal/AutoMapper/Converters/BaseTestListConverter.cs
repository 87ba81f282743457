/*
 * Converts a whole batch of synthetic node tests into a list of test-and-exception pairs. Convert
 * checks that all three parts of the source tuple are present and non-empty. It then places the
 * test list and the matching entity dictionaries in the resolution context, and lets the mapper
 * convert the test list as a whole.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using System.Linq;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Dto.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    internal class BaseTestListConverter : ITypeConverter<Tuple<IList<ISyntheticNodeTest>, IList<IReadOnlyDictionary<int, object>>, byte[]>, IList<Tuple<IBaseTest, Exception>>>
    {
        public BaseTestListConverter(ILegacyMonoTestFilter filter, ISerializer serializer) { this.LegacyMonoTestFilter = filter; this.Serializer = serializer; }
        protected ILegacyMonoTestFilter LegacyMonoTestFilter { get; }
        protected ISerializer Serializer { get; }
        public IList<Tuple<IBaseTest, Exception>> Convert(Tuple<IList<ISyntheticNodeTest>, IList<IReadOnlyDictionary<int, object>>, byte[]> source, IList<Tuple<IBaseTest, Exception>> destination, ResolutionContext context)
        {
            if (source == null) { throw new ArgumentNullException("Null Tuple passed into Convert"); }
            if (source.Item1 == null) { throw new ArgumentNullException("Null IList passed into Convert"); }
            if (source.Item2 == null) { throw new ArgumentNullException("Null IList passed into Convert"); }
            if (source.Item3 == null) { throw new ArgumentNullException($"Null {typeof(byte[])} passed into {nameof(Convert)}"); }
            // Empty lists and an empty payload are rejected with ArgumentOutOfRangeException
            // before anything is stored in the context.
            if (!(0 < source.Item1.Count)) { throw new ArgumentOutOfRangeException("Empty test list passed into Convert"); }
            if (!(0 < source.Item2.Count)) { throw new ArgumentOutOfRangeException("Empty entity list passed into Convert"); }
            if (source.Item3.Length == 0) { throw new ArgumentOutOfRangeException("Empty payload passed into Convert"); }

            var tests = source.Item1;
            var entities = source.Item2;
            // Both lists go into the context items under fixed string keys, so converters running
            // within this mapping call can look them up. The key strings must match wherever they
            // are read.
            context.Items["SourceDictionaries"] = entities;
            context.Items["SourceTests"] = tests;
            try
            {
                destination = (IList<Tuple<IBaseTest, Exception>>)context.Mapper.Map(tests, destination, typeof(IList<ISyntheticNodeTest>), typeof(IList<Tuple<IBaseTest, Exception>>));
            }
            catch (Exception ex)
            {
                // Every exception from the nested mapping is wrapped, so callers see a single
                // DtoConversionException for a failed batch. The cause becomes the inner exception
                // and no source value is given.
                throw new DtoConversionException
                (
                    sourceEntityName: "Tuple",
                    sourcePropertyName: "",
                    sourcePropertyType: typeof(Tuple<IList<ISyntheticNodeTest>, IList<IReadOnlyDictionary<int, object>>, byte[]>).ToString(),
                    sourceValue: null,
                    targetEntityName: "IList",
                    targetPropertyName: "",
                    targetPropertyType: typeof(IList<Tuple<IBaseTest, Exception>>),
                    innerException: ex
                );
            }
            return destination;
        }
    }
}
