/*
 * Registers the AutoMapper map from step results to the single-object test results record, with
 * the target built through its constructor with true.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class SnoTestResultsDataProfile : Profile
    {
        public override string ProfileName
        {
            get { return "SnoTestResultsDataProfile"; }
        }

        public SnoTestResultsDataProfile()
        {
            #region Language IStepResults => SyntheticNodeSingleObjectTestResultsData
            // ConstructUsing replaces AutoMapper's own instantiation, while the remaining members
            // still map by matching names.
            CreateMap<IStepResults, SyntheticNodeSingleObjectTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeSingleObjectTestResultsData(true));
            #endregion
        }
    }
}
