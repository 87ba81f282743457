/*
 * Names comparison operators by fixed integer codes, pairing each negated form with its positive
 * one, such as NotIn 9 beside In 8.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableOperatorType : int
    {
        NotEquals = 0,

        Equals = 1,

        GreaterThan = 2,

        GreaterThanOrEquals = 3,

        LessThan = 4,

        LessThanOrEquals = 5,

        NotBetween = 6,

        Between = 7,

        In = 8,

        NotIn = 9
    }
}
