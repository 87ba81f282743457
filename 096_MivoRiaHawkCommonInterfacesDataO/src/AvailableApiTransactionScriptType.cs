/*
 * Script kinds start at 1; an unset field holds 0, which no member names.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableApiTransactionScriptType
    {
        Selenium = 1,

        JavaScript = 2
    }
}
