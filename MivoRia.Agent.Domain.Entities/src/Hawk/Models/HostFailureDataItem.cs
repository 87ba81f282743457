/*
 * Pairs a host with a map from ushort keys to byte values, plus a version, and exposes them
 * through a read-only interface and a mutable one; both forward to the same properties.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    using System.Collections.Generic;
    using Interfaces;

    /// <inheritdoc cref="IHostFailureDataItem" />
    internal class HostFailureDataItem : IHostFailureDataItem, IHostFailureDataItemMutable
    {
        /// <inheritdoc />
        public IDictionary<ushort, byte> DictionaryErrorCodes { get; set; }

        /// <inheritdoc />
        public IUrlCompact Host { get; set; }

        /// <inheritdoc />
        public byte Version { get; set; }

        /// <summary>
        /// Casts rather than wraps, so later writes through the mutable view show up here. The
        /// stored object must implement IReadOnlyDictionary, as Dictionary does, or the getter
        /// throws InvalidCastException; null is passed through as null.
        /// </summary>
        IReadOnlyDictionary<ushort, byte> IHostFailureDataItem.DictionaryErrorCodes
        {
            get { return (IReadOnlyDictionary<ushort, byte>)DictionaryErrorCodes; }
        }

        IDictionary<ushort, byte> IHostFailureDataItemMutable.DictionaryErrorCodes
        {
            get { return DictionaryErrorCodes; }
            set { DictionaryErrorCodes = value; }
        }

        IUrlCompact IHostFailureDataItem.Host
        {
            get { return Host; }
        }

        IUrlCompact IHostFailureDataItemMutable.Host
        {
            get { return Host; }
            set { Host = value; }
        }

        byte IHostFailureDataItem.Version
        {
            get { return Version; }
        }

        byte IHostFailureDataItemMutable.Version
        {
            get { return Version; }
            set { Version = value; }
        }
    }
}
