/*
 * Comparison operators. Each negated form sits just before its positive one, as with NotEquals at
 * 0 and NotBetween at 6.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableOperatorType
    {
        NotEquals = 0,
        Equals = 1,
        GreaterThan = 2,
        GreaterThanOrEquals = 3,
        LessThan = 4,
        LessThanOrEquals = 5,
        NotBetween = 6,
        Between = 7
    }
}
