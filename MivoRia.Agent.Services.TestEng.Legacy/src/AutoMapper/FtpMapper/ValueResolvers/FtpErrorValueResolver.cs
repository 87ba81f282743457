/*
 * Resolves an FTP error code for AutoMapper. It reads the string stored in the step's OtherData
 * under the configured key and looks it up in FtpCtmMapperConstants.FtpErrorsTable. The result is
 * None when the key is absent or blank, the mapped code when the key is listed, and Unknown
 * otherwise. The incoming destination value is always ignored.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using AutoMapper;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.ValueResolvers
{
    internal class FtpErrorValueResolver : IMemberValueResolver<IStepResults, object, string,
        AvailableFtpErrorCode>
    {
        public AvailableFtpErrorCode Resolve(IStepResults source, object destination, string sourceMember,
            AvailableFtpErrorCode destMember, ResolutionContext context)
        {
            destMember = AvailableFtpErrorCode.None;
            // Get Key
            if (source.OtherData.TryGetValue<string>(sourceMember, out var errorKey) &&
                !string.IsNullOrWhiteSpace(errorKey))
            {
                // For example, "cp-ftp.results.error.delete.timeout" gives ConnectionTimeOut, but
                // the hyphen form "cp-ftp.results.error.delete-time-out" gives Unknown, because
                // this table uses dotted keys.
                destMember = FtpCtmMapperConstants.FtpErrorsTable.TryGetValue(errorKey, out var ftpCode)
                    ? ftpCode
                    : AvailableFtpErrorCode.Unknown;
            }

            return destMember;
        }
    }
}
