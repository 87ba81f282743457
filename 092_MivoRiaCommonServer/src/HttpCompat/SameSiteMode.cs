/*
 * Values of the standard SameSite cookie attribute.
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
