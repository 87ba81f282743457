/*
 * Holds the latest dynamic configuration data: encoded version info, a legacy JSON response and a
 * binary response. The mutable interface members forward to the public auto-properties, so both
 * views read and write the same values, and no value is checked for null.
 */
using System.Collections.Generic;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Entities
{
    internal class DynamicConfigState : IDynamicConfigState, IDynamicConfigStateMutable
    {
        public IReadOnlyList<byte> EncodedVersionInfoData { get; set; }
        public string              LegacyJsonResponseData { get; set; }
        public IReadOnlyList<byte> BinaryResponseData     { get; set; }

        string IDynamicConfigStateMutable.LegacyJsonResponseData { get => LegacyJsonResponseData ; set => LegacyJsonResponseData = value ; }
        IReadOnlyList<byte> IDynamicConfigStateMutable.EncodedVersionInfoData { get => EncodedVersionInfoData; set => EncodedVersionInfoData = value; }
        IReadOnlyList<byte> IDynamicConfigStateMutable.BinaryResponseData { get => BinaryResponseData; set => BinaryResponseData = value; }
    }
}
