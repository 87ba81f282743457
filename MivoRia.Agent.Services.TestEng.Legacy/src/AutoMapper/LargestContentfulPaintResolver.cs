/*
 * Reads largest contentful paint for AutoMapper straight from a millisecond metric in the source
 * dictionary and casts it to int. A null source, a null dictionary, a missing key or an Invalid
 * value all give null.
 */
#region using
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using System.Collections.Generic;
#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
	internal class LargestContentfulPaintResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
	{
		public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
		{
			int? destValue = null;

			if (source == null || sourceMember == null)
			{
				return destValue;
			}

			Milliseconds value;
			if (sourceMember.TryGetValue("web-browser.results.page.metrics.largest-contentful-paint.ms", out value) && value != Milliseconds.Invalid)
			{
				destValue = (int)value;
			}

			return destValue;
		}
	}
}
