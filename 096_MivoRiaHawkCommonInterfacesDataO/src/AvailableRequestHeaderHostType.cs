/*
 * Request header host kinds: TestURL 1 and ChildHost 2; no member has the value 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRequestHeaderHostType
    {
        TestURL = 1,
        ChildHost = 2,
    }
}
