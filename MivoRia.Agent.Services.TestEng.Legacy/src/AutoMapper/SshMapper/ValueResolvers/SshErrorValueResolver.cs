/*
 * Produces SshData.ErrorCode from a step result's OtherData by reading the error key named in the
 * profile and translating it through SshErrorsTable.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.SshMapper.ValueResolvers
{
  internal class SshErrorValueResolver : IMemberValueResolver<IStepResults, object, string, AvailableSshErrorCode>
  {
    public AvailableSshErrorCode Resolve(IStepResults source, object destination, string key, AvailableSshErrorCode destMember, ResolutionContext context)
    {
      var otherData = source?.OtherData;
      // If the source, OtherData, the entry or its text is null or blank, the current destMember
      // value is returned unchanged.
      if (otherData != null &&
        otherData.TryGetValue(key, out string errorCode) &&
          !string.IsNullOrWhiteSpace(errorCode))
      {
        // An unlisted non-blank code falls back to Unknown. For example, "xyz" gives Unknown.
        destMember = SshMapperConstants.SshErrorsTable
                      .TryGetValue(errorCode, out var value) ? value : AvailableSshErrorCode.Unknown;
      }

      return destMember;
    }
  }
}
