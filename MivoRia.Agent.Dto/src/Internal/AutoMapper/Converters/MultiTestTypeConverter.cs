/*
 * Maps an INodeToNodeInfo to an IMultiTestType, using the destination it is given or a new one
 * from the injected factory. Address goes through context.Mapper, while NodeId becomes the NodeId
 * value type through the private TypeDescriptor-based helper. A CustomConverterException from
 * either step is rethrown as DtoConversionException.
 */
using System;
using System.ComponentModel;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters {
  internal class MultiTestTypeConverter : ITypeConverter<INodeToNodeInfo,IMultiTestType> {

    IDtoEntityFactory _factory;

    public MultiTestTypeConverter(IDtoEntityFactory factory) {
      _factory = factory;
    }

    public IMultiTestType Convert(INodeToNodeInfo src, IMultiTestType dst, ResolutionContext context) {
      // Creation comes before the null check, so a null source yields an empty factory-made
      // IMultiTestType.
      if (dst == null) dst = _factory.Create<IMultiTestType>();
      if (src == null) return dst;

      var dest = (IMultiTestTypeMutable)dst;

      try { dest.Address = context.Mapper.Map<string>(src.Address); }
      catch (CustomConverterException e) { throw new DtoConversionException("INodeToNodeInfo", "Address", typeof(String).FullName, src.Address, "IMultiTestType", "Address", typeof(string), e); }

      // The exception records the source as Int32. In the helper, a null value gives
      // default(NodeId); otherwise NodeId's TypeConverter, or Convert.ChangeType as a fallback,
      // performs the conversion.
      try { dest.NodeId = ConvertWithTypeConverter<MivoRia.Agent.Domain.ValueTypes.Tests.NodeId>(src.NodeId); }
      catch (CustomConverterException e) { throw new DtoConversionException("INodeToNodeInfo", "NodeId", typeof(Int32).FullName, src.NodeId, "IMultiTestType", "NodeId", typeof(MivoRia.Agent.Domain.ValueTypes.Tests.NodeId), e); }


      return dst;
    }

    private T ConvertWithTypeConverter<T>(object srcValue) {
      if (srcValue == null) return default(T);
      var targetType = typeof(T);
      var converter = TypeDescriptor.GetConverter(targetType);
      if (converter.CanConvertFrom(srcValue.GetType())) {
        return (T)converter.ConvertFrom(srcValue);
      }
      return (T)System.Convert.ChangeType(srcValue, typeof(T));
    }

  }
}
