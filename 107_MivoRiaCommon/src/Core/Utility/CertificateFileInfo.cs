/*
 * Summarizes a certificate file from its content type, a secured flag and the certificates loaded
 * from it, which a subclass passes to the protected constructor. Construction picks the first
 * certificate that holds a private key as the client certificate and treats the keyless ones as
 * its chain. It then validates them through CertificateUtility.Validate without revocation checks.
 * The results go into read-only properties, and the computed properties sort the stored flags into
 * hard and soft errors and describe what a PKCS #12 container holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace MivoRia.Common.Core.Utility
{
	public abstract class CertificateFileInfo
	{
		public X509ContentType CertificateType { get; private set; }

		public UInt32 CountClientCertificates { get; private set; }

		public UInt32 CountChainCertificates { get; private set; }

		public bool IsSecured { get; private set; }

		public string CommonName { get; private set; }

		public bool IsValid { get; private set; }

		public DateTime NotAfter { get; private set; }

		public DateTime NotBefore { get; private set; }

		public string Thumbprint { get; private set; }

		public X509ChainStatusFlags ValidationErrorFlags { get; private set; }

		public ReadOnlyCollection<KeyValuePair<string, X509ChainStatusFlags>> ValidationErrorFlagsByCertificate { get; private set; }

		/// <summary>
		/// True when any flag in this fixed set is present in the flags stored by Construct, which
		/// never include UntrustedRoot.
		/// </summary>
		public bool HasValidationErrorsHard
		{
			get { return ((this.ValidationErrorFlags & (X509ChainStatusFlags.Revoked | X509ChainStatusFlags.NotSignatureValid | X509ChainStatusFlags.NotValidForUsage | X509ChainStatusFlags.Cyclic | X509ChainStatusFlags.InvalidExtension | X509ChainStatusFlags.InvalidPolicyConstraints | X509ChainStatusFlags.InvalidBasicConstraints | X509ChainStatusFlags.InvalidNameConstraints | X509ChainStatusFlags.HasNotSupportedNameConstraint | X509ChainStatusFlags.HasNotDefinedNameConstraint | X509ChainStatusFlags.HasNotPermittedNameConstraint | X509ChainStatusFlags.HasExcludedNameConstraint)) != 0); }
		}

		/// <summary>
		/// Hard and soft errors can be set together, and then both this and
		/// HasValidationErrorsSoftOnly are false.
		/// </summary>
		public bool HasValidationErrorsHardOnly
		{
			get { return (this.HasValidationErrorsHard && !this.HasValidationErrorsSoft); }
		}

		public bool HasValidationErrorsSoft
		{
			get { return ((this.ValidationErrorFlags & (X509ChainStatusFlags)~65436) != 0); }	// NOTE: Mask of all X509ChainStatusFlags that are not counted as hard errors
		}

		public bool HasValidationErrorsSoftOnly
		{
			get { return (this.HasValidationErrorsSoft && !this.HasValidationErrorsHard); }
		}

		public bool IsErrorCertificateExpired
		{
			get { return ((this.ValidationErrorFlags & X509ChainStatusFlags.NotTimeValid) != 0); }
		}

		public bool IsErrorMissingAuthenticationChain
		{
			get { return ((this.ValidationErrorFlags & X509ChainStatusFlags.PartialChain) != 0); }
		}

		public bool IsPkcs12Container
		{
			get { return (this.CertificateType == X509ContentType.Pfx); }
		}

		/// <summary>
		/// Only the first private-key certificate supplies the name, dates and thumbprint. With two
		/// or more, the rest are only counted.
		/// </summary>
		public bool Pkcs12ContainsMultipleClientCertificates
		{
			get { return (this.IsPkcs12Container && (this.CountClientCertificates > 1)); }
		}

		/// <summary>
		/// IsValid stays true when a non-null collection holds no private-key certificate, because
		/// validation runs only for a primary certificate. So this describes a loaded container
		/// without client certificates.
		/// </summary>
		public bool Pkcs12ContainsNoClientCertificates
		{
			get { return (this.IsPkcs12Container && this.IsValid && (this.CountClientCertificates == 0)); }
		}

		public bool Pkcs12ContainsDefaultClientCertificate
		{
			get { return (this.IsPkcs12Container && !string.IsNullOrEmpty(this.Thumbprint) && (this.CountClientCertificates != 0)); }
		}

		/// <summary>
		/// Only a null collection leaves IsValid false with a zero count, so this means the file is
		/// secured and no certificates were supplied.
		/// </summary>
		public bool Pkcs12RequiresPassphrase
		{
			get { return (this.IsPkcs12Container && (this.CountClientCertificates == 0) && !this.IsValid && this.IsSecured); }
		}

		protected CertificateFileInfo(X509ContentType certType, bool isSecured, X509Certificate2Collection certs)
		{
			this.Construct(certType, isSecured, certs);
		}

		private void Construct(X509ContentType certType, bool isSecured, X509Certificate2Collection certs)
		{
			this.CertificateType = certType;
			this.IsSecured = isSecured;
			// A null collection marks the file invalid. Otherwise IsValid starts true and changes
			// only if a client certificate is validated.
			this.IsValid = (certs != null);

			if (this.IsValid)
			{
				X509Certificate2 primaryCertificate = null;
				X509Certificate2Collection chainCertificates = null;

				foreach (X509Certificate2 certificate in certs)
				{
					if (certificate.HasPrivateKey)
					{
						if (primaryCertificate == null)
						{
							primaryCertificate = certificate;
						}
						
						this.CountClientCertificates++;
					}
					else
					{
						// The chain collection is created on first use, so it stays null when
						// every certificate has a private key, and it is then passed to Validate
						// as null.
						if (chainCertificates == null)
						{
							chainCertificates = new X509Certificate2Collection();
						}

						chainCertificates.Add(certificate);
					}
				}

				this.CountChainCertificates = (uint)(chainCertificates?.Count ?? 0);

				if (primaryCertificate != null)
				{
					this.CommonName = primaryCertificate.SubjectName.Name;
					this.NotAfter = primaryCertificate.NotAfter;
					this.NotBefore = primaryCertificate.NotBefore;
					this.Thumbprint = primaryCertificate.Thumbprint;

					IList<KeyValuePair<X509Certificate2, X509ChainStatusFlags>> certificateVerificationStatuses = CertificateUtility.Validate(primaryCertificate, chainCertificates, X509RevocationMode.NoCheck, X509RevocationFlag.EndCertificateOnly, X509VerificationFlags.NoFlag);
					// The first entry's flags are taken as the overall result. Clearing
					// UntrustedRoot lets a chain ending at an untrusted root still count as valid.
					// For example, UntrustedRoot | NotTimeValid leaves NotTimeValid, so IsValid
					// becomes false and IsErrorCertificateExpired becomes true.
					X509ChainStatusFlags validationErrorFlags = certificateVerificationStatuses.First().Value & ~X509ChainStatusFlags.UntrustedRoot;
					this.ValidationErrorFlags = validationErrorFlags;
					this.IsValid = (validationErrorFlags == X509ChainStatusFlags.NoError);

					// Entries after the first are recorded by friendly name with their own flags,
					// so the capacity is one less than the status count.
					List<KeyValuePair<string, X509ChainStatusFlags>> validationErrorFlagsByCertificate = new List<KeyValuePair<string, X509ChainStatusFlags>>(certificateVerificationStatuses.Count - 1);
					for (int i = 1; i < certificateVerificationStatuses.Count; i++)
					{
						KeyValuePair<X509Certificate2, X509ChainStatusFlags> certificateVerificationStatus = certificateVerificationStatuses[i];
						validationErrorFlagsByCertificate.Add(new KeyValuePair<string, X509ChainStatusFlags>(certificateVerificationStatus.Key.FriendlyName, certificateVerificationStatus.Value));
					}

					this.ValidationErrorFlagsByCertificate = validationErrorFlagsByCertificate.AsReadOnly();
				}
			}
		}
	}
}
