/*
 * Registers AutoMapper maps that turn test definitions and their alert group, request header,
 * custom data, label and authentication parts into back-end synthetic node and feeder objects. A
 * named type converter handles each pair as a whole.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.TypeConverter;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class SyntheticNodeTestProfile : Profile
    {
        /// <summary>
        /// Returns the class name through nameof, so the profile name changes if the class is
        /// renamed.
        /// </summary>
        public override string ProfileName { get => nameof(SyntheticNodeTestProfile); }

        public SyntheticNodeTestProfile()
        {
            // ConvertUsing gives the whole conversion to the converter, so AutoMapper builds no
            // member-by-member mapping for any of these pairs.
            CreateMap<TestInfo, SyntheticNodeTest>().ConvertUsing<SyntheticNodeTestConverter>();

            // Two different source types map to FeederAlertGroupItem. Each has its own converter.
            CreateMap<TestInfoAlertGroupItem, FeederAlertGroupItem>().ConvertUsing<AlertGroupItemConverter>();
            CreateMap<TestInfoRequestHeader, FeederAssociatedRequestHeaderFlyweight>().ConvertUsing<TestInfoWebhookRequestHeaderConverter>();
            CreateMap<TestInfoWebhookAlertGroupItem, FeederAlertGroupItem>().ConvertUsing<TestInfoWebhookAlertGroupItemConverter>();
            CreateMap<TestInfoCustomTestDataElement, FeederCustomTestDataElementFlyweight>().ConvertUsing<TestInfoCustomTestDataConverter>();

            CreateMap<TestInfoLabel, FeederLabel>().ConvertUsing<TestInfoLabelConverter>();

            // The token and user-name/password dictionaries both become string-keyed
            // FeederAuthentication dictionaries. The source dictionary type decides which
            // converter runs.
            CreateMap<Dictionary<string, MivoRia.Agent.Domain.ValueTypes.Tests.TestToken>, Dictionary<string, FeederAuthentication>>().ConvertUsing<AuthenticationTokenConverter>();
            CreateMap<Dictionary<string, ValueTuple<MivoRia.Agent.Domain.ValueTypes.Tests.TestUserName, MivoRia.Agent.Domain.ValueTypes.Tests.TestPassword>>, Dictionary<string, FeederAuthentication>>().ConvertUsing<AuthenticationCredentialConverter>();
        }
    }
}
