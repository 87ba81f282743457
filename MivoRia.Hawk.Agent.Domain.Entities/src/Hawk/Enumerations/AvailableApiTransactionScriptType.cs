/*
 * Script types for API transactions; no member has value 0.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableApiTransactionScriptType
    {
        Selenium = 1,
        JavaScript = 2
    }
}
