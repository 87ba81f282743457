/*
 * Describes host failures as a list of per-host items. Each item pairs a compact host URL with a
 * map from ushort error codes to byte values. The read-only interfaces expose IReadOnly
 * collections, and the Mutable ones expose IList and IDictionary for building. The shared 'hd' and
 * 'v' keys tie each mutable member to its read-only counterpart.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;

    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface IHostFailureData
    {
        [FromSerialization(Name = "hd", CanOmitInIString = true)]
        IReadOnlyList<IHostFailureDataItem> DictionaryHosts { get; }

        /// <summary>
        /// Carries no attribute on either side, unlike the item's Version under 'v'.
        /// </summary>
        byte Version { get; }
    }

    public interface IHostFailureDataItem : ISerializable
    {
        IReadOnlyDictionary<ushort, byte> DictionaryErrorCodes { get; }

        IUrlCompact Host { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    public interface IHostFailureDataItemMutable
    {
        IDictionary<ushort, byte> DictionaryErrorCodes { get; set; }

        IUrlCompact Host { get; set; }

        [FromMutableSerialization(Name = "v", Default = 1)]
        byte Version { get; set; }
    }

    public interface IHostFailureDataMutable
    {
        /// <summary>
        /// Despite the name this is a list, and it holds read-only IHostFailureDataItem values, so
        /// a builder adds finished items rather than mutable ones.
        /// </summary>
        [FromMutableSerialization(Name = "hd", CanOmitInIString = true)]
        IList<IHostFailureDataItem> DictionaryHosts { get; set; }

        byte Version { get; set; }
    }
}
