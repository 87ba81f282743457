/*
 * Lists the partition types; the first four each carry a data-table key and a two-part test-table
 * key, and the enum has a key of its own.
 */
using MivoRia.Hawk.Common.Interfaces.Attributes;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [DataTablePartitionKey("pt")]
    public enum AvailablePartitionType
    {
        [DataTablePartitionKey("f")]
        [TestDataTablePartitionKey("st", "syn")]
        Synthetic = 0,
        [DataTablePartitionKey("r")]
        [TestDataTablePartitionKey("rut", "rut")]
        RealUser = 1,
        [DataTablePartitionKey("b")]
        [TestDataTablePartitionKey("bgp", "bgp")]
        Bgp = 2,
        [DataTablePartitionKey("w")]
        [TestDataTablePartitionKey("wut", "wut")]
        Wpt = 3,
        // members the BackEndDataObjects code (022/084) uses
        BgpNode = 4,
        Glimpse = 5,
        Normal = 6,
        /// <summary>
        /// Realuser and RealUser are two names for the value 1, so they compare equal.
        /// </summary>
        Realuser = RealUser,
        Synthentic = 7
    }
}
