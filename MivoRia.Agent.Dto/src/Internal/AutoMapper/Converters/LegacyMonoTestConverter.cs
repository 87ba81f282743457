/*
 * Converts a synthetic node test into a legacy mono test DTO. Test, WebHookPublishSettings and
 * TestManagement are each mapped from the whole source object. InternalConvert then serializes
 * that source's raw dictionary into Payload. It relies on two parallel lists in the context Items,
 * "SourceDictionaries" and "SourceTests", where entry i of one belongs to entry i of the other, so
 * both keys must be supplied with the mapping call.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

using System.ComponentModel;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class LegacyMonoTestConverter : ITypeConverter<ISyntheticNodeTest, ILegacyMonoTest>
	{
		private IDtoEntityFactory _factory;

		public LegacyMonoTestConverter(IDtoEntityFactory factory) => _factory = factory;

		public ILegacyMonoTest Convert(ISyntheticNodeTest? src, ILegacyMonoTest? dst, ResolutionContext context)
		{
			dst ??= _factory.Create<ILegacyMonoTest>();
			if (src == null)
			{
				return dst;
			}

			ILegacyMonoTestMutable dstMutable = (ILegacyMonoTestMutable)dst;

			// A CustomConverterException at any of these three steps stops the conversion, and
			// properties already set on the destination stay set.
			try
			{
				dstMutable.Test = context.Mapper.Map<ITestSettings>(src);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "",
					"MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, "ILegacyMonoTest", "Test",
					typeof(ITestSettings), srcException);
			}
			try
			{
				dstMutable.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "",
					"MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, "ILegacyMonoTest", "WebHookPublishSettings",
					typeof(IWebHookPublishSettings), srcException);
			}
			try
			{
				dstMutable.TestManagement = context.Mapper.Map<ITestManagement>(src);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "",
					"MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, "ILegacyMonoTest", "TestManagement",
					typeof(ITestManagement), srcException);
			}

			InternalConvert(src, context, ref dstMutable);
			return dst;
		}

		/// <summary>
		/// Manual function to cast types
		/// </summary>
		private T? ConvertWithTypeConverter<T>(object? srcValue)
		{
			// Null yields default(T). Otherwise T's TypeDescriptor converter is used when it
			// accepts the value's runtime type, with Convert.ChangeType as the fallback.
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

		private void InternalConvert(ISyntheticNodeTest src,
			ResolutionContext context, ref ILegacyMonoTestMutable dstMutable)
		{
			var serializer = _factory.Create<ISerializer>();

			var sourceDictionaries =
				(IReadOnlyList<IReadOnlyDictionary<int, object>>)context.Items["SourceDictionaries"];

			var sourceTests =
				(IReadOnlyList<ISyntheticNodeTest>)context.Items["SourceTests"];

			// Mismatched lengths would break the index pairing used below, so they are rejected
			// before the search.
			if (sourceDictionaries.Count != sourceTests.Count)
			{
				throw new System.IO.InvalidDataException("Different size of sourceDictionaries and sourceTests found" +
					" in LegacyMonoTestConverter.Manual");
			}

			IReadOnlyDictionary<int, object>? relevantDictionary = null;
			IList<IReadOnlyDictionary<int, object>> list = new List<IReadOnlyDictionary<int, object>>();
			byte[]? payload = null;

			for (int i = 0; i < sourceDictionaries.Count; i++)
			{
				var test = sourceTests[i];

				// Interface operands compare by reference, so src must be the very instance held
				// in SourceTests. With no match, Payload is set to null.
				if (test == src)
				{
					// Found correct source object
					relevantDictionary = new Dictionary<int, object>(sourceDictionaries[i]);

					// The copied dictionary is wrapped in a one-element list before serializing,
					// so a non-null payload holds a list rather than a bare dictionary.
					list.Add(relevantDictionary);
					payload = serializer.Serialize(list);
					break;
				}
			}

			dstMutable.Payload = payload;
		}
	}
}
