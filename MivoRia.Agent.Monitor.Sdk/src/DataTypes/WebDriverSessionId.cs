using System;

namespace MivoRia.Agent.Monitor.Sdk.DataTypes
{
  /// <summary>
  /// Opaque id of one WebDriver session. The default value is <see cref="InvalidId"/>; any
  /// non-blank id string makes a valid id, and ToString gives that string back.
  /// </summary>
  public struct WebDriverSessionId : IEquatable<WebDriverSessionId>
  {
    public static readonly WebDriverSessionId InvalidId = default;

    public WebDriverSessionId( string opaqueId )
    {
      if( string.IsNullOrWhiteSpace( opaqueId ) )
      {
        throw new ArgumentException( "Cannot be null, empty or all-whitespace string", nameof( opaqueId ) );
      }

      OpaqueId = opaqueId;
    }

    public string OpaqueId { get; }

    public bool IsValid => OpaqueId != null;

    public bool Equals( WebDriverSessionId other ) => string.Equals( OpaqueId, other.OpaqueId, StringComparison.Ordinal );

    public override bool Equals( object obj ) => obj is WebDriverSessionId other && Equals( other );

    public override int GetHashCode() => OpaqueId?.GetHashCode() ?? 0;

    public override string ToString() => OpaqueId ?? $"<{nameof( WebDriverSessionId )}.Invalid>";

    public static bool operator ==( WebDriverSessionId left, WebDriverSessionId right ) => left.Equals( right );

    public static bool operator !=( WebDriverSessionId left, WebDriverSessionId right ) => !left.Equals( right );
  }
}
