/*
 * Registers an AutoMapper map from IStepResults to SyntheticNodeNtpTestResultsData, creating each
 * destination through its constructor taking true before AutoMapper fills matching members by
 * name.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class NtpDataProfile : Profile
    {
        public override string ProfileName => "NtpDataProfile";

        public NtpDataProfile()
        {
            this.CreateMap<IStepResults, SyntheticNodeNtpTestResultsData>().ConstructUsing(_ => new SyntheticNodeNtpTestResultsData(true));
        }
    }
}
