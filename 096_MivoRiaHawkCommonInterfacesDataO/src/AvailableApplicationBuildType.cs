/*
 * Build kinds valued 1 and 2; an unset field holds 0, matching no member.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableApplicationBuildType
    {
        Debug = 1,

        Release = 2,
    }
}
