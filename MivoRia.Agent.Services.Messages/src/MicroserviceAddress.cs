/*
 * Wraps a microservice's name in a value type that can be compared and ordered. The name comes
 * either from a string, which must not be blank, or from an assembly's file name. All six
 * comparison operators share one culture-invariant string comparison, and a default instance, with
 * a null Value, stands for an invalid address.
 */
using System;
using System.IO;
using System.Reflection;

namespace MivoRia.Agent.Services.Messages
{
    /// <summary>
    ///     Represents the address (string name) of a Microservice in the system. Should match the name of the EXE/DLL of that
    ///     Microservice.
    /// </summary>
    public struct MicroserviceAddress
    {
        /// <summary>
        /// Computed once, when the type is first used, from the entry assembly's file name.
        /// </summary>
        public static readonly MicroserviceAddress Self = new MicroserviceAddress(Assembly.GetEntryAssembly());

        /// <summary>
        /// A default struct, so its Value is null: ToString gives "&lt;Invalid&gt;" and the hash is
        /// 0.
        /// </summary>
        public static readonly MicroserviceAddress Invalid;

        public string Value { get; private set; }

        public MicroserviceAddress(string serviceName)
        {
            if (serviceName == null) throw new ArgumentNullException(nameof(serviceName));
            if (string.IsNullOrWhiteSpace(serviceName))
                throw new ArgumentException("argument cannot be an empty or all-whitespace string", nameof(serviceName));

            Value = serviceName;
        }

        public MicroserviceAddress(Assembly destAssembly)
        {
            if (destAssembly == null) throw new ArgumentNullException(nameof(destAssembly));

            // Only the file name without its extension is kept, so an assembly loaded from a file
            // ending in "DataEng.dll" gives the address "DataEng".
            Value = Path.GetFileNameWithoutExtension(destAssembly.Location);
        }

        public override string ToString() => Value ?? "<Invalid>";

        public override bool Equals(object obj) =>
            obj is MicroserviceAddress address && address == this;

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        /// <summary>
        /// Every operator goes through Comparer, so equality and ordering agree; the
        /// invariant-culture comparison is case-sensitive, and a null Value sorts before any name.
        /// </summary>
        public static bool operator ==(MicroserviceAddress addr1, MicroserviceAddress addr2) => Comparer(addr1, addr2) == 0;
        public static bool operator !=(MicroserviceAddress addr1, MicroserviceAddress addr2) => Comparer(addr1, addr2) != 0;
        public static bool operator >(MicroserviceAddress addr1, MicroserviceAddress addr2) => Comparer(addr1, addr2) > 0;
        public static bool operator >=(MicroserviceAddress addr1, MicroserviceAddress addr2) => Comparer(addr1, addr2) >= 0;
        public static bool operator <(MicroserviceAddress addr1, MicroserviceAddress addr2) => Comparer(addr1, addr2) < 0;
        public static bool operator <=(MicroserviceAddress addr1, MicroserviceAddress addr2) => Comparer(addr1, addr2) <= 0;

        private static int Comparer(MicroserviceAddress addr1, MicroserviceAddress addr2) =>
            string.Compare(addr1.Value, addr2.Value, StringComparison.InvariantCulture);
    }
}
