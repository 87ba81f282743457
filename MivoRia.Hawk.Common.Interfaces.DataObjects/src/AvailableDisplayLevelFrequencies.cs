namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Stores the flags that can be attributed to a frequency values in a Monitor Level.
/// </summary>
[System.Flags]
public enum AvailableDisplayLevelFrequencies
{
/// <summary>
/// Bit 1 is unused and Minutes2 to Minutes4 were given high bits, so the order of the bits does not
/// follow frequency.
/// </summary>
None = 0,
Minutes1 = 2,
Minutes2 = 65536,
Minutes3 = 131072,
Minutes4 = 32768,
Minutes5 = 4,
Minutes10 = 8,
Minutes15 = 16,
Minutes20 = 32,
Minutes30 = 64,
Minutes60 = 128,
Hours2 = 256,
Hours3 = 512,
Hours4 = 1024, 
Hours6 = 2048,
Hours8 = 4096,
Hours12 = 8192,
Hours24 = 16384
}
}
