/*
 * Builds an IFtpTest from an ISyntheticNodeTest for AutoMapper, using the destination it is given
 * or one from the injected factory. The upload size becomes the Bytes value type through the
 * private ConvertWithTypeConverter helper, which relies on .NET TypeDescriptor converters. The
 * flags and the nested Test, WebHookPublishSettings and TestManagement objects go through
 * context.Mapper, and the three nested objects are mapped from the whole source. A
 * CustomConverterException from any step becomes DtoConversionException naming the members
 * involved.
 */
using System;
using System.ComponentModel;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters {
  internal class FtpTestConverter : ITypeConverter<ISyntheticNodeTest,IFtpTest> {

    IDtoEntityFactory _factory;

    public FtpTestConverter(IDtoEntityFactory factory) {
      _factory = factory;
    }

    public IFtpTest Convert(ISyntheticNodeTest src, IFtpTest dst, ResolutionContext context) {
      // The destination is created before the null-source check, so a null source gives an empty
      // IFtpTest, never null.
      if (dst == null) dst = _factory.Create<IFtpTest>();
      if (src == null) return dst;

      var dest = (IFtpTestMutable)dst;

      // This step uses the local helper rather than the mapper, and the exception records the
      // source as Int32. Only CustomConverterException is wrapped, so an InvalidCastException
      // raised inside the helper propagates unwrapped.
      try { dest.UploadFileSize = ConvertWithTypeConverter<MivoRia.Agent.Domain.ValueTypes.General.Bytes>(src.FtpTestUploadFileSize); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "FtpTestUploadFileSize", typeof(Int32).FullName, src.FtpTestUploadFileSize, "IFtpTest", "UploadFileSize", typeof(MivoRia.Agent.Domain.ValueTypes.General.Bytes), e); }

      try { dest.Test = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestSettings>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "IFtpTest", "Test", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestSettings), e); }

      try { dest.WebHookPublishSettings = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "IFtpTest", "WebHookPublishSettings", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings), e); }

      try { dest.TestManagement = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "IFtpTest", "TestManagement", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement), e); }

      try { dest.FtpTestBitFlags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag>(src.FtpTestBitFlags); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "FtpTestBitFlags", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag).FullName, src.FtpTestBitFlags, "IFtpTest", "FtpTestBitFlags", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag), e); }


      return dst;
    }

    /// <summary>
    /// Converts a boxed value to T, and a null value gives default(T). Otherwise the TypeConverter
    /// for T is used when it accepts the value's runtime type: for example, an Int32 upload size of
    /// 1024 goes to the Bytes converter's ConvertFrom if that converter reports
    /// CanConvertFrom(Int32). If it does not, Convert.ChangeType is tried, which needs the value to
    /// implement IConvertible.
    /// </summary>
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
