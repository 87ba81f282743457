/*
 * Holds one item of a DNS trace level group as a plain property bag: an address, class, type,
 * name, TTL, free-text info, the error code and time of an inner resolve, and a version byte.
 * Every value lives in a public auto-property. Both the read-only and the mutable interface are
 * implemented explicitly by forwarding to those same properties, so a value set through the
 * mutable view is at once seen through the read-only one. Nothing is validated or defaulted: unset
 * reference values stay null and enums hold their zero value.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System.Net;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class DnsTraceDataLevelGroupItem :
        IDnsTraceDataLevelGroupItem,
        IDnsTraceDataLevelGroupItemMutable
    {
        public IPAddress? Address { get; set; }
        public Enumerations.AvailableDnsTraceClass DnsClass { get; set; }
        public Enumerations.AvailableDnsTraceType DnsType { get; set; }
        public string? Info { get; set; }
        public Enumerations.AvailableDnsTraceErrorCode InnerResolveErrorCode { get; set; }
        /// <summary>
        /// Nullable, so an unset timing stays distinct from a measured zero; as a ushort it can
        /// hold at most 65535 milliseconds.
        /// </summary>
        public ushort? InnerResolveTimeMSec { get; set; }
        public string? Name { get; set; }
        public uint TTL { get; set; }
        public byte Version { get; set; }

        #region Explicit Implementations

        /// <summary>
        /// Read-only view: each getter returns the backing auto-property directly, so callers typed
        /// to this interface can read every field but have no setter to write through.
        /// </summary>
        IPAddress? IDnsTraceDataLevelGroupItem.Address => Address;
        /// <summary>
        /// Mutable view: get and set both pass through to the same auto-property, so there is a
        /// single stored value per field, shared by both interfaces and the public property.
        /// </summary>
        IPAddress? IDnsTraceDataLevelGroupItemMutable.Address
        {
            get => Address;
            set => Address = value;
        }
        Enumerations.AvailableDnsTraceClass IDnsTraceDataLevelGroupItem.DnsClass => DnsClass;
        Enumerations.AvailableDnsTraceClass IDnsTraceDataLevelGroupItemMutable.DnsClass
        {
            get => DnsClass;
            set => DnsClass = value;
        }
        Enumerations.AvailableDnsTraceType IDnsTraceDataLevelGroupItem.DnsType => DnsType;
        Enumerations.AvailableDnsTraceType IDnsTraceDataLevelGroupItemMutable.DnsType
        {
            get => DnsType;
            set => DnsType = value;
        }
        string? IDnsTraceDataLevelGroupItem.Info => Info;
        string? IDnsTraceDataLevelGroupItemMutable.Info
        {
            get => Info;
            set => Info = value;
        }
        Enumerations.AvailableDnsTraceErrorCode IDnsTraceDataLevelGroupItem.InnerResolveErrorCode => InnerResolveErrorCode;
        Enumerations.AvailableDnsTraceErrorCode IDnsTraceDataLevelGroupItemMutable.InnerResolveErrorCode
        {
            get => InnerResolveErrorCode;
            set => InnerResolveErrorCode = value;
        }
        ushort? IDnsTraceDataLevelGroupItem.InnerResolveTimeMSec => InnerResolveTimeMSec;
        ushort? IDnsTraceDataLevelGroupItemMutable.InnerResolveTimeMSec
        {
            get => InnerResolveTimeMSec;
            set => InnerResolveTimeMSec = value;
        }
        string? IDnsTraceDataLevelGroupItem.Name => Name;
        string? IDnsTraceDataLevelGroupItemMutable.Name
        {
            get => Name;
            set => Name = value;
        }
        uint IDnsTraceDataLevelGroupItem.TTL => TTL;
        uint IDnsTraceDataLevelGroupItemMutable.TTL
        {
            get => TTL;
            set => TTL = value;
        }
        byte IDnsTraceDataLevelGroupItem.Version => Version;
        byte IDnsTraceDataLevelGroupItemMutable.Version
        {
            get => Version;
            set => Version = value;
        }
        #endregion
    }
}
