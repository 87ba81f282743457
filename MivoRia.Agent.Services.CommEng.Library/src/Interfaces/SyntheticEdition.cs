/*
 * Lists the editions with explicit codes. Unknown is 255, the largest value a byte holds.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

public enum SyntheticEdition
{
    Standard = 1,
    Light = 2,
    Unknown = 255
}
