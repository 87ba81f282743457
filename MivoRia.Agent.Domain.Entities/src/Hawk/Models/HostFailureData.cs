/*
 * Groups a list of host failure items with a version byte, exposing the list read-only through
 * IHostFailureData and writable through IHostFailureDataMutable; both views share one list
 * instance.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    using System.Collections.Generic;
    using Interfaces;

    /// <inheritdoc cref="IHostFailureData" />
    internal class HostFailureData : IHostFailureData, IHostFailureDataMutable
    {
        /// <inheritdoc />
        public IList<IHostFailureDataItem> DictionaryHosts { get; set; }

        /// <inheritdoc />
        public byte Version { get; set; }

        /// <summary>
        /// The cast does not copy, so the stored list must also implement IReadOnlyList, as
        /// List&lt;T&gt; does, or this getter throws InvalidCastException; a null list is returned
        /// as null.
        /// </summary>
        IReadOnlyList<IHostFailureDataItem> IHostFailureData.DictionaryHosts
        {
            get { return (IReadOnlyList<IHostFailureDataItem>)DictionaryHosts; }
        }

        IList<IHostFailureDataItem> IHostFailureDataMutable.DictionaryHosts
        {
            get { return DictionaryHosts; }
            set { DictionaryHosts = value; }
        }

        byte IHostFailureData.Version
        {
            get { return Version; }
        }

        byte IHostFailureDataMutable.Version
        {
            get { return Version; }
            set { Version = value; }
        }
    }
}
