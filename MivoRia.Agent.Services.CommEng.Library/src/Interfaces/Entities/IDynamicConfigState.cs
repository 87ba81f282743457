/*
 * Dynamic config data as version info bytes, legacy JSON and binary response bytes. The mutable
 * interface is separate, and the legacy processor casts to it, so implementations need both.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities
{
    public interface IDynamicConfigState
    {
        IReadOnlyList<byte> EncodedVersionInfoData { get; }


        string LegacyJsonResponseData { get; }

        IReadOnlyList<byte> BinaryResponseData { get; }
    }

    public interface IDynamicConfigStateMutable
    {
        IReadOnlyList<byte> EncodedVersionInfoData { get; set; }


        string LegacyJsonResponseData { get; set; }

        IReadOnlyList<byte> BinaryResponseData { get; set; }
    }
}
