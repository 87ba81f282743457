/*
 * Registers an AutoMapper profile that maps step results onto BGP test results data, creating each
 * target through its constructor that takes a boolean.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class BgpTestResultsDataProfile : Profile
    {
        #region Properties
        public override string ProfileName => "BgpTestResultsDataProfile";
        #endregion

        #region Constructors
        public BgpTestResultsDataProfile()
        {
            // AutoMapper calls this factory to create the destination, passing true, and then
            // fills its members by its usual name-matching rules.
            CreateMap<IStepResults, SyntheticNodeBgpTestResultsData>()
                .ConstructUsing(a => new SyntheticNodeBgpTestResultsData(true));
        }
        #endregion
    }
}
