/*
 * The three values a cookie's SameSite attribute can take: None, Lax and Strict.
 */
namespace MivoRia.Common.Server.HttpCompat
{
    public enum SameSiteMode
    {
        None,
        Lax,
        Strict
    }
}
