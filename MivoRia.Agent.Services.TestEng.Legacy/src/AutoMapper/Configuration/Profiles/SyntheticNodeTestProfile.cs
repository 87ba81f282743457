/*
 * Collects the maps used to turn test definitions and their parts into synthetic node test and
 * feeder objects. Each of the eight maps hands the full conversion to a dedicated type converter
 * class, so this profile only wires source and destination types to converters. Any mapper built
 * with this profile can resolve each listed pair.
 */
#region Using Directives

using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class SyntheticNodeTestProfile
        : Profile
    {
        public override string ProfileName
        {
            get
            {
                return "SyntheticNodeTestProfile";
            }
        }

        public
            SyntheticNodeTestProfile()
            : base()
        {
            this.CreateMap<TestInfo, SyntheticNodeTest>()
                .ConvertUsing<SyntheticNodeTestConverter>();
            // Both alert group item maps, this one and the webhook variant below, produce the same
            // feeder type, and the source type decides which converter runs.
            this.CreateMap<TestInfoAlertGroupItem, FeederAlertGroupItem>()
                .ConvertUsing<AlertGroupItemConverter>();
            this.CreateMap<TestInfoRequestHeader, FeederAssociatedRequestHeaderFlyweight>()
                .ConvertUsing<TestInfoWebhookRequestHeaderConverter>();
            this.CreateMap<TestInfoWebhookAlertGroupItem, FeederAlertGroupItem>()
                .ConvertUsing<TestInfoWebhookAlertGroupItemConverter>();
            this.CreateMap<TestInfoCustomTestDataElement, FeederCustomTestDataElementFlyweight>()
                .ConvertUsing<TestInfoCustomTestDataConverter>();
            this.CreateMap<TestInfoLabel, FeederLabel>()
                .ConvertUsing<TestInfoLabelConverter>();
            // Both authentication maps yield the same dictionary type; token dictionaries and
            // username/password tuple dictionaries are told apart only by their source type.
            this.CreateMap<Dictionary<string, TestToken>, Dictionary<string, FeederAuthentication>>()
                .ConvertUsing<AuthenticationTokenConverter>();
            this.CreateMap<Dictionary<string, (TestUserName, TestPassword)>, Dictionary<string, FeederAuthentication>>()
                .ConvertUsing<AuthenticationCredentialConverter>();
        }
    }
}
