/*
 * Fills an INtpTest from an ISyntheticNodeTest for AutoMapper. It reuses the destination passed
 * in, or creates one through the injected factory, and casts it to INtpTestMutable. It then maps
 * the whole source object three times, into Test, WebHookPublishSettings and TestManagement, each
 * through context.Mapper, so their contents depend on the mappings configured for those target
 * types. A CustomConverterException from any of the three is rethrown as DtoConversionException
 * with an empty source member name.
 */
using System;
using System.ComponentModel;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters {
  internal class NtpTestConverter : ITypeConverter<ISyntheticNodeTest,INtpTest> {

    IDtoEntityFactory _factory;

    public NtpTestConverter(IDtoEntityFactory factory) {
      _factory = factory;
    }

    public INtpTest Convert(ISyntheticNodeTest src, INtpTest dst, ResolutionContext context) {
      // Because creation comes before the null-source check, a null source returns an empty
      // INtpTest rather than null.
      if (dst == null) dst = _factory.Create<INtpTest>();
      if (src == null) return dst;

      // A destination that does not implement INtpTestMutable makes this cast throw
      // InvalidCastException.
      var dest = (INtpTestMutable)dst;

      try { dest.Test = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestSettings>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "INtpTest", "Test", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestSettings), e); }

      try { dest.WebHookPublishSettings = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "INtpTest", "WebHookPublishSettings", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings), e); }

      try { dest.TestManagement = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "INtpTest", "TestManagement", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement), e); }


      // The properties were set through dest on this same instance, so returning dst hands back
      // the filled object.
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
