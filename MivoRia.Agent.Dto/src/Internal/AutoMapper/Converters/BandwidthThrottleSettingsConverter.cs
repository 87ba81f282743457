/*
 * Copies an IFeederBandwidthThrottleSettings into an IBandwidthThrottleSettings for AutoMapper.
 * Convert writes into the supplied or factory-made destination through its mutable interface and
 * maps most fields with the current mapper. A CustomConverterException on any field is wrapped in
 * a DtoConversionException. Latency bypasses the mapper: LatencyMSec goes through
 * ConvertWithTypeConverter into Milliseconds, under a destination property with a different name.
 */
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
internal class BandwidthThrottleSettingsConverter : ITypeConverter<IFeederBandwidthThrottleSettings, IBandwidthThrottleSettings>
{
    private IDtoEntityFactory _factory;

    public BandwidthThrottleSettingsConverter(IDtoEntityFactory factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// Works like the other converters here: a null dst is replaced by a factory instance, a null
    /// src returns it unfilled, and fields are written in order, so a failure leaves the earlier
    /// fields set.
    /// </summary>
    public IBandwidthThrottleSettings Convert(IFeederBandwidthThrottleSettings src, IBandwidthThrottleSettings dst, ResolutionContext context)
    {
        if (dst == null) dst = _factory.Create<IBandwidthThrottleSettings>();

        if (src == null) return dst;

        var dst_typed = (IBandwidthThrottleSettingsMutable)(dst);

        try
        {
            dst_typed.ChangeDate = context.Mapper.Map<DateTime>(src.ChangeDate);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederBandwidthThrottleSettings", "ChangeDate", "System.DateTime", src.ChangeDate, "IBandwidthThrottleSettings", "ChangeDate", typeof(DateTime), ex);
        }

        try
        {
            dst_typed.DownloadBitsPerSec = context.Mapper.Map<int>(src.DownloadBitsPerSec);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederBandwidthThrottleSettings", "DownloadBitsPerSec", "System.Int32", src.DownloadBitsPerSec, "IBandwidthThrottleSettings", "DownloadBitsPerSec", typeof(Int32), ex);
        }

        try
        {
            dst_typed.Id = context.Mapper.Map<int>(src.Id);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederBandwidthThrottleSettings", "Id", "System.Int32", src.Id, "IBandwidthThrottleSettings", "Id", typeof(Int32), ex);
        }

        try
        {
            // The exception below describes LatencyMSec as System.Int32. A boxed int is never
            // null, so the value goes to the Milliseconds TypeDescriptor converter if that
            // converter accepts Int32, and otherwise to Convert.ChangeType.
            dst_typed.Latency = ConvertWithTypeConverter<Milliseconds>(src.LatencyMSec);
        }
        catch (CustomConverterException ex)
        {
            // The exception records both property names, LatencyMSec and Latency, with Int32 as
            // the source type and Milliseconds as the destination Type, so the message points at
            // the renamed field.
            throw new DtoConversionException("IFeederBandwidthThrottleSettings", "LatencyMSec", "System.Int32", src.LatencyMSec, "IBandwidthThrottleSettings", "Latency", typeof(MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds), ex);
        }

        try
        {
            dst_typed.Name = context.Mapper.Map<string>(src.Name);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederBandwidthThrottleSettings", "Name", "System.String", src.Name, "IBandwidthThrottleSettings", "Name", typeof(String), ex);
        }

        try
        {
            dst_typed.UploadBitsPerSec = context.Mapper.Map<int>(src.UploadBitsPerSec);
        }
        catch (CustomConverterException ex)
        {
            throw new DtoConversionException("IFeederBandwidthThrottleSettings", "UploadBitsPerSec", "System.Int32", src.UploadBitsPerSec, "IBandwidthThrottleSettings", "UploadBitsPerSec", typeof(Int32), ex);
        }
        return dst;
    }

    private T ConvertWithTypeConverter<T>(object srcValue)
    {
        if (srcValue == null) return default(T);

        var dstType = typeof(T);
        var dstTypeTypeConverter = TypeDescriptor.GetConverter(dstType);
        // The test uses the runtime type of the boxed value, not T. For example, a boxed 250 is
        // checked as Int32.
        if (dstTypeTypeConverter.CanConvertFrom(srcValue.GetType()))
            return (T)dstTypeTypeConverter.ConvertFrom(srcValue);
        return (T)System.Convert.ChangeType(srcValue, typeof(T));
    }
}

}
