/*
 * Rebuilds a license request entity from an int-keyed map of raw values, as an AutoMapper type
 * converter. It casts the source and creates the destination through the injected factory when
 * none is supplied. It then copies the license, MAC address, machine name and version through the
 * mutable interface. The context's mapper converts each value, so a missing key keeps the
 * destination's current value.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticAgentLicenseRequestDataConverter
	: ITypeConverter<object, ISyntheticAgentLicenseRequestData>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticAgentLicenseRequestDataConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticAgentLicenseRequestData Convert(object src, ISyntheticAgentLicenseRequestData dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticAgentLicenseRequestData>();
			var dstMutable = (ISyntheticAgentLicenseRequestDataMutable)dst;

			// Keys 1 to 3 carry the three strings. A key that is present with a null value still
			// reaches the mapper rather than being skipped.
			if (dictSrc.TryGetValue(1, out object field0License))
			{
				if (!false)
				{
					dstMutable.License = context.Mapper.Map<String>(field0License);
				}
			}

			if (dictSrc.TryGetValue(2, out object field1MACAddress))
			{
				if (!false)
				{
					dstMutable.MACAddress = context.Mapper.Map<String>(field1MACAddress);
				}
			}

			if (dictSrc.TryGetValue(3, out object field2MachineName))
			{
				if (!false)
				{
					dstMutable.MachineName = context.Mapper.Map<String>(field2MachineName);
				}
			}

			// Version sits at key 0 but is read last. The order is irrelevant because each key
			// sets a separate property.
			if (dictSrc.TryGetValue(0, out object field3Version))
			{
				if (!false)
				{
					dstMutable.Version = context.Mapper.Map<Byte>(field3Version);
				}
			}

			return dst;
		}
	}
}
