using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.NtpMapper.ValueResolvers;

/// <summary>
/// Auto mapping type resolver implementation which produces <see cref="AvailableNtpErrorCode"/> values.
/// </summary>
internal class NtpErrorValueResolver : IMemberValueResolver<IStepResults, object, string, AvailableNtpErrorCode>
{
    /// <summary>
    /// Resolves source to destination member.
    /// </summary>
    /// <param name="source">Source value</param>
    /// <param name="destination">Destination value</param>
    /// <param name="sourceMember">Source member's value</param>
    /// <param name="destMember">Destination member's value</param>
    /// <param name="context">Resolution context</param>
    /// <returns>
    /// Returns <see cref="AvailableNtpErrorCode"/> destination mapped member extracted from <paramref name="source"/> parameter.
    /// </returns>
    public AvailableNtpErrorCode Resolve(IStepResults source, object destination, string sourceMember, AvailableNtpErrorCode destMember, ResolutionContext context)
    {
        // set the default value
        destMember = AvailableNtpErrorCode.None;

        // the step engine-provided error code to mapped error legend entry
        if (source.OtherData.TryGetValue(sourceMember, out string errorDetails) && !string.IsNullOrWhiteSpace(errorDetails))
        {
            // Any non-blank tag absent from the table becomes Other rather than None, so unknown
            // engine errors still count as failures.
            destMember = NtpMapperConstants.NtpErrorsTable.TryGetValue(errorDetails, out AvailableNtpErrorCode ntpError) ? ntpError : AvailableNtpErrorCode.Other;
        }
        
        // done
        return destMember;
    }
}
