/*
 * Deployment stages numbered 1 for Development to 4 for Production.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableApplicationConfigurationType
    {
        Development = 1,

        QA = 2,

        Staging = 3,

        Production = 4,
    }
}
