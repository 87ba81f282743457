/*
 * Registers an AutoMapper map from IStepResults to SyntheticNodeNtpTestResultsData, creating each
 * destination through its constructor with true before members are mapped onto it.
 */
using System.Linq.Expressions;

using AutoMapper;

using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

using IStepResults = MivoRia.Agent.Monitor.Domain.Entities.IStepResults;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class NtpTestResultsDataProfile : Profile
    {
        /// <summary>
        /// Gets the name of the profile.
        /// </summary>
        /// <value>
        /// The name of the profile.
        /// </value>
        public override string ProfileName
        {
            get { return "NtpTestResultsDataProfile"; }
        }

        public NtpTestResultsDataProfile()
        {
            IMappingExpression<IStepResults, SyntheticNodeNtpTestResultsData> mappingExpression;
            mappingExpression = CreateMap<IStepResults, SyntheticNodeNtpTestResultsData>();
            // The factory ignores the source, so the constructor argument is the same for every
            // mapped result.
            mappingExpression.ConstructUsing(
                _ => new SyntheticNodeNtpTestResultsData(true));
        }
    }
}
