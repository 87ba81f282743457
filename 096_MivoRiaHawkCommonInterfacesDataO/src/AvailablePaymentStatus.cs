/*
 * Account payment states numbered 0 to 8; Paid is 0 and therefore the default value.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePaymentStatus
    {
        Paid = 0,
        Trial = 1,
        Late = 2,
        Overdue = 3,
        TrialExpired = 4,
        Internal = 5,
        PaidTrial = 6,
        Free = 7,
        OutOfContract = 8,
    }
}
