/*
 * Converts an INodeToNodeInfo into an IMultiTest for AutoMapper: it reuses the given destination
 * or creates one from the injected factory, then fills it through the mutable interface, mapping
 * the address with the context's mapper and the node id with a TypeDescriptor-based helper.
 */
using System.ComponentModel;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using AutoMapper;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    internal class MultiTestConverter : ITypeConverter<INodeToNodeInfo, IMultiTest>
    {
        // Field
        
        private IDtoEntityFactory _factory;
        
        // Constructor

        public MultiTestConverter(IDtoEntityFactory factory)
        {
            _factory = factory;
        }

        // ITypeConverter<INodeToNodeInfo, IMultiTest> Implementation

        public IMultiTest Convert(INodeToNodeInfo src, IMultiTest dst, ResolutionContext context)
        {
            // A missing destination is created first, so the result is non-null even when src is
            // null.
            if (dst == null)
                dst = _factory.Create<IMultiTest>();
                
            if (src == null)
                return dst;

            // We need to do it slowly so as to keep MultiTest as immutable as possible

            var multiTest = (IMultiTestMutable) dst;
            multiTest.Address = context.Mapper.Map<string>(src.Address);
            // A null src.NodeId yields default(NodeId).
            multiTest.NodeId = ConvertWithTypeConverter<Domain.ValueTypes.Tests.NodeId>(src.NodeId);

            return dst;
        }

        // Helper

        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) return default;

            var converter = TypeDescriptor.GetConverter(typeof(T));
            // A registered TypeDescriptor converter for T takes precedence; otherwise ChangeType
            // needs srcValue to be IConvertible or already a T.
            if (converter.CanConvertFrom(srcValue.GetType()))
                return (T)converter.ConvertFrom(srcValue);
            return (T) System.Convert.ChangeType(srcValue, typeof(T));
        }
    }
}
