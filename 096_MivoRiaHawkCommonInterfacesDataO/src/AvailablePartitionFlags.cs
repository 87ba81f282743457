using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailablePartitionFlags
    {
        /// <summary>
        /// Default holds no bits, and Selection_Locked is bit 0.
        /// </summary>
        Default = 0,
        Selection_Locked = 1, // indicates that the partition selection has been locked for the product
    }
}
