/*
 * Copies an IFeederCustomTestDataElementFlyweight into an ICustomDataElement for AutoMapper.
 * Convert fills the supplied or factory-created destination through ICustomDataElementMutable and
 * maps each field with the current mapper. A CustomConverterException on any field becomes a
 * DtoConversionException that names the field on both sides. Most fields are enums or ints, but
 * DataFormat changes shape, from the source's string to a Regex.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;
using System;
using AutoMapper;
using System.ComponentModel;


namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
internal class CustomDataElementConverter : ITypeConverter<IFeederCustomTestDataElementFlyweight, ICustomDataElement>
{
    private IDtoEntityFactory _factory;

    public CustomDataElementConverter(IDtoEntityFactory factory)
    {
        _factory = factory;
    }

    public ICustomDataElement Convert(IFeederCustomTestDataElementFlyweight src, ICustomDataElement dst, ResolutionContext context)
    {
        // As in the sibling converters, a missing destination is built before the null-source
        // check, so the result is never null.
        if (dst == null) dst = _factory.Create<ICustomDataElement>();

        if (src == null) return dst;

        var dst_typed = (ICustomDataElementMutable)(dst);

        try
        {
            dst_typed.DataBitFlags = context.Mapper.Map<AvailableCustomTestDataFlags>(src.DataBitFlags);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederCustomTestDataElementFlyweight", "DataBitFlags", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableCustomTestDataFlags", src.DataBitFlags, "ICustomDataElement", "DataBitFlags", typeof(AvailableCustomTestDataFlags), ex);
        }

        try
        {
            // The string-to-Regex step is left to whatever map the current mapper holds for that
            // pair. Only a CustomConverterException from it is wrapped below; any other exception
            // passes through unchanged.
            dst_typed.DataFormat = context.Mapper.Map<System.Text.RegularExpressions.Regex>(src.DataFormat);
        }
        catch (CustomConverterException ex)
        {
            // Unlike the enum fields, the source type text here is System.String while the
            // destination Type is Regex, so the exception records both sides of the change.
            throw new DtoConversionException("IFeederCustomTestDataElementFlyweight", "DataFormat", "System.String", src.DataFormat, "ICustomDataElement", "DataFormat", typeof(System.Text.RegularExpressions.Regex), ex);
        }

        try
        {
            dst_typed.DataType = context.Mapper.Map<AvailableCustomTestDataType>(src.DataType);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederCustomTestDataElementFlyweight", "DataType", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableCustomTestDataType", src.DataType, "ICustomDataElement", "DataType", typeof(AvailableCustomTestDataType), ex);
        }

        try
        {
            dst_typed.Id = context.Mapper.Map<int>(src.Id);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederCustomTestDataElementFlyweight", "Id", "System.Int32", src.Id, "ICustomDataElement", "Id", typeof(Int32), ex);
        }

        try
        {
            dst_typed.InsightModuleDataType = context.Mapper.Map<AvailableInsightModuleDataType>(src.InsightModuleDataType);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederCustomTestDataElementFlyweight", "InsightModuleDataType", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableInsightModuleDataType", src.InsightModuleDataType, "ICustomDataElement", "InsightModuleDataType", typeof(AvailableInsightModuleDataType), ex);
        }

        try
        {
            dst_typed.SourceType = context.Mapper.Map<AvailableCustomTestDataSourceType>(src.SourceType);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederCustomTestDataElementFlyweight", "SourceType", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableCustomTestDataSourceType", src.SourceType, "ICustomDataElement", "SourceType", typeof(AvailableCustomTestDataSourceType), ex);
        }
        // Fields are written in the order above. If one throws, the fields before it stay set on a
        // caller-supplied dst.
        return dst;
    }

    private T ConvertWithTypeConverter<T>(object srcValue)
    {
        // Returns default(T) for null. Otherwise it prefers the TypeDescriptor converter for T
        // when that converter accepts the value's runtime type, and falls back to
        // Convert.ChangeType. For example, "7" with T as int is parsed to 7 by the Int32
        // converter.
        if (srcValue == null) return default(T);

        var dstType = typeof(T);
        var dstTypeTypeConverter = TypeDescriptor.GetConverter(dstType);
        if (dstTypeTypeConverter.CanConvertFrom(srcValue.GetType()))
            return (T)dstTypeTypeConverter.ConvertFrom(srcValue);
        return (T)System.Convert.ChangeType(srcValue, typeof(T));
    }
}

}
