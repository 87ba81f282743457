/*
 * Maps a feeder label onto a label DTO for AutoMapper. The key name becomes Name through the
 * mapper, and InternalConvert then copies each value's Name into Values. A destination supplied by
 * AutoMapper is updated in place; otherwise the factory creates one. A null source returns that
 * destination unchanged.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

using System.ComponentModel;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class LabelConverter : ITypeConverter<IFeederLabel, ILabel>
	{
		private IDtoEntityFactory _factory;

		public LabelConverter(IDtoEntityFactory factory) => _factory = factory;

		public ILabel Convert(IFeederLabel? src, ILabel? dst, ResolutionContext context)
		{
			dst ??= _factory.Create<ILabel>();
			if (src == null)
			{
				return dst;
			}

			// The destination must implement ILabelMutable, or this cast throws
			// InvalidCastException.
			ILabelMutable dstMutable = (ILabelMutable)dst;

			try
			{
				dstMutable.Name = context.Mapper.Map<string>(src.LabelKeyName);
			}
			catch (CustomConverterException srcException)
			{
				// Only CustomConverterException is wrapped, recording the source and destination
				// members and the failing value.
				throw new DtoConversionException("IFeederLabel", "LabelKeyName",
					"System.String", src.LabelKeyName, "ILabel", "Name",
					typeof(string), srcException);
			}

			InternalConvert(src, context, ref dstMutable);
			return dst;
		}

		/// <summary>
		/// Manual function to cast types
		/// </summary>
		private T? ConvertWithTypeConverter<T>(object? srcValue)
		{
			if (srcValue == null)
			{
				return default; // null
			}

			Type sourceType = typeof(T);

			TypeConverter targetConverter = TypeDescriptor.GetConverter(sourceType);

			if (targetConverter.CanConvertFrom(srcValue.GetType()))
			{
				return (T?)targetConverter.ConvertFrom(srcValue);
			}
			else
			{
				return (T?)System.Convert.ChangeType(srcValue, typeof(T));
			}
		}

		private void InternalConvert(IFeederLabel src,
			ResolutionContext context, ref ILabelMutable dstMutable)
		{
			// Values named "a" and "b" give the list ["a", "b"]; a null Values collection makes
			// Select throw ArgumentNullException.
			dstMutable.Values = src.Values.Select(x => x.Name).ToList();
		}
	}
}
