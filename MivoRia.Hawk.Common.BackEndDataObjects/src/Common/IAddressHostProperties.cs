/*
 * Read-only contract pairing an optional IPAddressStruct with a host name and an optional DJB2
 * hash of that name; IPingProperties builds on it.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    public interface IAddressHostProperties
    {
        IPAddressStruct? AddressStruct { get; }
        string HostName { get; }
        ulong? HostNameHashDJB2 { get; }
    }
}
