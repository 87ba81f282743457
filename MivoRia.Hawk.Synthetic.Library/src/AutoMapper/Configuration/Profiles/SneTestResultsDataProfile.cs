/*
 * Registers the AutoMapper map from step results to the emulated-test results record. The target
 * is built through its constructor with true, members map by name, and an after-map step then
 * fills StepName from OtherData.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class SneTestResultsDataProfile : Profile
    {
        public override string ProfileName
        {
            get { return "SneTestResultsDataProfile"; }
        }

        public SneTestResultsDataProfile()
        {
            #region Language IStepResults => SyntheticNodeEmulatedTestResultsData
            CreateMap<IStepResults, SyntheticNodeEmulatedTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeEmulatedTestResultsData(true)).
                AfterMap((src_, dst_) =>
                {
                    // This runs after member mapping, so it always overwrites StepName and sets
                    // null when the key is absent.
                    dst_.StepName = src_.OtherData.TryGetValue("common.results.tx.step-name", out string stepName) ? stepName : null;
                });
            #endregion
        }
    }
}
