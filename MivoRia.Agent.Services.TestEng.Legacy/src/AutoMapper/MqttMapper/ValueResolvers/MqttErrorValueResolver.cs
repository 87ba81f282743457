/*
 * Resolves an MQTT error code as an int for AutoMapper. It reads the string under the given key
 * from the step's OtherData and looks it up in MqttMapperConstants.MqttErrorsTable, giving Unknown
 * when the key is not listed. The result is cast to int.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using AutoMapper;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.MqttMapper.ValueResolvers
{
    internal class MqttErrorValueResolver : IMemberValueResolver<IStepResults, object, string, int>
    {
        public int Resolve(IStepResults source, object destination, string key, int destMember, ResolutionContext context)
        {
            // When the key is missing or blank, this None is never used: the method returns the
            // incoming destMember unchanged.
            var errorCode = AvailableMqttErrorCode.None;
            // Get Key
            if (source.OtherData.TryGetValue<string>(key, out var errorKey) &&
                !string.IsNullOrWhiteSpace(errorKey))
            {
                // TryGetValue writes straight into errorCode. A miss leaves errorCode at its
                // default, and the conditional then replaces that with Unknown.
                errorCode = MqttMapperConstants.MqttErrorsTable.TryGetValue(errorKey, out errorCode)
                    ? errorCode
                    : AvailableMqttErrorCode.Unknown;
                destMember = (int)errorCode;
            }

            return destMember;
        }
    }
}
