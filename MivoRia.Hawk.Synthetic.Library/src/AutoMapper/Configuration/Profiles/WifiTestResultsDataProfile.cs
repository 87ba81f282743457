/*
 * Registers the AutoMapper map from step results to the Wi-Fi test results record. The target is
 * built through its constructor with true, and every other member is left to AutoMapper's name
 * matching.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class WifiTestResultsDataProfile : Profile
    {
        /// <summary>
        /// This fixed name replaces AutoMapper's default profile name, which is the type's full
        /// name.
        /// </summary>
        public override string ProfileName
        {
            get { return "WifiTestResultsDataProfile"; }
        }

        public WifiTestResultsDataProfile()
        {
            #region Language IStepResults => SyntheticNodeWifiTestResultsData
            //  Map everything else
            CreateMap<IStepResults, SyntheticNodeWifiTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeWifiTestResultsData(true));
            #endregion
        }
    }
}
