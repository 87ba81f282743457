/*
 * Apdex categories, valued 0 to 2 from satisfied to frustrated.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableApdexLevel
    {
        Satisfied = 0,

        Tolerating = 1,

        Frustrated = 2
    }
}
