/*
 * Header configuration levels with fixed, non-sequential values; Test is 32 and PushApiEndpoint is
 * 100.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableHeaderConfigurationLevelType
    {
        Test = 32,
        TestFolder = 30,
        Product = 28,
        Division = 18,
        PushApiEndpoint = 100
    }
}
