namespace MivoRia.Agent.Monitor.Sdk.DataTypes
{
  /// <summary>
  /// Which address a timed DNS lookup hands back when a name resolves to several. The newer plug-ins
  /// use the short names, which stand for the same choices as the older ...IpAddress names.
  /// </summary>
  public enum DnsAddressSelectionStrategy
  {
    FirstIpAddress = 0,
    LastIpAddress = 1,
    RandomIpAddress = 2,
    /// <summary>Keeps the resolver's order and takes the first IPv4 address.</summary>
    IpV4Only = 3,
    /// <summary>Keeps the resolver's order.</summary>
    OriginalOrder = 4,
    /// <summary>Tries the addresses one after the other.</summary>
    Sequential = 5,

    Default = FirstIpAddress,
    First = FirstIpAddress,
    SelectFirst = FirstIpAddress,
    UseFirstAddress = FirstIpAddress
  }
}
