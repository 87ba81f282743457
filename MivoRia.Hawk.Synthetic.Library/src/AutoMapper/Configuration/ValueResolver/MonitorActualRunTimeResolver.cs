/*
 * Member value resolver typed to produce a DateTime from a string-keyed object dictionary; Resolve
 * throws NotImplementedException on every call, so any member mapped through it fails at mapping
 * time.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.ValueResolver
{

	public class MonitorActualRunTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, DateTime>
	{
		#region IMemberValueResolver<object,object,IReadOnlyDictionary<string,object>,DateTime> Members

		public DateTime Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, DateTime destMember, ResolutionContext context)
		{
			throw new NotImplementedException("TODO(xyz): Not yet in use.");
		}

		#endregion
	}
}
