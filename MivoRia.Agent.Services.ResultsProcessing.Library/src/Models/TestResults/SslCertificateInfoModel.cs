using System;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

/// <summary>
/// Every member is nullable and stays null when the monitor job does not use HTTPS.
/// </summary>
public class SslCertificateInfoModel
{
    /// <summary>
    /// The issuer of the SSL certificate used for the HTTPS connection (only for monitor jobs using HTTPS)
    /// </summary>
    public string Issuer { get; internal set; }

    /// <summary>
    /// The expiration date of the SSL certificate used for the HTTPS connection (only for monitor jobs using HTTPS)
    /// </summary>
    public DateTime? ValidToUtc { get; internal set; }

    /// <summary>
    /// The days remaining until the SSL certificate expires (only for monitor jobs using HTTPS)
    /// </summary>
    public int? DaysRemaining { get; internal set; }
}
