using ProtoBuf;
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents the available data types of application parameter values.
    /// </summary>
    public enum AvailableApplicationParameterType : byte
    {
        /// <summary>
        /// Indicates the application data item is a string.
        /// </summary>
        String = 1,

        /// <summary>
        /// Indicates the application data item is an integer (32 bit).
        /// </summary>
        Int = 2,

        /// <summary>
        /// Indicates the application data item is a boolean.
        /// </summary>
        Bool = 3,
    }
}
