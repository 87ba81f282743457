/*
 * Three redirect-policy values, 0 to 2, from Never to Always.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum WinHttpOptionRedirectPolicy
    {
        Never = 0,
        DisallowHttpsToHttp = 1,
        Always = 2,
    }
}
