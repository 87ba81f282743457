/*
 * Fills an IEmulatedPlusTest from an ISyntheticNodeTest when AutoMapper runs this type converter.
 * Convert reuses the destination it is given, or asks the injected factory for a new one, then
 * casts it to its mutable interface and assigns each property through context.Mapper. How each
 * member type is converted therefore depends on the surrounding mapper configuration. Flat source
 * fields feed the user agent, HAR, frequency, throttle and post-format properties, while Test,
 * WebHookPublishSettings and TestManagement are each mapped from the whole source object. A
 * CustomConverterException from any step is rethrown as DtoConversionException, so the first
 * failing step ends the conversion.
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
  internal class EmulatedPlusTestConverter : ITypeConverter<ISyntheticNodeTest,IEmulatedPlusTest> {

    /// <summary>
    /// Builds the destination when AutoMapper passes none; it is set once in the constructor.
    /// </summary>
    IDtoEntityFactory _factory;

    public EmulatedPlusTestConverter(IDtoEntityFactory factory) {
      _factory = factory;
    }

    public IEmulatedPlusTest Convert(ISyntheticNodeTest src, IEmulatedPlusTest dst, ResolutionContext context) {
      // The destination is created before the null-source check, so a null source yields an empty
      // factory-built IEmulatedPlusTest rather than null.
      if (dst == null) dst = _factory.Create<IEmulatedPlusTest>();
      if (src == null) return dst;

      // The setters live on the mutable interface, so dst must implement IEmulatedPlusTestMutable;
      // a caller-supplied object that does not makes this cast throw InvalidCastException.
      var dest = (IEmulatedPlusTestMutable)dst;

      // Each assignment has its own try so the exception can name the member that failed. The
      // arguments are the source type name, source member, source member type, its value,
      // destination type name, destination member, destination type and the inner exception. Only
      // CustomConverterException is wrapped; other exceptions propagate as thrown, and properties
      // assigned before the failure stay set on dest.
      try { dest.UserAgentString = context.Mapper.Map<string>(src.EmulatedPlusUserAgentString); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "EmulatedPlusUserAgentString", typeof(String).FullName, src.EmulatedPlusUserAgentString, "IEmulatedPlusTest", "UserAgentString", typeof(string), e); }

      try { dest.UserAgentType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableUserAgentType>(src.EmulatedPlusUserAgentType); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "EmulatedPlusUserAgentType", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableUserAgentType).FullName, src.EmulatedPlusUserAgentType, "IEmulatedPlusTest", "UserAgentType", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableUserAgentType), e); }

      // The exception records the source member as IMiniHarLog, so this step relies on the mapper
      // configuration knowing how to turn that type into ITestHar.
      try { dest.MiniHar = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestHar>(src.MiniHarLogObject); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "MiniHarLogObject", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IMiniHarLog).FullName, src.MiniHarLogObject, "IEmulatedPlusTest", "MiniHar", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestHar), e); }

      try { dest.ContinuousFrequencyMSec = context.Mapper.Map<Int16>(src.ContinuousFrequencyMSec); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "ContinuousFrequencyMSec", typeof(Int16).FullName, src.ContinuousFrequencyMSec, "IEmulatedPlusTest", "ContinuousFrequencyMSec", typeof(Int16), e); }

      try { dest.BandwidthThrottleSettings = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.IBandwidthThrottleSettings>(src.BandwidthThrottleSettings); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "BandwidthThrottleSettings", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings).FullName, src.BandwidthThrottleSettings, "IEmulatedPlusTest", "BandwidthThrottleSettings", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.IBandwidthThrottleSettings), e); }

      try { dest.RequestPostDataFormatType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTextFormatType>(src.RequestPostDataFormatType); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "RequestPostDataFormatType", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTextFormatType).FullName, src.RequestPostDataFormatType, "IEmulatedPlusTest", "RequestPostDataFormatType", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTextFormatType), e); }

      // This step and the next two map the whole source object into a nested settings object
      // rather than reading a single field, which is why the exception's source member name is an
      // empty string.
      try { dest.Test = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestSettings>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "IEmulatedPlusTest", "Test", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestSettings), e); }

      try { dest.WebHookPublishSettings = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "IEmulatedPlusTest", "WebHookPublishSettings", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings), e); }

      try { dest.TestManagement = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src); }
      catch (CustomConverterException e) { throw new DtoConversionException("ISyntheticNodeTest", "", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).FullName, src, "IEmulatedPlusTest", "TestManagement", typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement), e); }


      // Returns dst, the same instance that was filled through the dest cast.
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
