/*
 * Read-only view of one ping target, extending the address-and-host contract with path details: an
 * address chosen first among non-private networks, an ASN value, bottleneck MTU and its index,
 * DSCP and ECN marks, jitter, round-trip times and the network device's id, name and type. City,
 * state and country ids and the set of internet service detail ids are the only settable members.
 */
using System.Collections.Generic;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    public interface IPingProperties : IAddressHostProperties
    {
        IPAddressStruct? AddressStructFirstNonPrivateNetworkPrioritized { get; }
        int? AsnValue { get; }
        ushort BottleneckMtu { get; }
        byte? BottleneckMtuIndex { get; }
        int? CityId { get; set; }
        byte CountryId { get; set; }
        byte? Dscp { get; }
        byte? Ecn { get; }
        double? Jitter { get; }
        HashSet<int> SetInternetServiceDetailsIds { get; set; }
        /// <summary>
        /// A method rather than a property; its nullable entries let a single round-trip time be
        /// absent.
        /// </summary>
        List<int?> GetRoundTripTimes();
        object MplsDataFirstObject { get; }
        int NetworkDeviceId { get; }
        string NetworkDeviceName { get; }
        AvailableGlimpseSonarNetworkDeviceType NetworkDeviceType { get; }
        short? StateId { get; set; }
    }
}
