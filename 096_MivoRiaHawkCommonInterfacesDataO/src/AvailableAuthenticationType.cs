/*
 * Two authentication methods: UsernamePassword is 0, and so the default, and Token is 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableAuthenticationType
    {
        UsernamePassword,
        Token,
    }
}
