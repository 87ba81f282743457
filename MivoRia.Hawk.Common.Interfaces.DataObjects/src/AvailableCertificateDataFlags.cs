namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Stores the flags that can be attributed to a certificate.
/// </summary>
public enum AvailableCertificateDataFlags
{
/// <summary>
/// Distinct bits 1 and 2, but without the Flags attribute a combined value prints as a number
/// rather than as names.
/// </summary>
None = 0,
RestrictContactAccess = 1,
IsLibraryCertificate = 2
}
}
