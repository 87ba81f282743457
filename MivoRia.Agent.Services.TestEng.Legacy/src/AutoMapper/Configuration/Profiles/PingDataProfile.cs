/*
 * Registers an AutoMapper profile that maps IStepResults to SyntheticNodePingTestResultsData. Each
 * destination is built with its constructor called with true, and other members use default
 * matching. The class carries the Obsolete attribute.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    [Obsolete]
    public class PingDataProfile : Profile
    {
        public override string ProfileName => nameof(PingDataProfile);

        public PingDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodePingTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodePingTestResultsData(true));
        }
    }
}
