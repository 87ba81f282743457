/*
 * Fills an IImapTest from an ISyntheticNodeTest for AutoMapper, reusing the destination it is
 * given or creating one through the injected factory. Every property is assigned through
 * context.Mapper. Test, WebHookPublishSettings and TestManagement are each mapped from the whole
 * source object, and FtpTestBitFlags comes from the source field of the same name. A
 * CustomConverterException from any step is rethrown as DtoConversionException, ending the
 * conversion with earlier properties already set.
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
  internal class ImapTestConverter : ITypeConverter<ISyntheticNodeTest,IImapTest> {

    IDtoEntityFactory _factory;

    public ImapTestConverter(IDtoEntityFactory factory) {
      _factory = factory;
    }

    public IImapTest Convert(ISyntheticNodeTest src, IImapTest dst, ResolutionContext context) {
      // Creation comes before the null check, so a null source returns an empty factory-built
      // IImapTest.
      if (dst == null) dst = _factory.Create<IImapTest>();
      if (src == null) return dst;

      // dst must implement IImapTestMutable; otherwise this cast throws InvalidCastException.
      var dest = (IImapTestMutable)dst;

      // Whole-object mappings record an empty string as the source member in the exception, since
      // no single field is read.
      try { dest.Test = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestSettings>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "IImapTest", "Test", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestSettings), e); }

      try { dest.WebHookPublishSettings = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "IImapTest", "WebHookPublishSettings", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings), e); }

      try { dest.TestManagement = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "IImapTest", "TestManagement", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement), e); }

      // The exception records AvailableFtpTestFlag as both the source and the destination type of
      // this value.
      try { dest.FtpTestBitFlags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag>(src.FtpTestBitFlags); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "FtpTestBitFlags", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag).FullName, src.FtpTestBitFlags, "IImapTest", "FtpTestBitFlags", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag), e); }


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
