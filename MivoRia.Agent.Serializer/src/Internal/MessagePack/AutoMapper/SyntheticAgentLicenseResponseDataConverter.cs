/*
 * Turns an int-keyed map of raw values into a license response entity for AutoMapper. The
 * destination is reused when the caller passes one and otherwise built by the injected factory. It
 * is written through its mutable interface. Keys 1, 2, 3 and 0 fill the hashed accepted license
 * bytes, the two status codes and the version, each converted by the context's mapper.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticAgentLicenseResponseDataConverter
	: ITypeConverter<object, ISyntheticAgentLicenseResponseData>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticAgentLicenseResponseDataConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticAgentLicenseResponseData Convert(object src, ISyntheticAgentLicenseResponseData dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticAgentLicenseResponseData>();
			var dstMutable = (ISyntheticAgentLicenseResponseDataMutable)dst;

			// The mapper produces the byte array from whatever object the map holds under key 1,
			// and no length or content check happens here.
			if (dictSrc.TryGetValue(1, out object field0AcceptedLicenseDataHashed))
			{
				if (!false)
				{
					dstMutable.AcceptedLicenseDataHashed = context.Mapper.Map<Byte[]>(field0AcceptedLicenseDataHashed);
				}
			}

			if (dictSrc.TryGetValue(2, out object field1LicenseStatusCode))
			{
				if (!false)
				{
					// Keys 2 and 3 are both converted to AvailableSchedulerStatusCode, so the same
					// enum conversion serves both status properties.
					dstMutable.LicenseStatusCode = context.Mapper.Map<AvailableSchedulerStatusCode>(field1LicenseStatusCode);
				}
			}

			if (dictSrc.TryGetValue(3, out object field2SchedulerStatusCode))
			{
				if (!false)
				{
					dstMutable.SchedulerStatusCode = context.Mapper.Map<AvailableSchedulerStatusCode>(field2SchedulerStatusCode);
				}
			}

			if (dictSrc.TryGetValue(0, out object field3Version))
			{
				if (!false)
				{
					dstMutable.Version = context.Mapper.Map<Byte>(field3Version);
				}
			}

			// The filled instance is returned whether it was passed in or newly created.
			return dst;
		}
	}
}
