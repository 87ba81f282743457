/*
 * Holds one URL record in public auto-properties and exposes the same values through two
 * interfaces: a read-only view whose explicit getters return the properties, and a mutable view
 * whose explicit getters and setters read and write those same properties. There is one backing
 * store, so a write through the class or the mutable view is seen at once through the read-only
 * view.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models;

internal class UrlCompact : Hawk.Interfaces.IUrlCompact, Hawk.Interfaces.IUrlCompactMutable
{
    public bool IsValidUrl { get; set; }
    public Hawk.Enumerations.SchemeType SchemeForSerialization { get; set; }
    public string? SerializationUrl { get; set; }
    public string? Url { get; set; }
    public byte Version { get; set; }

    /// <summary>
    /// Each explicit member only forwards, so changing a property's type means changing both of its
    /// interface members along with it.
    /// </summary>
    bool Interfaces.IUrlCompact.IsValidUrl => IsValidUrl;
    bool Interfaces.IUrlCompactMutable.IsValidUrl
    {
        get => IsValidUrl;
        set => IsValidUrl = value;
    }

    Hawk.Enumerations.SchemeType Interfaces.IUrlCompact.SchemeForSerialization => SchemeForSerialization;
    Hawk.Enumerations.SchemeType Interfaces.IUrlCompactMutable.SchemeForSerialization
    {
        get => SchemeForSerialization;
        set => SchemeForSerialization = value;
    }

    string? Interfaces.IUrlCompact.SerializationUrl => SerializationUrl;
    string? Interfaces.IUrlCompactMutable.SerializationUrl
    {
        get => SerializationUrl;
        set => SerializationUrl = value;
    }

    string? Interfaces.IUrlCompact.Url => Url;
    string? Interfaces.IUrlCompactMutable.Url
    {
        get => Url;
        set => Url = value;
    }

    byte Interfaces.IUrlCompact.Version => Version;
    byte Interfaces.IUrlCompactMutable.Version
    {
        get => Version;
        set => Version = value;
    }
}
