/*
 * Registers the AutoMapper map from step results to the SMTP test results object. Instances are
 * built through the constructor that takes true, and AutoMapper then fills members by its usual
 * name matching.
 */
#region Using Directives

using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class SmtpTestResultsDataProfile
        : Profile
    {
        public override string ProfileName => "SmtpTestResultsDataProfile";

        public SmtpTestResultsDataProfile()
        {
            // ConstructUsing replaces the default constructor call only; there is no AfterMap or
            // member configuration, so nothing here is set by hand.
            CreateMap<IStepResults, SyntheticNodeSmtpTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeSmtpTestResultsData(true));
        }
    }
}
