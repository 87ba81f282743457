/*
 * Certificate options with bit values 1 and 2; without a Flags attribute, a combined value of 3
 * prints as a number.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableCertificateDataFlags
    {
        None = 0,
        RestrictContactAccess = 0b0001,
        IsLibraryCertificate = 0b0010
    }
}
