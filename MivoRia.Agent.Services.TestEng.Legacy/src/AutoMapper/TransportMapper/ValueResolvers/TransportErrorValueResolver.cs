/*
 * Resolves a transport error code from one step-result entry by looking up its string in
 * TransportErrorsTable. If the key is absent, the destination's current value is returned
 * unchanged.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TransportMapper.ValueResolvers
{
    internal class TransportErrorValueResolver : IMemberValueResolver<IStepResults, object, string,
        AvailablePortTcpErrorCode>
    {
        public AvailablePortTcpErrorCode Resolve(IStepResults source, object destination,
            string key, AvailablePortTcpErrorCode destMember, ResolutionContext context)
        {
            if (source.OtherData.TryGetValue(key, out string resultString))
            {
                var resultCode = AvailablePortTcpErrorCode.ErrorUnknown;

                // A null or empty string skips the lookup and keeps ErrorUnknown. A failed lookup
                // overwrites resultCode with the enum's default value.
                if (!string.IsNullOrEmpty(resultString))
                    TransportMapperConstants.TransportErrorsTable.TryGetValue(resultString, out resultCode);

                // ErrorNone never comes out for a present key, because it is turned into
                // ErrorUnknown.
                destMember = resultCode != AvailablePortTcpErrorCode.ErrorNone
                    ? resultCode
                    : AvailablePortTcpErrorCode.ErrorUnknown;
            }

            return destMember;
        }
    }
}
