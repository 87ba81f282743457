/*
 * Turns an alias-keyed dictionary of tokens into FeederAuthentication entries that carry the alias
 * and the token text as a password override, leaving the username override unset.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.TypeConverter
{
	public class AuthenticationTokenConverter : ITypeConverter<Dictionary<string, TestToken>, Dictionary<string, FeederAuthentication>>
	{
		#region ITypeConverter<Dictionary<string,TestToken>,Dictionary<string,MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAuthentication>> Members

		public Dictionary<string, FeederAuthentication> Convert(Dictionary<string, TestToken> source, Dictionary<string, FeederAuthentication> destination, ResolutionContext context)
		{
			// A null source gives null; a supplied destination is extended, and Add throws on an
			// alias it already contains.
			if (source == null)
			{
				return null;
			}
			if (destination == null)
			{
				destination = new Dictionary<string, FeederAuthentication>();
			}
			foreach (KeyValuePair<string, TestToken> token in source)
			{
				// The token is rendered through its ToString; a null token becomes an empty
				// string.
				destination.Add(token.Key, new FeederAuthentication
				{
					AuthenticationAlias = token.Key,
					AuthenticationPasswordOverride = $"{token.Value}",
				});
			}
			return destination;
		}

		#endregion
	}
}
