/*
 * Comparison operators valued 0 to 7; an uninitialised field defaults to NotEquals (0), not
 * Equals.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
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
