/*
 * Fills an IBaseZoneData from an integer-keyed dictionary for AutoMapper. Keys 0 to 8 each map to
 * one counter or timing property, and context.Mapper converts each value to that property's
 * numeric type. All values here are scalars, so no nested maps are involved. An absent key leaves
 * its property unchanged, so it keeps the value on a passed-in destination or the value a new
 * factory object starts with.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class BaseZoneDataConverter : ITypeConverter<Object, IBaseZoneData>
{
	protected IDtoEntityFactory Factory { get; }

	public BaseZoneDataConverter(IDtoEntityFactory factory)
	{
		this.Factory = factory;
	}

	public IBaseZoneData Convert(Object src, IBaseZoneData dst, ResolutionContext context)
	{
		var fields = (IDictionary<Int32, Object>)src;
		dst ??= this.Factory.Create<IBaseZoneData>();
		// The factory must produce a type that implements IBaseZoneDataMutable, or this cast
		// fails.
		var mutable = (IBaseZoneDataMutable)dst;
		// For example, mapping {0: 1, 4: 12, 8: 850} onto a new object sets Version to 1,
		// CountRequests to 12 and StartToEndTimeMSec to 850, and touches nothing else.
		Object countConnectionsValue;
		if (fields.TryGetValue(2, out countConnectionsValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Counts narrow to their property types. CountConnections and CountRequestFailures
				// take a Byte (0 to 255), CountJsErrors and CountRequests an Int16 (up to 32767),
				// and CountResponseBytes an Int32.
				mutable.CountConnections = context.Mapper.Map<Byte>(countConnectionsValue);
			}
		}
		Object countJsErrorsValue;
		if (fields.TryGetValue(1, out countJsErrorsValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.CountJsErrors = context.Mapper.Map<Int16>(countJsErrorsValue);
			}
		}
		Object countRequestFailuresValue;
		if (fields.TryGetValue(3, out countRequestFailuresValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.CountRequestFailures = context.Mapper.Map<Byte>(countRequestFailuresValue);
			}
		}
		Object countRequestsValue;
		if (fields.TryGetValue(4, out countRequestsValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.CountRequests = context.Mapper.Map<Int16>(countRequestsValue);
			}
		}
		Object countResponseBytesValue;
		if (fields.TryGetValue(5, out countResponseBytesValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.CountResponseBytes = context.Mapper.Map<Int32>(countResponseBytesValue);
			}
		}
		Object errorCodeValue;
		if (fields.TryGetValue(6, out errorCodeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// ErrorCode is an unsigned 16-bit value, 0 to 65535, so negative input cannot be
				// held.
				mutable.ErrorCode = context.Mapper.Map<UInt16>(errorCodeValue);
			}
		}
		Object impactTimeValue;
		if (fields.TryGetValue(7, out impactTimeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.ImpactTimeMSec = context.Mapper.Map<Int32>(impactTimeValue);
			}
		}
		Object startToEndTimeValue;
		if (fields.TryGetValue(8, out startToEndTimeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.StartToEndTimeMSec = context.Mapper.Map<Int32>(startToEndTimeValue);
			}
		}
		Object versionValue;
		if (fields.TryGetValue(0, out versionValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.Version = context.Mapper.Map<Byte>(versionValue);
			}
		}
		return dst;
	}
}
