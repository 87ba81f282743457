/*
 * Certificate roles Client, Root and SSO, numbered 0–2 in declaration order.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableCertificateType
    {
        Client,
        Root,
        SSO
    }
}
