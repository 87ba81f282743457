/*
 * Holds a URL string with a validity flag, a scheme enum, a separate serialization string and a
 * version byte, in read-only and settable forms.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces {
    public interface IUrlCompact {
        bool IsValidUrl { get; }
        SchemeType SchemeForSerialization { get; }
        /// <summary>
        /// SerializationUrl and Url are independent strings, and nothing here keeps them in step.
        /// </summary>
        string SerializationUrl { get; }
        string Url { get; }
        byte Version { get; }
    }

    public interface IUrlCompactMutable {
        bool IsValidUrl { get; set; }
        SchemeType SchemeForSerialization { get; set; }
        string SerializationUrl { get; set; }
        string Url { get; set; }
        byte Version { get; set; }
    }
}
