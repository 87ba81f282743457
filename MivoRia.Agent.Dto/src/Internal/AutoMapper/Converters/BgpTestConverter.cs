/*
 * Builds an IBgpTest from an ISyntheticNodeTest as an AutoMapper type converter, filling three
 * sub-objects by mapping the whole source through the context's mapper. The destination comes from
 * the factory when none is given, and a null source yields that empty destination. A
 * custom-converter failure in any sub-map is rethrown as a DtoConversionException that names the
 * destination property and its target type.
 */
namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters;

using System.ComponentModel;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;

using MivoRia.Agent.Serializer.Exceptions;

using MivoRia.Agent.Serializer.Interfaces;

using global::AutoMapper;

internal class BgpTestConverter : ITypeConverter<ISyntheticNodeTest, IBgpTest>
{
    /// <summary>
    /// Supplies the destination instance when AutoMapper asks for a new object instead of mapping
    /// onto an existing one.
    /// </summary>
    private IDtoEntityFactory _factory;

    public BgpTestConverter(IDtoEntityFactory
        factory) => _factory = factory;

    public IBgpTest Convert(ISyntheticNodeTest
        src, IBgpTest dst, ResolutionContext
        context)
    {
        if (dst == null)
        {
            dst = this._factory.Create<IBgpTest>();
        }

        // A null source still returns an instance, never null.
        if (src == null)
        {
            return dst;
        }

        // The destination must implement IBgpTestMutable, whether it came from the factory or the
        // caller; otherwise this cast throws.
        var dstImpl = (IBgpTestMutable)dst;
        try
        {
            // Each sub-map takes the entire source, so every target interface needs its own
            // mapping registered from ISyntheticNodeTest.
            dstImpl.Test = context.Mapper.Map<ITestSettings>(src);
        }
        catch (CustomConverterException ex)
        {
            // Only CustomConverterException is wrapped here; any other exception propagates
            // unchanged, and later properties stay unset.
            throw new DtoConversionException("ISyntheticNodeTest",
                "",
                "MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src,
                "IBgpTest",
                "Test",
                typeof(ITestSettings),
                ex);
        }

        try
        {
            dstImpl.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("ISyntheticNodeTest",
                "",
                "MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src,
                "IBgpTest",
                "WebHookPublishSettings",
                typeof(IWebHookPublishSettings),
                ex);
        }

        try
        {
            dstImpl.TestManagement = context.Mapper.Map<ITestManagement>(src);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("ISyntheticNodeTest",
                "",
                "MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src,
                "IBgpTest",
                "TestManagement",
                typeof(ITestManagement),
                ex);
        }

        return dst;
    }

    private T ConvertWithTypeConverter<T>(object srcValue)
    {
        if (srcValue == null)
        {
            return default(T);
        }

        var converter = TypeDescriptor.GetConverter(typeof(T));
        if (converter.CanConvertFrom(srcValue.GetType()))
        {
            var converted = (T)converter.ConvertFrom(srcValue);
            return converted;
        }

        var changed = (T)System.Convert.ChangeType(srcValue, typeof(T));
        return changed;
    }
}
