/*
 * Registers the AutoMapper map from step results to the SSH test results record. The target is
 * built through its constructor with true, and its members then map by matching names.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class SshTestResultsDataProfile : Profile
    {
        public override string ProfileName
        {
            get { return "SshTestResultsDataProfile"; }
        }

        public SshTestResultsDataProfile()
        {
            #region Language IStepResults => SyntheticNodeSshTestResultsData
            CreateMap<IStepResults, SyntheticNodeSshTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeSshTestResultsData(true));
            #endregion
     }
 }   
}
