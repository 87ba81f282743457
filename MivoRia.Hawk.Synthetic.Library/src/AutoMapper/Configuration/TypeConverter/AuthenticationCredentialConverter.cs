/*
 * Turns an alias-keyed dictionary of username and password pairs into alias-keyed
 * FeederAuthentication entries, each repeating its key as AuthenticationAlias and carrying the
 * pair as override strings.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.TypeConverter
{
	public class AuthenticationCredentialConverter : ITypeConverter<Dictionary<string, (TestUserName, TestPassword)>, Dictionary<string, FeederAuthentication>>
	{
		#region ITypeConverter<Dictionary<string,(TestUserName,TestPassword)>,Dictionary<string,MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAuthentication>> Members

		public Dictionary<string, FeederAuthentication> Convert(Dictionary<string, (TestUserName, TestPassword)> source, Dictionary<string, FeederAuthentication> destination, ResolutionContext context)
		{
			// A null source maps to null, not to an empty dictionary.
			if (source == null)
			{
				return null;
			}
			if (destination == null)
			{
				destination = new Dictionary<string, FeederAuthentication>();
			}
			foreach (KeyValuePair<string, (TestUserName, TestPassword)> credential in source)
			{
				// Add throws if a reused destination already holds the alias; interpolation
				// renders each value through its ToString, and a null value becomes an empty
				// string.
				destination.Add(credential.Key, new FeederAuthentication
				{
					AuthenticationAlias = credential.Key,
					AuthenticationUsernameOverride = $"{credential.Value.Item1}",
					AuthenticationPasswordOverride = $"{credential.Value.Item2}",
				});
			}
			return destination;
		}

		#endregion
	}
}
