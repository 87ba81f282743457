/*
 * Builds an IDivisionGlobalVariableDataContract from an integer-keyed dictionary for AutoMapper.
 * Key 1 gives the division id, key 2 the change date and key 3 the list of global variables. The
 * mapper converts the list's elements one by one to IGlobalVariableDataContract.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class DivisionGlobalVariableDataContractConverter : ITypeConverter<Object, IDivisionGlobalVariableDataContract>
{
	protected IDtoEntityFactory Factory { get; }

	public DivisionGlobalVariableDataContractConverter(IDtoEntityFactory factory)
	{
		this.Factory = factory;
	}

	public IDivisionGlobalVariableDataContract Convert(Object src, IDivisionGlobalVariableDataContract dst, ResolutionContext context)
	{
		var fields = (IDictionary<Int32, Object>)src;
		dst ??= this.Factory.Create<IDivisionGlobalVariableDataContract>();
		var mutable = (IDivisionGlobalVariableDataContractMutable)dst;
		// No key 0 is read here, so, unlike the sibling converters, this mapping sets no version
		// field.
		Object changeDateValue;
		if (fields.TryGetValue(2, out changeDateValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.ChangeDateUtc = context.Mapper.Map<DateTime>(changeDateValue);
			}
		}
		Object divisionIdValue;
		if (fields.TryGetValue(1, out divisionIdValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.DivisionId = context.Mapper.Map<Int32>(divisionIdValue);
			}
		}
		Object globalVariablesValue;
		if (fields.TryGetValue(3, out globalVariablesValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// The mapped list is a new List assigned over any list already on dst, not merged
				// with it. If key 3 is absent, the existing list stays.
				mutable.GlobalVariables = context.Mapper.Map<List<IGlobalVariableDataContract>>(globalVariablesValue);
			}
		}
		return dst;
	}
}
