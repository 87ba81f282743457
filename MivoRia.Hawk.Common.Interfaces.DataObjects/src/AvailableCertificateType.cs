namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the Certificate Type options that can be assigned to a certificate.
/// </summary>
public enum AvailableCertificateType
{
/// <summary>
/// Client is 0, so an unset certificate type reads as Client.
/// </summary>
Client = 0,
Root = 1,
SSO = 2,
        // members the BackEndDataObjects code (022/084) uses
        CertificateAuthority = 3,
        CertificatePrivateKey = 4
    }
}
