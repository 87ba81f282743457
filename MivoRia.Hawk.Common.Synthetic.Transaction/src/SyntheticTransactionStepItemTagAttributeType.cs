/*
 * Kinds of tag attribute a step item can target; Unknown is the zero default.
 */
namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    public enum SyntheticTransactionStepItemTagAttributeType
    {
        Unknown,
        TagId,
        TagName,
        TagOther
    }
}
