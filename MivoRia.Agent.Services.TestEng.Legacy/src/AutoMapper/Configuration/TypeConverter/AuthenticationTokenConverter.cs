/*
 * Works like the credential conversion, but each token becomes only the password override; the
 * user name override is never set here.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter
{
    public class AuthenticationTokenConverter : ITypeConverter<Dictionary<string, TestToken>, Dictionary<string, FeederAuthentication>>
    {
        public Dictionary<string, FeederAuthentication> Convert(Dictionary<string, TestToken> source, Dictionary<string, FeederAuthentication> destination, ResolutionContext context)
        {
            // A null source yields null. A null destination gets a fresh dictionary; otherwise
            // entries are added to the one given.
            if (source == null)
                return null;

            if (destination == null)
                destination = new Dictionary<string, FeederAuthentication>();

            foreach (var entry in source)
            {
                // A duplicate key in a supplied destination makes Add throw.
                destination.Add(entry.Key, new FeederAuthentication
                {
                    AuthenticationAlias = entry.Key,
                    AuthenticationPasswordOverride = $"{entry.Value}",
                });
            }

            return destination;
        }
    }
}
