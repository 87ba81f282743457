/*
 * Three operators for matching a step item section: Equals, Left and Contains.
 */
namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    public enum SyntheticTransactionStepItemSectionOperator
    {
        Equals,
        Left,
        Contains
    }
}
