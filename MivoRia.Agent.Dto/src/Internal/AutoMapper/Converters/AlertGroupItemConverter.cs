/*
 * Copies an IFeederAlertGroupItem into an IAlertGroupItem for AutoMapper, one field at a time.
 * Convert fills either the destination it is given or a new one from the injected factory. It
 * casts that destination to its mutable interface and sets each property by calling back into the
 * current mapper, so enum, flag, nullable and plain values all go through whatever maps that
 * mapper holds. A CustomConverterException from any single field is rethrown as a
 * DtoConversionException that names both sides of that field and the value that failed. Fields are
 * set in a fixed order, so a failure leaves the earlier fields already written.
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
using System.Linq;
using System.ComponentModel;


namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
internal class AlertGroupItemConverter : ITypeConverter<IFeederAlertGroupItem, IAlertGroupItem>
{
    /// <summary>
    /// Used only when AutoMapper passes no existing destination; it is assigned once in the
    /// constructor and never replaced.
    /// </summary>
    private IDtoEntityFactory _factory;

    public AlertGroupItemConverter(IDtoEntityFactory factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// Returns the instance it writes to, which is the caller's dst when one is supplied and
    /// otherwise a new object from the factory.
    /// </summary>
    public IAlertGroupItem Convert(IFeederAlertGroupItem src, IAlertGroupItem dst, ResolutionContext context)
    {
        // This runs before the src check, so even a null source gives the caller an empty,
        // non-null destination rather than null.
        if (dst == null) dst = _factory.Create<IAlertGroupItem>();

        // If a dst is passed with a null src, it comes back unchanged and keeps whatever values it
        // already held.
        if (src == null) return dst;

        // The setters exist only on the mutable interface. A dst that does not implement
        // IAlertGroupItemMutable fails here with InvalidCastException before any field is written.
        var dst_typed = (IAlertGroupItemMutable)(dst);

        try
        {
            // Mapping through context.Mapper, rather than assigning directly, lets the configured
            // maps turn the feeder value into the flags enum. Only CustomConverterException is
            // caught, so any other exception from the map leaves unwrapped.
            dst_typed.AlertGroupItemBitFlags = context.Mapper.Map<AvailableAlertGroupItemFlags>(src.AlertGroupItemBitFlags);
        }
        catch (CustomConverterException ex)
        {
            // The arguments are, in order: source type name, source property, source value type as
            // text, raw source value, destination type name, destination property, destination
            // Type and the inner exception. Where the source and destination types match, as here,
            // the text equals the FullName of the typeof argument, so the two must change
            // together.
            throw new DtoConversionException("IFeederAlertGroupItem", "AlertGroupItemBitFlags", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertGroupItemFlags", src.AlertGroupItemBitFlags, "IAlertGroupItem", "AlertGroupItemBitFlags", typeof(AvailableAlertGroupItemFlags), ex);
        }

        try
        {
            dst_typed.AlertSubtypeId = context.Mapper.Map<AvailableAlertSubtype>(src.AlertSubtypeId);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "AlertSubtypeId", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertSubtype", src.AlertSubtypeId, "IAlertGroupItem", "AlertSubtypeId", typeof(AvailableAlertSubtype), ex);
        }

        try
        {
            dst_typed.AlertTriggerLevelId = context.Mapper.Map<AvailableAlertTriggerLevel>(src.AlertTriggerLevelId);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "AlertTriggerLevelId", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertTriggerLevel", src.AlertTriggerLevelId, "IAlertGroupItem", "AlertTriggerLevelId", typeof(AvailableAlertTriggerLevel), ex);
        }

        try
        {
            dst_typed.AlertTriggerTypeId = context.Mapper.Map<AvailableAlertTriggerType>(src.AlertTriggerTypeId);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "AlertTriggerTypeId", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertTriggerType", src.AlertTriggerTypeId, "IAlertGroupItem", "AlertTriggerTypeId", typeof(AvailableAlertTriggerType), ex);
        }

        try
        {
            dst_typed.AlertTypeId = context.Mapper.Map<AvailableAlertType>(src.AlertTypeId);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "AlertTypeId", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertType", src.AlertTypeId, "IAlertGroupItem", "AlertTypeId", typeof(AvailableAlertType), ex);
        }

        try
        {
            dst_typed.AssociatedObjectId = context.Mapper.Map<int>(src.AssociatedObjectId);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "AssociatedObjectId", "System.Int32", src.AssociatedObjectId, "IAlertGroupItem", "AssociatedObjectId", typeof(Int32), ex);
        }

        try
        {
            dst_typed.FilterType = context.Mapper.Map<AvailableAlertGroupItemFilterType>(src.FilterType);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "FilterType", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertGroupItemFilterType", src.FilterType, "IAlertGroupItem", "FilterType", typeof(AvailableAlertGroupItemFilterType), ex);
        }

        try
        {
            dst_typed.FilterTypeValue = context.Mapper.Map<string>(src.FilterTypeValue);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "FilterTypeValue", "System.String", src.FilterTypeValue, "IAlertGroupItem", "FilterTypeValue", typeof(String), ex);
        }

        try
        {
            dst_typed.Id = context.Mapper.Map<int>(src.Id);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "Id", "System.Int32", src.Id, "IAlertGroupItem", "Id", typeof(Int32), ex);
        }

        try
        {
            dst_typed.IsActive = context.Mapper.Map<bool>(src.IsActive);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "IsActive", "System.Boolean", src.IsActive, "IAlertGroupItem", "IsActive", typeof(Boolean), ex);
        }

        try
        {
            dst_typed.MetricTypeId = context.Mapper.Map<AvailablePartitionTestReportMetricType>(src.MetricTypeId);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "MetricTypeId", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailablePartitionTestReportMetricType", src.MetricTypeId, "IAlertGroupItem", "MetricTypeId", typeof(AvailablePartitionTestReportMetricType), ex);
        }

        try
        {
            // The nullable flags type is requested through Map with a nullable type argument. The
            // exception text below spells the type in the Nullable`1 full-name form, because that
            // is what Type.FullName gives for a nullable.
            dst_typed.SyntheticErrorTypeBitFlags = context.Mapper.Map<AvailableSyntheticErrorTypeFlags?>(src.SyntheticErrorTypeBitFlags);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "SyntheticErrorTypeBitFlags", "System.Nullable`1[[MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticErrorTypeFlags, MivoRia.Agent.Domain.Net46, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", src.SyntheticErrorTypeBitFlags, "IAlertGroupItem", "SyntheticErrorTypeBitFlags", typeof(AvailableSyntheticErrorTypeFlags?), ex);
        }

        try
        {
            dst_typed.TriggerOperatorTypeId = context.Mapper.Map<AvailableOperatorType>(src.TriggerOperatorTypeId);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "TriggerOperatorTypeId", "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableOperatorType", src.TriggerOperatorTypeId, "IAlertGroupItem", "TriggerOperatorTypeId", typeof(AvailableOperatorType), ex);
        }

        try
        {
            // The end bound is set before the start bound. Nothing here compares the two bounds or
            // checks their order; each is mapped on its own.
            dst_typed.TriggerRangeEnd = context.Mapper.Map<Single?>(src.TriggerRangeEnd);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "TriggerRangeEnd", "System.Nullable`1[[System.Single, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]", src.TriggerRangeEnd, "IAlertGroupItem", "TriggerRangeEnd", typeof(Single?), ex);
        }

        try
        {
            dst_typed.TriggerRangeStart = context.Mapper.Map<Single?>(src.TriggerRangeStart);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "TriggerRangeStart", "System.Nullable`1[[System.Single, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]", src.TriggerRangeStart, "IAlertGroupItem", "TriggerRangeStart", typeof(Single?), ex);
        }

        try
        {
            dst_typed.TriggerRegexMatch = context.Mapper.Map<string>(src.TriggerRegexMatch);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederAlertGroupItem", "TriggerRegexMatch", "System.String", src.TriggerRegexMatch, "IAlertGroupItem", "TriggerRegexMatch", typeof(String), ex);
        }
        // Reached only when every field has mapped. The object returned is the same instance that
        // was received or created at the top.
        return dst;
    }

    /// <summary>
    /// Converts a raw value to T outside AutoMapper. A null value gives default(T). If the
    /// TypeDescriptor converter for T accepts the value's runtime type, that converter is used;
    /// otherwise Convert.ChangeType is tried, which throws InvalidCastException when no conversion
    /// exists. For example, the string "42" with T as int is accepted by the Int32 converter and
    /// parsed to 42, while a boxed int 42 is not accepted and is returned through ChangeType.
    /// </summary>
    private T ConvertWithTypeConverter<T>(object srcValue)
    {
        if (srcValue == null) return default(T);

        var dstType = typeof(T);
        var dstTypeTypeConverter = TypeDescriptor.GetConverter(dstType);
        if (dstTypeTypeConverter.CanConvertFrom(srcValue.GetType()))
            return (T)dstTypeTypeConverter.ConvertFrom(srcValue);
        return (T)System.Convert.ChangeType(srcValue, typeof(T));
    }
}

}
