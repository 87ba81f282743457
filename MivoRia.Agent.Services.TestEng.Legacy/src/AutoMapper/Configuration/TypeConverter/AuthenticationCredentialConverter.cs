/*
 * Turns a dictionary of alias to user name and password pairs into a dictionary of alias to
 * FeederAuthentication. The key is kept both as the dictionary key and as AuthenticationAlias.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter
{
    public class AuthenticationCredentialConverter : ITypeConverter<Dictionary<string, (TestUserName, TestPassword)>,
        Dictionary<string, FeederAuthentication>>
    {
        public Dictionary<string, FeederAuthentication> Convert(Dictionary<string, (TestUserName, TestPassword)> source, Dictionary<string, FeederAuthentication> destination, ResolutionContext context)
        {
            // A null source maps to null rather than to an empty dictionary.
            if (source == null)
                return null;

            if (destination == null)
                destination = new Dictionary<string, FeederAuthentication>();

            foreach (var entry in source)
            {
                // Add throws if the key is already in a passed-in destination; interpolation
                // stores each value in its string form.
                destination.Add(entry.Key, new FeederAuthentication
                {
                    AuthenticationAlias = entry.Key,
                    AuthenticationUsernameOverride = $"{entry.Value.Item1}",
                    AuthenticationPasswordOverride = $"{entry.Value.Item2}"
                });
            }

            return destination;
        }
    }
}
