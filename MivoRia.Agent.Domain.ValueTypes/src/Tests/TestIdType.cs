using MivoRia.Agent.Domain.ValueTypes.Internal;
using MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

using MivoRia.Agent.Domain.ValueTypes.General;


namespace MivoRia.Agent.Domain.ValueTypes.Tests;

/// <summary>
/// Each value is the code of a test id's prefix character, and '\0' marks Invalid.
/// </summary>
public enum TestIdType {
    Invalid = '\0',
    Scheduled = 'S', 
    Instant = 'I', 
    Manual = 'M',
    // Other names callers use for the same kinds.
    Empty = Invalid,
    Test = Scheduled,
    Instantaneous = Instant,
    // Kinds that callers test for but that no TestId constructor gives yet.
    Adhoc = 'A',
    CagemonInstant = 'C',
    GlobalTest = 'G',
    MegaTest = 'T',
    NetworkSensorInitiatedPing = 'N'
}
