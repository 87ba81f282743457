/*
 * Host that a request header applies to: TestURL = 1, ChildHost = 2, with no member at 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRequestHeaderHostType
    {
        TestURL = 1,
        ChildHost = 2
    }
}
