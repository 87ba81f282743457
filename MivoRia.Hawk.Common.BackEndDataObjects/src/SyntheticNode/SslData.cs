/*
 * Holds the result of one certificate check on top of SslDataFlyweight: certificate fields, the
 * endpoint port, a public key with its tracked size, and an ordered list of error codes for each
 * certificate name. Every output path (JSON Write, the TextFile row, the HTML header and cell
 * pair, and ToString) lets the base class write its part first and then appends this class's
 * fields in a fixed order. Read mirrors JSON Write key for key, Clear and the copy constructor
 * touch the same field set, and Randomize fills each field from a static default that a caller's
 * dictionary can replace under the matching Randomize*Key. The static IsError* pairs classify an
 * int code by its low byte, and the Has* properties apply them to the stored ErrorCode. PublicKey
 * and PublicKeySize are the one coupled pair, and every path here that changes the key assigns
 * through the PublicKey setter so the size follows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Certificate-check result record. Adds certificate fields, the endpoint port and
    /// per-certificate error codes to SslDataFlyweight, and writes them as JSON, CSV and HTML table
    /// cells in one fixed field order.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SslData : SslDataFlyweight, IEquatable<SslData>
    {
        /// <summary>
        /// Version of this class's own fields, kept apart from the base class version. VersionSsl
        /// validates incoming values against it, and Write passes it to AddEntry as the reference
        /// value for the "VS" entry.
        /// </summary>
        public const byte CurrentVersionValueSsl = 1;

        /// <summary>
        /// Every Randomize*Key below is this prefix, a dot and the field name, so the port key is
        /// "SslData.Port"; a caller replaces a default by putting its own RandomizeParameter under
        /// that exact string.
        /// </summary>
        public const string ClassName = "SslData";

        /// <summary>
        /// The Randomize*Key names are the keys callers use in the parameter dictionary given to
        /// Randomize, so renaming one silently drops any caller override for that field.
        /// </summary>
        public const string RandomizeVersionSslKey = ClassName + ".Version";

        /// <summary>
        /// The same key string goes both to the static random default and, from the property
        /// setter, to ConfigParameter.SetMember, so one name ties the two together for each bounded
        /// field.
        /// </summary>
        public const string RandomizeAuthorityInformationAccessKey = ClassName + ".AuthorityInformationAccess";

        public const string RandomizeAuthorityKeyIdentifierKey = ClassName + ".AuthorityKeyIdentifier";

        public const string RandomizeBasicConstraintsKey = ClassName + ".BasicConstraints";

        public const string RandomizeCrlDistributionPointsKey = ClassName + ".CrlDistributionPoints";

        public const string RandomizeCertificatePoliciesKey = ClassName + ".CertificatePolicies";

        public const string RandomizeCertificateThumbprintActualKey = ClassName + ".CertificateThumbprintActual";

        public const string RandomizeCertificateThumbprintExpectedKey = ClassName + ".CertificateThumbprintExpected";

        public const string RandomizeCertificateVersionNumberKey = ClassName + ".CertificateVersionNumber";

        public const string RandomizeCertificationPathKey = ClassName + ".CertificationPath";

        /// <summary>
        /// Keys how many entries CertificationPath gets, not the text of any entry; Randomize
        /// passes it to RandomizeStringList next to the parameter found under
        /// RandomizeCertificationPathKey.
        /// </summary>
        public const string RandomizeCertificationPathCountKey = ClassName + ".CertificationPathCount";

        /// <summary>
        /// Keys the single byte that Randomize draws to pick one per-certificate error code, or no
        /// dictionary at all when the draw is 0.
        /// </summary>
        public const string RandomizeDictionaryErrorCodesByCertificateNameKey = ClassName + ".DictionaryErrorCodesByCertificateName";

        public const string RandomizeEnhancedKeyUsageKey = ClassName + ".EnhancedKeyUsage";

        public const string RandomizeIssuerKey = ClassName + ".Issuer";

        /// <summary>
        /// Keys the IsValid draw, which Randomize stores straight into the field rather than
        /// through the property.
        /// </summary>
        public const string RandomizeIsValidKey = ClassName + ".IsValid";

        /// <summary>
        /// Names no property of its own; it keys the 0..1 draw that decides whether PublicKey
        /// receives random bytes or null.
        /// </summary>
        public const string RandomizeHasPublicKeyKey = ClassName + ".HasPublicKey";

        public const string RandomizeKeyUsageKey = ClassName + ".KeyUsage";

        /// <summary>
        /// Keys the port draw, which Randomize reads through RandomShort and then casts to ushort.
        /// </summary>
        public const string RandomizePortKey = ClassName + ".Port";

        public const string RandomizePublicKeyKey = ClassName + ".PublicKey";

        public const string RandomizePublicKeyParametersKey = ClassName + ".PublicKeyParameters";

        public const string RandomizePublicKeyThumbprintActualKey = ClassName + ".PublicKeyThumbprintActual";

        public const string RandomizePublicKeyThumbprintExpectedKey = ClassName + ".PublicKeyThumbprintExpected";

        public const string RandomizeSerialNumberKey = ClassName + ".SerialNumber";

        public const string RandomizeSignatureAlgorithmKey = ClassName + ".SignatureAlgorithm";

        public const string RandomizeSubjectKey = ClassName + ".Subject";

        public const string RandomizeSubjectKeyIdentifierKey = ClassName + ".SubjectKeyIdentifier";

        public const string RandomizeUrlKey = ClassName + ".Url";

        /// <summary>
        /// Length limits passed to ConfigParameter.SetMember for the longer extension fields. Most
        /// other string and byte fields use a literal 255 instead.
        /// </summary>
        public const short AuthorityInformationAccessMax = 1024;

        public const short CertificatePoliciesMax = 1024;

        public const short CrlDistributionPointsMax = 1024;

        /// <summary>
        /// PublicKey gets a larger limit than the other byte fields because it holds the whole key
        /// rather than a thumbprint or identifier.
        /// </summary>
        public const short PublicKeyMax = 2500;

        /// <summary>
        /// Two-letter JSON keys for this class's fields. They must stay unique across this class
        /// and its base classes, because both write into the same dictionary, and changing one
        /// stops stored JSON from reading back.
        /// </summary>
        private const string JsonKeyVersionSsl = "VS";

        private const string JsonKeyAuthorityInformationAccess = "AI";

        private const string JsonKeyAuthorityKeyIdentifier = "AK";

        private const string JsonKeyBasicConstraints = "BC";

        private const string JsonKeyCertificatePolicies = "CP";

        private const string JsonKeyCertificateThumbprintActual = "CA";

        private const string JsonKeyCertificateThumbprintExpected = "CE";

        private const string JsonKeyCertificateVersionNumber = "CV";

        /// <summary>
        /// "CH" holds a string list written from _certificationPath and read back with
        /// GetStringList into the same field.
        /// </summary>
        private const string JsonKeyCertificationPath = "CH";

        private const string JsonKeyCrlDistributionPoints = "CD";

        /// <summary>
        /// "DE" holds a nested object rather than a scalar: each certificate name maps to an array
        /// of numeric codes, built by WriteStatusCodes and parsed by
        /// ReadDictionaryErrorCodesByCertificateName.
        /// </summary>
        private const string JsonKeyDictionaryErrorCodesByCertificateName = "DE";

        private const string JsonKeyEnhancedKeyUsage = "EU";

        private const string JsonKeyIssuer = "IR";

        private const string JsonKeyIsValid = "IV";

        private const string JsonKeyKeyUsage = "KU";

        private const string JsonKeyPort = "PO";

        /// <summary>
        /// "PK" stores only the key bytes; PublicKeySize has no JSON key of its own and is
        /// recomputed from these bytes when Read assigns through PublicKey.
        /// </summary>
        private const string JsonKeyPublicKey = "PK";

        private const string JsonKeyPublicKeyParameters = "PP";

        private const string JsonKeyPublicKeyThumbprintActual = "PA";

        private const string JsonKeyPublicKeyThumbprintExpected = "PE";

        private const string JsonKeySerialNumber = "SN";

        private const string JsonKeySignatureAlgorithm = "SA";

        private const string JsonKeySubject = "SB";

        private const string JsonKeySubjectKeyIdentifier = "SK";

        private const string JsonKeyUrl = "UR";

        /// <summary>
        /// Version 1 is the only value produced for the version key when random data is generated.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSslHeavy = new RandomizeParameter(RandomizeVersionSslKey, 1L);

        /// <summary>
        /// Each plain EnglishStringRandomizeParameter here is given the single number 64; Issuer,
        /// Subject and SignatureAlgorithm also pass RandomizeStringCase.WordStart, and the last two
        /// pass a second number as well.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAuthorityKeyIdentifier = new EnglishStringRandomizeParameter(RandomizeAuthorityKeyIdentifierKey, 64);

        private static readonly RandomizeParameter RandomizeAuthorityInformationAccess = new EnglishStringRandomizeParameter(RandomizeAuthorityInformationAccessKey, 64);

        private static readonly RandomizeParameter RandomizeBasicConstraints = new EnglishStringRandomizeParameter(RandomizeBasicConstraintsKey, 64);

        private static readonly RandomizeParameter RandomizeCrlDistributionPoints = new EnglishStringRandomizeParameter(RandomizeCrlDistributionPointsKey, 64);

        private static readonly RandomizeParameter RandomizeCertificatePolicies = new EnglishStringRandomizeParameter(RandomizeCertificatePoliciesKey, 64);

        /// <summary>
        /// Thumbprint byte lengths are drawn between 32 and 64.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCertificateThumbprintActual = new RandomizeParameter(RandomizeCertificateThumbprintActualKey, 32L, 64L);

        private static readonly RandomizeParameter RandomizeCertificateThumbprintExpected = new RandomizeParameter(RandomizeCertificateThumbprintExpectedKey, 32L, 64L);

        /// <summary>
        /// Drawn from 0 to 10; Randomize reads it with RandomByte and writes the field directly,
        /// which is possible because the property has no setter logic.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCertificateVersionNumber = new RandomizeParameter(RandomizeCertificateVersionNumberKey, 0L, 10L);

        private static readonly RandomizeParameter RandomizeCertificationPath = new EnglishStringRandomizeParameter(RandomizeCertificationPathKey, 64);

        /// <summary>
        /// Entry counts from 1 to 5; it is paired with RandomizeCertificationPath, which supplies
        /// the text of each entry.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCertificationPathCount = new RandomizeParameter(RandomizeCertificationPathCountKey, 1L, 5L);

        /// <summary>
        /// The allowed values are every member of AvailableSslErrorCode. Randomize reads one as a
        /// byte and treats 0 as no per-certificate errors.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDictionaryErrorCodesByCertificateName = new RandomizeParameter(RandomizeDictionaryErrorCodesByCertificateNameKey, Enum.GetValues(typeof(AvailableSslErrorCode)).Cast<AvailableSslErrorCode>().Select(e => (long)e).ToArray());

        private static readonly RandomizeParameter RandomizeEnhancedKeyUsage = new EnglishStringRandomizeParameter(RandomizeEnhancedKeyUsageKey, 64);

        /// <summary>
        /// A 0..1 range that Randomize reads as a boolean to decide whether PublicKey is set or
        /// left null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasPublicKey = new RandomizeParameter(RandomizeHasPublicKeyKey, 0L, 1L);

        private static readonly RandomizeParameter RandomizeIssuer = new EnglishStringRandomizeParameter(RandomizeIssuerKey, RandomizeStringCase.WordStart, 64);

        private static readonly RandomizeParameter RandomizeIsValid = new BooleanRandomizeParameter(RandomizeIsValidKey);

        private static readonly RandomizeParameter RandomizeKeyUsage = new EnglishStringRandomizeParameter(RandomizeKeyUsageKey, 64);

        /// <summary>
        /// Random ports are drawn from 1024 to 65535 inclusive. Randomize reads this through
        /// RandomShort and casts to ushort, so a value above 32767 depends on that cast to come out
        /// right.
        /// </summary>
        private static readonly RandomizeParameter RandomizePort = new RandomizeParameter(RandomizePortKey, 1024L, 65535L);

        /// <summary>
        /// Key lengths from 128 to 256, all inside PublicKeyMax of 2500; this parameter is drawn
        /// only when the HasPublicKey draw comes out true.
        /// </summary>
        private static readonly RandomizeParameter RandomizePublicKey = new RandomizeParameter(RandomizePublicKeyKey, 128L, 256L);

        private static readonly RandomizeParameter RandomizePublicKeyParameters = new RandomizeParameter(RandomizePublicKeyParametersKey, 1L, 256L);

        private static readonly RandomizeParameter RandomizePublicKeyThumbprintActual = new RandomizeParameter(RandomizePublicKeyThumbprintActualKey, 32L, 64L);

        private static readonly RandomizeParameter RandomizePublicKeyThumbprintExpected = new RandomizeParameter(RandomizePublicKeyThumbprintExpectedKey, 32L, 64L);

        /// <summary>
        /// Serial number lengths are drawn from 1 to 24.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSerialNumber = new RandomizeParameter(RandomizeSerialNumberKey, 1L, 24L);

        /// <summary>
        /// Uses 24 as its second number where Subject uses 64, so signature algorithm names come
        /// out shorter than subjects.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSignatureAlgorithm = new EnglishStringRandomizeParameter(RandomizeSignatureAlgorithmKey, RandomizeStringCase.WordStart, 3, 24);

        private static readonly RandomizeParameter RandomizeSubject = new EnglishStringRandomizeParameter(RandomizeSubjectKey, RandomizeStringCase.WordStart, 3, 64);

        /// <summary>
        /// Fixed sample URLs chosen from when random data is generated. The set includes a
        /// non-https scheme.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUrl = new RandomizeParameter(RandomizeUrlKey, "https://www.vendor.example", "https://www.xyz.com", "https://www.abc.com", "https://vendor.example", "https://www.secure.com", "sftp://files.vendor.example");

        private static readonly RandomizeParameter RandomizeSubjectKeyIdentifier = new EnglishStringRandomizeParameter(RandomizeSubjectKeyIdentifierKey, 64);

        private string _authorityInformationAccess;

        private string _authorityKeyIdentifier;

        private string _basicConstraints;

        private string _certificatePolicies;

        /// <summary>
        /// Byte fields are stored and compared as raw arrays; text outputs show them through
        /// ConvertByteArrayToHexString, or only as a length in ToString.
        /// </summary>
        private byte[] _certificateThumbprintActual;

        private byte[] _certificateThumbprintExpected;

        /// <summary>
        /// A field rather than an auto property because Randomize passes it by ref and Read fills
        /// it through an out argument, and neither works on a property.
        /// </summary>
        private List<string> _certificationPath;

        /// <summary>
        /// Plain byte with no length limit or randomize key; Randomize and Read write it directly.
        /// </summary>
        private byte _certificateVersionNumber;

        private string _crlDistributionPoints;

        private string _enhancedKeyUsage;

        private string _issuer;

        private bool _isValid;

        private string _keyUsage;

        /// <summary>
        /// Unsigned 16-bit, so any value from 0 to 65535 fits; Clear and a new object leave it at
        /// 0.
        /// </summary>
        private ushort _port;

        private byte[] _publicKey;

        private byte[] _publicKeyParameters;

        private byte[] _publicKeyThumbprintActual;

        private byte[] _publicKeyThumbprintExpected;

        private byte[] _serialNumber;

        private string _signatureAlgorithm;

        /// <summary>
        /// Maps a certificate name to its ordered list of error codes; null means no
        /// per-certificate codes, and Equals treats null the same as an empty dictionary.
        /// </summary>
        private Dictionary<string, List<AvailableSslErrorCode>> _dictionaryErrorCodesByCertificateName;

        private string _subject;

        private string _subjectKeyIdentifier;

        /// <summary>
        /// Kept in step with _publicKey by the PublicKey setter. Reads and copies assign through
        /// PublicKey so this stays equal to the key length.
        /// </summary>
        private int _publicKeySize;

        /// <summary>
        /// Starts at the current version, so a new object, including one from the parameterless
        /// constructor, writes version 1 unless Read or the test property changes it.
        /// </summary>
        private byte _versionSsl = CurrentVersionValueSsl;

        public byte VersionSsl
        {
            get => _versionSsl;
            // Values read from stored data pass through ValidateVersionForReading against
            // CurrentVersionValueSsl, so a stored version this code does not support is caught at
            // read time.
            private set => _versionSsl = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSsl);
        }

        /// <summary>
        /// Writes the field directly with no validation, so tests can set versions that the private
        /// setter would reject.
        /// </summary>
        public byte VersionSslForUnitTest
        {
            get => _versionSsl;
            set => _versionSsl = value;
        }

        /// <summary>
        /// Each [DataMember] property below is a serialization member, so a data contract
        /// serializer that sets these properties runs the same SetMember calls as ordinary callers
        /// do.
        /// </summary>
        [DataMember]
        public string AuthorityInformationAccess
        {
            get => _authorityInformationAccess;
            // SetMember takes the length limit and the randomize key for every bounded field. The
            // key passed should match the property's own field.
            set => ConfigParameter.SetMember(ref _authorityInformationAccess, value, AuthorityInformationAccessMax, RandomizeAuthorityInformationAccessKey);
        }

        [DataMember]
        public string AuthorityKeyIdentifier
        {
            get => _authorityKeyIdentifier;
            set => ConfigParameter.SetMember(ref _authorityKeyIdentifier, value, 255, RandomizeAuthorityKeyIdentifierKey);
        }

        [DataMember]
        public string BasicConstraints
        {
            get => _basicConstraints;
            // The randomize key passed here is the AuthorityKeyIdentifier key, not
            // RandomizeBasicConstraintsKey.
            set => ConfigParameter.SetMember(ref _basicConstraints, value, 255, RandomizeAuthorityKeyIdentifierKey);
        }

        [DataMember]
        public string CertificatePolicies
        {
            get => _certificatePolicies;
            set => ConfigParameter.SetMember(ref _certificatePolicies, value, CertificatePoliciesMax, RandomizeCertificatePoliciesKey);
        }

        [DataMember]
        public byte[] CertificateThumbprintActual
        {
            get => _certificateThumbprintActual;
            set => ConfigParameter.SetMember(ref _certificateThumbprintActual, value, 255, RandomizeCertificateThumbprintActualKey);
        }

        [DataMember]
        public byte[] CertificateThumbprintExpected
        {
            get => _certificateThumbprintExpected;
            set => ConfigParameter.SetMember(ref _certificateThumbprintExpected, value, 255, RandomizeCertificateThumbprintExpectedKey);
        }

        /// <summary>
        /// Unlike the string and byte array properties, this one passes through no limit or
        /// randomize key; any byte is accepted.
        /// </summary>
        [DataMember]
        public byte CertificateVersionNumber
        {
            get => _certificateVersionNumber;
            set => _certificateVersionNumber = value;
        }

        /// <summary>
        /// The setter keeps the list reference it is given, so a caller who later edits that list
        /// changes this object's path as well.
        /// </summary>
        [DataMember]
        public List<string> CertificationPath
        {
            get => _certificationPath;
            set => _certificationPath = value;
        }

        [DataMember]
        public string CrlDistributionPoints
        {
            get => _crlDistributionPoints;
            set => ConfigParameter.SetMember(ref _crlDistributionPoints, value, CrlDistributionPointsMax, RandomizeCrlDistributionPointsKey);
        }

        [DataMember]
        public string EnhancedKeyUsage
        {
            get => _enhancedKeyUsage;
            set => ConfigParameter.SetMember(ref _enhancedKeyUsage, value, 255, RandomizeEnhancedKeyUsageKey);
        }

        [DataMember]
        public string Issuer
        {
            get => _issuer;
            set => ConfigParameter.SetMember(ref _issuer, value, 255, RandomizeIssuerKey);
        }

        /// <summary>
        /// No validation; any bool is stored as given.
        /// </summary>
        [DataMember]
        public bool IsValid
        {
            get => _isValid;
            set => _isValid = value;
        }

        [DataMember]
        public string KeyUsage
        {
            get => _keyUsage;
            set => ConfigParameter.SetMember(ref _keyUsage, value, 255, RandomizeKeyUsageKey);
        }

        /// <summary>
        /// Any ushort is stored as given; there is no range check here, unlike the 1024 to 65535
        /// range used for random data.
        /// </summary>
        [DataMember]
        public ushort Port
        {
            get => _port;
            set => _port = value;
        }

        [DataMember]
        public byte[] PublicKey
        {
            get => _publicKey;
            set
            {
                ConfigParameter.SetMember(ref _publicKey, value, PublicKeyMax, RandomizePublicKeyKey);
                // After SetMember runs, the size is taken from the stored field, so it reflects
                // whatever SetMember kept. A null key gives a size of 0.
                _publicKeySize = _publicKey?.Length ?? 0;
            }
        }

        [DataMember]
        public byte[] PublicKeyParameters
        {
            get => _publicKeyParameters;
            set => ConfigParameter.SetMember(ref _publicKeyParameters, value, 255, RandomizePublicKeyParametersKey);
        }

        [DataMember]
        public int PublicKeySize
        {
            get => _publicKeySize;
            // Setting the size directly is not checked against PublicKey, so the two can disagree
            // until PublicKey is next assigned.
            set => _publicKeySize = value;
        }

        [DataMember]
        public byte[] PublicKeyThumbprintActual
        {
            get => _publicKeyThumbprintActual;
            set => ConfigParameter.SetMember(ref _publicKeyThumbprintActual, value, 255, RandomizePublicKeyThumbprintActualKey);
        }

        [DataMember]
        public byte[] PublicKeyThumbprintExpected
        {
            get => _publicKeyThumbprintExpected;
            set => ConfigParameter.SetMember(ref _publicKeyThumbprintExpected, value, 255, RandomizePublicKeyThumbprintExpectedKey);
        }

        [DataMember]
        public byte[] SerialNumber
        {
            get => _serialNumber;
            set => ConfigParameter.SetMember(ref _serialNumber, value, 255, RandomizeSerialNumberKey);
        }

        [DataMember]
        public string SignatureAlgorithm
        {
            get => _signatureAlgorithm;
            set => ConfigParameter.SetMember(ref _signatureAlgorithm, value, 255, RandomizeSignatureAlgorithmKey);
        }

        /// <summary>
        /// Stores the given dictionary reference without copying it or checking its lists; the copy
        /// constructor is the only place here that builds a new outer dictionary.
        /// </summary>
        [DataMember]
        public Dictionary<string, List<AvailableSslErrorCode>> DictionaryErrorCodesByCertificateName
        {
            get => _dictionaryErrorCodesByCertificateName;
            set => _dictionaryErrorCodesByCertificateName = value;
        }

        [DataMember]
        public string Subject
        {
            get => _subject;
            set => ConfigParameter.SetMember(ref _subject, value, 255, RandomizeSubjectKey);
        }

        [DataMember]
        public string SubjectKeyIdentifier
        {
            get => _subjectKeyIdentifier;
            set => ConfigParameter.SetMember(ref _subjectKeyIdentifier, value, 255, RandomizeSubjectKeyIdentifierKey);
        }

        /// <summary>
        /// Every value stored through this override is either a code whose low byte names an
        /// AvailableSslErrorCode member or exactly 255.
        /// </summary>
        [DataMember]
        public override int ErrorCode
        {
            get => base.ErrorCode;
            set
            {
                // The value is cast to byte before the check, so only the low 8 bits are tested.
                // For example, 256 + n is tested as n, and that passes whenever n is a defined
                // code.
                if (Enum.IsDefined(typeof(AvailableSslErrorCode), (AvailableSslErrorCode)(byte)value))
                {
                    // When the check passes, the full int is stored, not the byte it was tested
                    // as.
                    base.ErrorCode = value;
                }
                else
                {
                    // Any code outside the enum is stored as 255, so every unknown code is
                    // recorded as the same single value.
                    base.ErrorCode = byte.MaxValue;
                }
            }
        }

        /// <summary>
        /// The Has* properties classify the current ErrorCode through the matching static IsError*
        /// helpers.
        /// </summary>
        public override bool HasConnectionFailure => IsErrorConnection(ErrorCode);

        public override bool HasDnsFailure => IsErrorDns(ErrorCode);

        /// <summary>
        /// A range test, not a single-code match: any code whose low byte is 60 to 138 counts.
        /// </summary>
        public override bool HasSslFailure => IsErrorSslFailure(ErrorCode);

        /// <summary>
        /// An unnamed code in the 60 to 138 range makes HasSslFailure true while every specific
        /// HasSslError* check below stays false, since each of those matches one named member only.
        /// </summary>
        public bool HasSslErrorNotTimeValid => IsErrorSslErrorNotTimeValid(ErrorCode);

        public bool HasSslErrorNotTimeNested => IsErrorSslErrorNotTimeNested(ErrorCode);

        public bool HasSslErrorRevoked => IsErrorSslErrorRevoked(ErrorCode);

        public bool HasSslErrorNotSignatureValid => IsErrorSslErrorNotSignatureValid(ErrorCode);

        public bool HasSslErrorNotValidForUsage => IsErrorSslErrorNotValidForUsage(ErrorCode);

        public bool HasSslErrorUntrustedRoot => IsErrorSslErrorUntrustedRoot(ErrorCode);

        public bool HasSslErrorRevocationStatusUnknown => IsErrorSslErrorRevocationStatusUnknown(ErrorCode);

        public bool HasSslErrorCyclic => IsErrorSslErrorCyclic(ErrorCode);

        public bool HasSslErrorInvalidExtension => IsErrorSslErrorInvalidExtension(ErrorCode);

        public bool HasSslErrorInvalidPolicyConstraints => IsErrorSslErrorInvalidPolicyConstraints(ErrorCode);

        public bool HasSslErrorInvalidBasicConstraints => IsErrorSslErrorInvalidBasicConstraints(ErrorCode);

        public bool HasSslErrorInvalidNameConstraints => IsErrorSslErrorInvalidNameConstraints(ErrorCode);

        public bool HasSslErrorHasNotSupportedNameConstraint => IsErrorSslErrorHasNotSupportedNameConstraint(ErrorCode);

        public bool HasSslErrorHasNotDefinedNameConstraint => IsErrorSslErrorHasNotDefinedNameConstraint(ErrorCode);

        public bool HasSslErrorHasNotPermittedNameConstraint => IsErrorSslErrorHasNotPermittedNameConstraint(ErrorCode);

        public bool HasSslErrorHasExcludedNameConstraint => IsErrorSslErrorHasExcludedNameConstraint(ErrorCode);

        public bool HasSslErrorPartialChain => IsErrorSslErrorPartialChain(ErrorCode);

        public bool HasSslErrorCtlNotTimeValid => IsErrorSslErrorCtlNotTimeValid(ErrorCode);

        public bool HasSslErrorCtlNotSignatureValid => IsErrorSslErrorCtlNotSignatureValid(ErrorCode);

        public bool HasSslErrorCtlNotValidForUsage => IsErrorSslErrorCtlNotValidForUsage(ErrorCode);

        public bool HasSslErrorOfflineRevocation => IsErrorSslErrorOfflineRevocation(ErrorCode);

        public bool HasSslErrorNoIssuanceChainPolicy => IsErrorSslErrorNoIssuanceChainPolicy(ErrorCode);

        public bool HasSslErrorNoCertificateFound => IsErrorSslErrorNoCertificateFound(ErrorCode);

        public bool HasSslErrorWeakAlgorithm => IsErrorSslErrorWeakAlgorithm(ErrorCode);

        public bool HasSslErrorInvalidCommonName => IsErrorSslErrorInvalidCommonName(ErrorCode);

        public bool HasSslErrorNoCommonAlgorithm => IsErrorSslErrorNoCommonAlgorithm(ErrorCode);

        public bool HasSslErrorHandshakeFailure => IsErrorSslErrorHandshakeFailure(ErrorCode);

        public bool HasSslErrorMissingSan => IsErrorSslErrorMissingSan(ErrorCode);

        public bool HasSslErrorCertificateMismatch => IsErrorSslErrorCertificateMismatch(ErrorCode);

        public bool HasSslErrorPublicKeyMismatch => IsErrorSslErrorPublicKeyMismatch(ErrorCode);

        public bool HasSslErrorCertificateAndPublicKeyMismatch => IsErrorSslErrorCertificateAndPublicKeyMismatch(ErrorCode);

        /// <summary>
        /// Matches only the Timeout code, through the same low-byte cast as the other checks.
        /// </summary>
        public override bool HasTimeoutFailure => IsErrorTimeout(ErrorCode);

        /// <summary>
        /// True for any of the four codes in IsErrorTransaction's switch; two of those,
        /// HttpInvalidStatusCode and ClientProcessor, also make IsErrorPageContent true.
        /// </summary>
        public override bool HasTransactionFailure => IsErrorTransaction(ErrorCode);

        /// <summary>
        /// Leaves every field at its initializer or type default, with VersionSsl at
        /// CurrentVersionValueSsl and PublicKeySize at 0.
        /// </summary>
        public SslData()
        { }

        /// <summary>
        /// Hands the address and typed code to the base constructor; this class's own fields keep
        /// the same defaults as the parameterless constructor.
        /// </summary>
        public SslData(IPAddress address, AvailableSslErrorCode errorCode)
            : base(address, errorCode)
        { }

        /// <summary>
        /// Copy constructor used by Clone. Byte arrays and the certification path list are shared
        /// with the source, not duplicated, so changing their contents in place affects both
        /// objects.
        /// </summary>
        public SslData(SslData copyFrom)
            : base(copyFrom)
        {
            // Copied from the field, not through VersionSsl, so a copy keeps even a version that
            // the validating private setter would reject.
            _versionSsl = copyFrom._versionSsl;

            // Strings are immutable, so sharing them with the source is the same as copying them.
            _authorityInformationAccess = copyFrom._authorityInformationAccess;
            _authorityKeyIdentifier = copyFrom._authorityKeyIdentifier;
            _basicConstraints = copyFrom._basicConstraints;
            _certificatePolicies = copyFrom._certificatePolicies;
            _certificateThumbprintActual = copyFrom._certificateThumbprintActual;
            _certificateThumbprintExpected = copyFrom._certificateThumbprintExpected;
            _certificateVersionNumber = copyFrom._certificateVersionNumber;
            _certificationPath = copyFrom._certificationPath;
            _crlDistributionPoints = copyFrom._crlDistributionPoints;
            _enhancedKeyUsage = copyFrom._enhancedKeyUsage;
            _issuer = copyFrom._issuer;
            _isValid = copyFrom._isValid;
            _keyUsage = copyFrom._keyUsage;
            _port = copyFrom._port;
            // This assignment goes through the property so that _publicKeySize is recomputed from
            // the copied key.
            PublicKey = copyFrom._publicKey;
            // The remaining byte arrays are copied by reference like the thumbprints above,
            // without going through their SetMember setters.
            _publicKeyParameters = copyFrom._publicKeyParameters;
            _publicKeyThumbprintActual = copyFrom._publicKeyThumbprintActual;
            _publicKeyThumbprintExpected = copyFrom._publicKeyThumbprintExpected;
            _serialNumber = copyFrom._serialNumber;
            _signatureAlgorithm = copyFrom._signatureAlgorithm;

            if (copyFrom._dictionaryErrorCodesByCertificateName != null)
            {
                // The dictionary itself is new, but its List values are the same instances as in
                // the source, so editing a code list in place shows up in both copies.
                _dictionaryErrorCodesByCertificateName = new Dictionary<string, List<AvailableSslErrorCode>>(copyFrom._dictionaryErrorCodesByCertificateName);
            }

            _subject = copyFrom._subject;
            _subjectKeyIdentifier = copyFrom._subjectKeyIdentifier;
        }

        /// <summary>
        /// Applies the base class's version-specific parameters first, then this class's version on
        /// top of that result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // parameters2 is what the flyweight's version step returns; only that result, not the
            // caller's original dictionary, feeds this class's own step.
            var parameters2 = SslDataFlyweight.GetVersionParameters(version, parameters);

            // This class's step is keyed by RandomizeVersionSslKey and measured against
            // CurrentVersionValueSsl, separately from whatever version key the base step uses.
            return RandomizeUtility.GetVersionParameters(version, parameters2, CurrentVersionValueSsl, RandomizeVersionSslKey);
        }

        /// <summary>
        /// The suppression covers the design rule that suggests a property instead of a
        /// parameterless method returning a value.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024")]
        public static string GetCsvHeader()
        {
            // The column order must match Write(TextFile). The header has no status-codes column,
            // and Write(TextFile) does not write one either.
            return $"{BaseMonitorData.GetCsvHeader()},authority-information-access,authority-key-identifier,basic-constraints,certificate-policies,certificate-thumbprint-actual,certificate-thumbprint-expected,certificate-version-number,certification-path,crl-distribution-points,enchanced-key-usage,issuer,is-valid,key-usage,port,public-key,public-key-parameters,public-key-thumbprint-actual,public-key-thumbprint-expected,serial-number,signature-algorithm,subject,subject-key-identifier";
        }

        public static bool IsErrorDns(int errorCode)
        {
            // Each int overload checks only the low byte of the code. For example, 256 + n is
            // treated like n.
            return IsErrorDns((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorDns(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.DnsFailure == errorCode;
        }

        public static bool IsErrorConnection(int errorCode)
        {
            return IsErrorConnection((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorConnection(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.ConnectionFailure == errorCode;
        }

        public static bool IsErrorSslFailure(int errorCode)
        {
            return IsErrorSslFailure((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslFailure(AvailableSslErrorCode errorCode)
        {
            // Every code from 60 to 138 inclusive counts as an SSL failure, including values in
            // that range that the enum does not name.
            return ((60 <= (int)errorCode) && ((int)errorCode <= 138));
        }

        /// <summary>
        /// True for HttpInvalidStatusCode and ClientProcessor only, with the same low-byte cast as
        /// the other int overloads.
        /// </summary>
        public static bool IsErrorPageContent(int errorCode)
        {
            return IsErrorPageContent((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorPageContent(AvailableSslErrorCode errorCode)
        {
            return ((errorCode == AvailableSslErrorCode.HttpInvalidStatusCode) || (errorCode == AvailableSslErrorCode.ClientProcessor));
        }

        public static bool IsErrorTimeout(int errorCode)
        {
            return IsErrorTimeout((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorTimeout(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.Timeout == errorCode;
        }

        /// <summary>
        /// From here to IsErrorSslErrorCertificateAndPublicKeyMismatch, each pair has the same
        /// shape: the int form keeps the low byte, and the enum form tests for one named member by
        /// equality.
        /// </summary>
        public static bool IsErrorSslErrorNotTimeValid(int errorCode)
        {
            return IsErrorSslErrorNotTimeValid((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorNotTimeValid(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorNotTimeValid == errorCode;
        }

        public static bool IsErrorSslErrorNotTimeNested(int errorCode)
        {
            return IsErrorSslErrorNotTimeNested((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorNotTimeNested(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorNotTimeNested == errorCode;
        }

        public static bool IsErrorSslErrorRevoked(int errorCode)
        {
            return IsErrorSslErrorRevoked((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorRevoked(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorRevoked == errorCode;
        }

        public static bool IsErrorSslErrorNotSignatureValid(int errorCode)
        {
            return IsErrorSslErrorNotSignatureValid((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorNotSignatureValid(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorNotSignatureValid == errorCode;
        }

        public static bool IsErrorSslErrorNotValidForUsage(int errorCode)
        {
            return IsErrorSslErrorNotValidForUsage((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorNotValidForUsage(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorNotValidForUsage == errorCode;
        }

        public static bool IsErrorSslErrorUntrustedRoot(int errorCode)
        {
            return IsErrorSslErrorUntrustedRoot((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorUntrustedRoot(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorUntrustedRoot == errorCode;
        }

        public static bool IsErrorSslErrorRevocationStatusUnknown(int errorCode)
        {
            return IsErrorSslErrorRevocationStatusUnknown((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorRevocationStatusUnknown(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorRevocationStatusUnknown == errorCode;
        }

        public static bool IsErrorSslErrorCyclic(int errorCode)
        {
            return IsErrorSslErrorCyclic((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorCyclic(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorCyclic == errorCode;
        }

        public static bool IsErrorSslErrorInvalidExtension(int errorCode)
        {
            return IsErrorSslErrorInvalidExtension((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorInvalidExtension(AvailableSslErrorCode errorCode)
        {
            return (AvailableSslErrorCode.SslErrorInvalidExtension == errorCode);
        }

        public static bool IsErrorSslErrorInvalidPolicyConstraints(int errorCode)
        {
            return IsErrorSslErrorInvalidPolicyConstraints((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorInvalidPolicyConstraints(AvailableSslErrorCode errorCode)
        {
            return (AvailableSslErrorCode.SslErrorInvalidPolicyConstraints == errorCode);
        }

        public static bool IsErrorSslErrorInvalidBasicConstraints(int errorCode)
        {
            return IsErrorSslErrorInvalidBasicConstraints((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorInvalidBasicConstraints(AvailableSslErrorCode errorCode)
        {
            return (AvailableSslErrorCode.SslErrorInvalidBasicConstraints == errorCode);
        }

        public static bool IsErrorSslErrorInvalidNameConstraints(int errorCode)
        {
            return IsErrorSslErrorInvalidNameConstraints((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorInvalidNameConstraints(AvailableSslErrorCode errorCode)
        {
            return (AvailableSslErrorCode.SslErrorInvalidNameConstraints == errorCode);
        }

        public static bool IsErrorSslErrorHasNotSupportedNameConstraint(int errorCode)
        {
            return IsErrorSslErrorHasNotSupportedNameConstraint((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorHasNotSupportedNameConstraint(AvailableSslErrorCode errorCode)
        {
            return (AvailableSslErrorCode.SslErrorHasNotSupportedNameConstraint == errorCode);
        }

        public static bool IsErrorSslErrorHasNotDefinedNameConstraint(int errorCode)
        {
            return IsErrorSslErrorHasNotDefinedNameConstraint((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorHasNotDefinedNameConstraint(AvailableSslErrorCode errorCode)
        {
            return (AvailableSslErrorCode.SslErrorHasNotDefinedNameConstraint == errorCode);
        }

        public static bool IsErrorSslErrorHasNotPermittedNameConstraint(int errorCode)
        {
            return IsErrorSslErrorHasNotPermittedNameConstraint((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorHasNotPermittedNameConstraint(AvailableSslErrorCode errorCode)
        {
            return (AvailableSslErrorCode.SslErrorHasNotPermittedNameConstraint == errorCode);
        }

        public static bool IsErrorSslErrorHasExcludedNameConstraint(int errorCode)
        {
            return IsErrorSslErrorHasExcludedNameConstraint((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorHasExcludedNameConstraint(AvailableSslErrorCode errorCode)
        {
            return (AvailableSslErrorCode.SslErrorHasExcludedNameConstraint == errorCode);
        }

        public static bool IsErrorSslErrorPartialChain(int errorCode)
        {
            return IsErrorSslErrorPartialChain((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorPartialChain(AvailableSslErrorCode errorCode)
        {
            return (AvailableSslErrorCode.SslErrorPartialChain == errorCode);
        }

        public static bool IsErrorSslErrorCtlNotTimeValid(int errorCode)
        {
            return IsErrorSslErrorCtlNotTimeValid((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorCtlNotTimeValid(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorCtlNotTimeValid == errorCode;
        }

        public static bool IsErrorSslErrorCtlNotSignatureValid(int errorCode)
        {
            return IsErrorSslErrorCtlNotSignatureValid((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorCtlNotSignatureValid(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorCtlNotSignatureValid == errorCode;
        }

        public static bool IsErrorSslErrorCtlNotValidForUsage(int errorCode)
        {
            return IsErrorSslErrorCtlNotValidForUsage((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorCtlNotValidForUsage(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorCtlNotValidForUsage == errorCode;
        }

        public static bool IsErrorSslErrorOfflineRevocation(int errorCode)
        {
            return IsErrorSslErrorOfflineRevocation((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorOfflineRevocation(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorOfflineRevocation == errorCode;
        }

        public static bool IsErrorSslErrorNoIssuanceChainPolicy(int errorCode)
        {
            return IsErrorSslErrorNoIssuanceChainPolicy((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorNoIssuanceChainPolicy(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorNoIssuanceChainPolicy == errorCode;
        }

        public static bool IsErrorSslErrorNoCertificateFound(int errorCode)
        {
            return IsErrorSslErrorNoCertificateFound((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorNoCertificateFound(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorNoCertificateFound == errorCode;
        }

        public static bool IsErrorSslErrorWeakAlgorithm(int errorCode)
        {
            return IsErrorSslErrorWeakAlgorithm((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorWeakAlgorithm(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorWeakAlgorithm == errorCode;
        }

        public static bool IsErrorSslErrorInvalidCommonName(int errorCode)
        {
            return IsErrorSslErrorInvalidCommonName((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorInvalidCommonName(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorInvalidCommonName == errorCode;
        }

        public static bool IsErrorSslErrorNoCommonAlgorithm(int errorCode)
        {
            return IsErrorSslErrorNoCommonAlgorithm((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorNoCommonAlgorithm(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorNoCommonAlgorithm == errorCode;
        }

        public static bool IsErrorSslErrorHandshakeFailure(int errorCode)
        {
            return IsErrorSslErrorHandshakeFailure((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorHandshakeFailure(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorHandshakeFailure == errorCode;
        }

        public static bool IsErrorSslErrorMissingSan(int errorCode)
        {
            return IsErrorSslErrorMissingSan((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorMissingSan(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorMissingSan == errorCode;
        }

        public static bool IsErrorSslErrorCertificateMismatch(int errorCode)
        {
            return IsErrorSslErrorCertificateMismatch((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorCertificateMismatch(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorCertificateMismatch == errorCode;
        }

        public static bool IsErrorSslErrorPublicKeyMismatch(int errorCode)
        {
            return IsErrorSslErrorPublicKeyMismatch((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorPublicKeyMismatch(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorPublicKeyMismatch == errorCode;
        }

        public static bool IsErrorSslErrorCertificateAndPublicKeyMismatch(int errorCode)
        {
            return IsErrorSslErrorCertificateAndPublicKeyMismatch((AvailableSslErrorCode)(byte)errorCode);
        }

        public static bool IsErrorSslErrorCertificateAndPublicKeyMismatch(AvailableSslErrorCode errorCode)
        {
            return AvailableSslErrorCode.SslErrorCertificateAndPublicKeyMismatch == errorCode;
        }

        /// <summary>
        /// Same low-byte cast as the others, so 256 plus one of the four transaction codes still
        /// returns true.
        /// </summary>
        public static bool IsErrorTransaction(int errorCode)
        {
            return IsErrorTransaction((AvailableSslErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Only the four listed HTTP and client codes count as transaction failures. Every other
        /// code returns false.
        /// </summary>
        public static bool IsErrorTransaction(AvailableSslErrorCode errorCode)
        {
            // Starts false, so any code outside the case list, named or not, falls through the
            // switch and returns false.
            var result = false;

            switch (errorCode)
            {
                case AvailableSslErrorCode.HttpInvalidStatusCode:
                case AvailableSslErrorCode.HttpInvalidServerAddress:
                case AvailableSslErrorCode.HttpConnectionPhaseFailure:
                case AvailableSslErrorCode.ClientProcessor:
                    result = true;

                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds text like "name:1,2name2:3". Nothing separates one certificate from the next, and
        /// codes appear as enum names when the value is named. The result is empty when the
        /// dictionary is null.
        /// </summary>
        private string GetStatusCodesString()
        {
            // Built with string concatenation, one new string per piece; callers are ToString and
            // GetMonitorContentAdditional, which both use the result as a single value.
            var result = string.Empty;

            if (_dictionaryErrorCodesByCertificateName != null)
            {
                // Follows the dictionary's own enumeration order, whereas Equals sorts the keys
                // before comparing.
                foreach (var key in _dictionaryErrorCodesByCertificateName.Keys)
                {
                    // The key came from Keys, so the lookup always finds an entry and its result
                    // is not checked.
                    _dictionaryErrorCodesByCertificateName.TryGetValue(key, out var errorCodes);

                    // The colon is appended even when the list is empty, so a certificate with no
                    // codes appears as just "name:".
                    result += key + ":";

                    // This assumes every key maps to a non-null list. A null list value throws
                    // here.
                    var size = errorCodes.Count;

                    for (var i = 0; i < size; i++)
                    {
                        var errorCode = errorCodes[i];

                        // The comma goes between codes only, so the list for one certificate never
                        // ends in a comma.
                        if (i > 0)
                        {
                            result += ",";
                        }

                        // Appending an enum value uses its ToString, so a value the enum does not
                        // name falls back to its number.
                        result += errorCode;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Empty and null strings are skipped. Byte fields show only their lengths, and value-type
        /// fields are always printed.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();

            // The base text comes first and each field below adds a ", name=value" piece, so the
            // result reads as one comma-separated list.
            result.Append(base.ToString());

            if (!string.IsNullOrEmpty(_authorityInformationAccess))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", authority_information_access={0}", _authorityInformationAccess);
            }

            if (!string.IsNullOrEmpty(_authorityKeyIdentifier))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", authority_key_identifier={0}", _authorityKeyIdentifier);
            }

            if (!string.IsNullOrEmpty(_basicConstraints))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", basic_constraints={0}", _basicConstraints);
            }

            if (!string.IsNullOrEmpty(_certificatePolicies))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", certificate_policies={0}", _certificatePolicies);
            }

            // For byte arrays a null check alone decides; an empty array still prints with a
            // length of 0.
            if (_certificateThumbprintActual != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", certificate_thumbprint_actual_len={0}", _certificateThumbprintActual.Length);
            }

            if (_certificateThumbprintExpected != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", certificate_thumbprint_expected_len={0}", _certificateThumbprintExpected.Length);
            }

            // A non-null but empty path still prints "certification_path=" with nothing after it,
            // while an empty string field is skipped entirely.
            if (_certificationPath != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", certification_path={0}", string.Join(",", _certificationPath));
            }

            result.AppendFormat(CultureInfo.InvariantCulture, ", certificate_version_number={0}", _certificateVersionNumber);

            if (!string.IsNullOrEmpty(_crlDistributionPoints))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", crl_distribution_points={0}", _crlDistributionPoints);
            }

            if (!string.IsNullOrEmpty(_enhancedKeyUsage))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", enhanced_key_usage={0}", _enhancedKeyUsage);
            }

            if (!string.IsNullOrEmpty(_issuer))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", issuer={0}", _issuer);
            }

            // Always printed, as True or False from bool formatting.
            result.AppendFormat(CultureInfo.InvariantCulture, ", is_valid={0}", _isValid);

            if (!string.IsNullOrEmpty(_keyUsage))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", key_usage={0}", _keyUsage);
            }

            result.AppendFormat(CultureInfo.InvariantCulture, ", port={0}", _port);

            // public_key_len comes from the array itself, not from PublicKeySize, so it shows the
            // real length even if PublicKeySize was set directly.
            if (_publicKey != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", public_key_len={0}", _publicKey.Length);
            }

            if (_publicKeyParameters != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", public_key_parameters_len={0}", _publicKeyParameters.Length);
            }

            if (_publicKeyThumbprintActual != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", public_key_thumbprint_actual_len={0}", _publicKeyThumbprintActual.Length);
            }

            if (_publicKeyThumbprintExpected != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", public_key_thumbprint_expected_len={0}", _publicKeyThumbprintExpected.Length);
            }

            if (_serialNumber != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", serial_number_len={0}", _serialNumber.Length);
            }

            if (!string.IsNullOrEmpty(_signatureAlgorithm))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", signature_algorithm={0}", _signatureAlgorithm);
            }

            // Always appended, so a record with no dictionary still shows "status_codes=" with an
            // empty value; it sits between signature_algorithm and subject, the same place as in
            // the HTML cells.
            result.AppendFormat(CultureInfo.InvariantCulture, ", status_codes={0}", GetStatusCodesString());

            if (!string.IsNullOrEmpty(_subject))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", subject={0}", _subject);
            }

            if (!string.IsNullOrEmpty(_subjectKeyIdentifier))
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", subject_key_identifier={0}", _subjectKeyIdentifier);
            }

            return result.ToString();
        }

        public override object Clone()
        {
            // Goes through the copy constructor, so a caller who wants to change arrays or the
            // path in the clone without touching this object must assign new ones rather than edit
            // in place.
            return new SslData(this);
        }

        /// <summary>
        /// Returns null when there is no dictionary. Otherwise each certificate name maps to an
        /// array of numeric codes. This is the form that ReadDictionaryErrorCodesByCertificateName
        /// reads back.
        /// </summary>
        private JsonObject WriteStatusCodes()
        {
            // Stays null when there is no dictionary, and Write passes that null to AddEntry as
            // the "DE" value.
            JsonObject result = null;

            if (_dictionaryErrorCodesByCertificateName != null)
            {
                // Capacity matches the source because every source entry gets exactly one output
                // entry.
                var resultObject = new Dictionary<string, JsonObject>(_dictionaryErrorCodesByCertificateName.Count);

                foreach (var entry in _dictionaryErrorCodesByCertificateName)
                {
                    var key = entry.Key;
                    var errorCodes = entry.Value;

                    // An empty code list still gets an entry, written as an empty array, so the
                    // certificate name survives a round trip.
                    var value = new List<JsonObject>();

                    foreach (var errorCode in errorCodes)
                    {
                        // Codes are written as numbers, which lets the reader cast them straight
                        // back to the enum.
                        value.Add(new JsonObject((uint)errorCode));
                    }

                    // Keys come from a dictionary and are already unique, so Add cannot meet a
                    // duplicate here.
                    resultObject.Add(key, new JsonObject(value));
                }

                result = new JsonObject(resultObject);
            }

            return result;
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // The base class writes first into the same dictionary. Keys must not collide with the
            // base class keys, or one entry replaces the other.
            base.Write(writer);

            // Built before the chain so it can go in as one entry; the order of entries in the
            // chain does not matter for reading, since Read looks up each key by name.
            var dictionaryStatusCodes = WriteStatusCodes();

            // The version is passed with CurrentVersionValueSsl as the reference value for this
            // entry.
            new JsonSerializationBuilder(writer).AddEntry(JsonKeyVersionSsl, _versionSsl, CurrentVersionValueSsl)

                                                .AddEntry(JsonKeyAuthorityInformationAccess, _authorityInformationAccess)

                                                .AddEntry(JsonKeyAuthorityKeyIdentifier, _authorityKeyIdentifier)

                                                .AddEntry(JsonKeyBasicConstraints, _basicConstraints)

                                                .AddEntry(JsonKeyCertificatePolicies, _certificatePolicies)

                                                .AddEntry(JsonKeyCertificateThumbprintActual, _certificateThumbprintActual)

                                                .AddEntry(JsonKeyCertificateThumbprintExpected, _certificateThumbprintExpected)

                                                .AddEntry(JsonKeyCertificationPath, _certificationPath)

                                                .AddEntry(JsonKeyCrlDistributionPoints, _crlDistributionPoints)

                                                .AddEntry(JsonKeyEnhancedKeyUsage, _enhancedKeyUsage)

                                                .AddEntry(JsonKeyIssuer, _issuer)

                                                .AddEntry(JsonKeyIsValid, _isValid)

                                                .AddEntry(JsonKeyKeyUsage, _keyUsage)

                                                .AddEntry(JsonKeyPort, _port)

                                                .AddEntry(JsonKeyPublicKey, _publicKey)

                                                .AddEntry(JsonKeyPublicKeyParameters, _publicKeyParameters)

                                                .AddEntry(JsonKeyPublicKeyThumbprintActual, _publicKeyThumbprintActual)

                                                .AddEntry(JsonKeyPublicKeyThumbprintExpected, _publicKeyThumbprintExpected)

                                                .AddEntry(JsonKeySerialNumber, _serialNumber)

                                                .AddEntry(JsonKeySignatureAlgorithm, _signatureAlgorithm)

                                                .AddEntry(JsonKeyDictionaryErrorCodesByCertificateName, dictionaryStatusCodes)

                                                .AddEntry(JsonKeySubject, _subject)

                                                .AddEntry(JsonKeySubjectKeyIdentifier, _subjectKeyIdentifier)

                                                .AddEntry(JsonKeyCertificateVersionNumber, _certificateVersionNumber);
        }

        /// <summary>
        /// Returns null for a null or non-dictionary input. Entries whose value is not an array are
        /// skipped, and each code keeps only its low byte.
        /// </summary>
        public Dictionary<string, List<AvailableSslErrorCode>> ReadDictionaryErrorCodesByCertificateName(JsonObject json)
        {
            // The method reads no instance state; it only builds and returns a new dictionary, and
            // Read is what stores the result.
            Dictionary<string, List<AvailableSslErrorCode>> result = null;

            if (json != null)
            {
                if (json.IsDictionary)
                {
                    // A dictionary input whose entries are all non-arrays still gives an empty,
                    // non-null dictionary.
                    result = new Dictionary<string, List<AvailableSslErrorCode>>();

                    var resultObject = json.DictionaryObject;

                    foreach (var entry in resultObject)
                    {
                        var key = entry.Key;
                        var value = entry.Value;

                        // Skipped entries leave no key behind, so a certificate whose value is not
                        // an array disappears from the result.
                        if (value.IsArray)
                        {
                            var stats = value.ArrayObject;

                            var size = stats.Count;

                            var errorCodes = new List<AvailableSslErrorCode>();

                            for (var i = 0; i < size; i++)
                            {
                                // Cast through byte, so for example an IntegerObject of 300 keeps
                                // 44, the same low-byte rule the IsError* int overloads use.
                                var errorCode = (AvailableSslErrorCode)(byte)stats[i].IntegerObject;

                                errorCodes.Add(errorCode);
                            }

                            // The source keys are unique dictionary keys, so this Add never meets
                            // a duplicate.
                            result.Add(key, errorCodes);
                        }
                    }
                }
            }

            return result;
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // The base fields are read first, from the same dictionary that JSON Write filled
            // after base.Write.
            base.Read(reader);

            var deserializer = new JsonDeserializer(reader);

            // Assigning through VersionSsl validates the stored version. A missing entry defaults
            // to the current version.
            VersionSsl = deserializer.GetByte(JsonKeyVersionSsl, CurrentVersionValueSsl);

            // Every field of this class is assigned somewhere in this method, so no value from
            // before the Read survives it.
            _authorityInformationAccess = deserializer.GetString(JsonKeyAuthorityInformationAccess);
            _authorityKeyIdentifier = deserializer.GetString(JsonKeyAuthorityKeyIdentifier);
            _basicConstraints = deserializer.GetString(JsonKeyBasicConstraints);
            _certificatePolicies = deserializer.GetString(JsonKeyCertificatePolicies);
            _certificateThumbprintActual = deserializer.GetBinary(JsonKeyCertificateThumbprintActual);
            _certificateThumbprintExpected = deserializer.GetBinary(JsonKeyCertificateThumbprintExpected);
            // Read without a default, unlike the version read above, which names
            // CurrentVersionValueSsl as its default.
            _certificateVersionNumber = deserializer.GetByte(JsonKeyCertificateVersionNumber);

            // Filled through an out argument straight into the field, replacing any list the
            // object held before.
            deserializer.GetStringList(JsonKeyCertificationPath, out _certificationPath);

            _crlDistributionPoints = deserializer.GetString(JsonKeyCrlDistributionPoints);
            _enhancedKeyUsage = deserializer.GetString(JsonKeyEnhancedKeyUsage);
            _issuer = deserializer.GetString(JsonKeyIssuer);
            _isValid = deserializer.GetBool(JsonKeyIsValid);
            _keyUsage = deserializer.GetString(JsonKeyKeyUsage);
            // Read as ushort, matching the field's type and the value JSON Write passes for "PO".
            _port = deserializer.GetUShort(JsonKeyPort);
            // Assigned through the property so that PublicKeySize follows the key that was read.
            // Other fields are assigned to their fields directly, bypassing the SetMember limits.
            PublicKey = deserializer.GetBinary(JsonKeyPublicKey);
            _publicKeyParameters = deserializer.GetBinary(JsonKeyPublicKeyParameters);
            _publicKeyThumbprintActual = deserializer.GetBinary(JsonKeyPublicKeyThumbprintActual);
            _publicKeyThumbprintExpected = deserializer.GetBinary(JsonKeyPublicKeyThumbprintExpected);
            _serialNumber = deserializer.GetBinary(JsonKeySerialNumber);
            _signatureAlgorithm = deserializer.GetString(JsonKeySignatureAlgorithm);
            // Kept in a local and turned into the dictionary only after the other fields are read.
            var jsonErrorCodesByCertificateName = deserializer.GetJsonObject(JsonKeyDictionaryErrorCodesByCertificateName);
            _subject = deserializer.GetString(JsonKeySubject);
            _subjectKeyIdentifier = deserializer.GetString(JsonKeySubjectKeyIdentifier);

            // Reset first so that a missing entry leaves no codes from an earlier read.
            _dictionaryErrorCodesByCertificateName = null;

            if (jsonErrorCodesByCertificateName != null)
            {
                _dictionaryErrorCodesByCertificateName = ReadDictionaryErrorCodesByCertificateName(jsonErrorCodesByCertificateName);
            }
        }

        /// <summary>
        /// The column order must match GetCsvHeader. Null byte arrays become empty fields, and path
        /// entries are joined with "|" so that the commas between fields stay unambiguous.
        /// </summary>
        public override void Write(TextFile writer)
        {
            // Base columns come first, matching BaseMonitorData.GetCsvHeader at the start of
            // GetCsvHeader.
            base.Write(writer);

            writer.WriteNextField(_authorityInformationAccess);
            writer.WriteNextField(_authorityKeyIdentifier);
            writer.WriteNextField(_basicConstraints);
            writer.WriteNextField(_certificatePolicies);
            // A null array writes an empty field, so the column count stays the same whether or
            // not a value is present.
            writer.WriteNextField(_certificateThumbprintActual == null ? string.Empty : _certificateThumbprintActual.ConvertByteArrayToHexString());
            writer.WriteNextField(_certificateThumbprintExpected == null ? string.Empty : _certificateThumbprintExpected.ConvertByteArrayToHexString());
            // Value types go through ToString with no culture argument, unlike ToString's
            // AppendFormat calls, which pass InvariantCulture.
            writer.WriteNextField(_certificateVersionNumber.ToString());
            // For example, a path of "a" and "b" is written as the single field "a|b", and a null
            // path as an empty field.
            writer.WriteNextField(_certificationPath == null ? string.Empty : string.Join("|", _certificationPath));
            writer.WriteNextField(_crlDistributionPoints);
            writer.WriteNextField(_enhancedKeyUsage);
            writer.WriteNextField(_issuer);
            // Written as True or False from bool formatting.
            writer.WriteNextField(_isValid.ToString());
            writer.WriteNextField(_keyUsage);
            writer.WriteNextField(_port.ToString());
            writer.WriteNextField(_publicKey == null ? string.Empty : _publicKey.ConvertByteArrayToHexString());
            writer.WriteNextField(_publicKeyParameters == null ? string.Empty : _publicKeyParameters.ConvertByteArrayToHexString());
            writer.WriteNextField(_publicKeyThumbprintActual == null ? string.Empty : _publicKeyThumbprintActual.ConvertByteArrayToHexString());
            writer.WriteNextField(_publicKeyThumbprintExpected == null ? string.Empty : _publicKeyThumbprintExpected.ConvertByteArrayToHexString());
            writer.WriteNextField(_serialNumber == null ? string.Empty : _serialNumber.ConvertByteArrayToHexString());
            writer.WriteNextField(_signatureAlgorithm);
            writer.WriteNextField(_subject);
            // SubjectKeyIdentifier is the last field written, matching the last column of
            // GetCsvHeader.
            writer.WriteNextField(_subjectKeyIdentifier);
        }

        /// <summary>
        /// Header cells must stay in the same order as the cells in GetMonitorContentAdditional.
        /// </summary>
        public override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var result = new HtmlWriter().Append(base.GetMonitorHeaderAdditional(format))

                                         .Th("Authority-Information-Access")
                                         .Th("Authority-Key-Identifier")
                                         .Th("Basic-Constraints")
                                         .Th("Certificate-Policies")
                                         .Th("Certificate-Thumbprint-Actual")
                                         .Th("Certificate-Thumbprint-Expected")
                                         .Th("Certificate-Version-Number")
                                         .Th("Certification-Path")
                                         .Th("Crl-Distribution-Points")
                                         .Th("Enhanced-Key-Usage")
                                         .Th("Issuer")
                                         .Th("Is-Valid")
                                         .Th("Key-Usage")
                                         .Th("Port")
                                         .Th("Public-Key")
                                         .Th("Public-Key-Parameters")
                                         .Th("Public-Key-Thumbprint-Actual")
                                         .Th("Public-Key-Thumbprint-Expected")
                                         .Th("Serial-Number")
                                         .Th("Signature-Algorithm")
                                         .Th("Status-Codes")
                                         .Th("Subject")
                                         .Th("Subject-Key-Identifier");

            // The base header cells are appended first, so the base content cells must also come
            // first in GetMonitorContentAdditional.
            return result.ToString();
        }

        public override string GetMonitorContentAdditional(MonitorFormat format)
        {
            // Null byte arrays become "&nbsp;" so their cells are not empty, while string fields
            // are passed to Td unchanged whether null or not.
            var result = new HtmlWriter().Append(base.GetMonitorContentAdditional(format))

                                         .Td(_authorityInformationAccess)
                                         .Td(_authorityKeyIdentifier)
                                         .Td(_basicConstraints)
                                         .Td(_certificatePolicies)
                                         .Td(_certificateThumbprintActual != null ? _certificateThumbprintActual.ConvertByteArrayToHexString() : "&nbsp;")
                                         .Td(_certificateThumbprintExpected != null ? _certificateThumbprintExpected.ConvertByteArrayToHexString() : "&nbsp;")
                                         .Td(_certificateVersionNumber)
                                         .Td(MonitorQuerySingleton.GetMonitorList(format, _certificationPath))
                                         .Td(_crlDistributionPoints)
                                         .Td(_enhancedKeyUsage)
                                         .Td(_issuer)
                                         .Td(_isValid)
                                         .Td(_keyUsage)
                                         .Td(_port)
                                         .Td(_publicKey != null ? _publicKey.ConvertByteArrayToHexString() : "&nbsp;")
                                         .Td(_publicKeyParameters != null ? _publicKeyParameters.ConvertByteArrayToHexString() : "&nbsp;")
                                         .Td(_publicKeyThumbprintActual != null ? _publicKeyThumbprintActual.ConvertByteArrayToHexString() : "&nbsp;")
                                         .Td(_publicKeyThumbprintExpected != null ? _publicKeyThumbprintExpected.ConvertByteArrayToHexString() : "&nbsp;")
                                         .Td(_serialNumber != null ? _serialNumber.ConvertByteArrayToHexString() : "&nbsp;")
                                         .Td(_signatureAlgorithm)
                                         .Td(GetStatusCodesString())
                                         .Td(_subject)
                                         .Td(_subjectKeyIdentifier);

            // Returns the base cells followed by this class's cells as one string, in the order
            // set by the header method.
            return result.ToString();
        }

        public bool Equals(SslData other)
        {
            // If either side was read from non-binary data, the version comparison is skipped.
            var isReadFromNonBinaryRawData = IsReadFromNonBinaryRawData || other.IsReadFromNonBinaryRawData;

            // A second name for the same flag; it is read only in the version term of the
            // comparison below.
            var checkReadFromNonBinaryRawData = isReadFromNonBinaryRawData;

            // The per-certificate dictionary is left out here and compared separately below, only
            // after every plain field already matches.
            var result = base.Equals(other) && (checkReadFromNonBinaryRawData || _versionSsl.Equals(other._versionSsl))

                                            && string.Equals(_authorityInformationAccess, other._authorityInformationAccess) && string.Equals(_authorityKeyIdentifier, other._authorityKeyIdentifier) && string.Equals(_basicConstraints, other._basicConstraints) && string.Equals(_certificatePolicies, other._certificatePolicies)

                                            && ObjectUtility.Equals(_certificateThumbprintActual, other._certificateThumbprintActual) && ObjectUtility.Equals(_certificateThumbprintExpected, other._certificateThumbprintExpected) && _certificateVersionNumber.Equals(other._certificateVersionNumber) && ObjectUtility.Equals(_certificationPath, other._certificationPath, false)

                                            && string.Equals(_crlDistributionPoints, other._crlDistributionPoints) && string.Equals(_enhancedKeyUsage, other._enhancedKeyUsage) && string.Equals(_issuer, other._issuer) && _isValid.Equals(other._isValid) && string.Equals(_keyUsage, other._keyUsage) && _port.Equals(other._port)

                                            && ObjectUtility.Equals(_publicKey, other._publicKey) && ObjectUtility.Equals(_publicKeyParameters, other._publicKeyParameters) && ObjectUtility.Equals(_publicKeyThumbprintActual, other._publicKeyThumbprintActual) && ObjectUtility.Equals(_publicKeyThumbprintExpected, other._publicKeyThumbprintExpected) && ObjectUtility.Equals(_serialNumber, other._serialNumber) && string.Equals(_signatureAlgorithm, other._signatureAlgorithm) && string.Equals(_subject, other._subject) && string.Equals(_subjectKeyIdentifier, other._subjectKeyIdentifier);

            // Set only inside the dictionary branch, and then used as the loop bound over the
            // sorted keys.
            var count = 0;

            if (result)
            {
                // Keys are copied into lists so they can be sorted; a null dictionary simply
                // leaves its list empty.
                var thisKeys = new List<string>();
                var otherKeys = new List<string>();

                if (_dictionaryErrorCodesByCertificateName != null)
                {
                    foreach (var key in _dictionaryErrorCodesByCertificateName.Keys)
                    {
                        thisKeys.Add(key);
                    }
                }

                if (other._dictionaryErrorCodesByCertificateName != null)
                {
                    foreach (var key in other._dictionaryErrorCodesByCertificateName.Keys)
                    {
                        otherKeys.Add(key);
                    }
                }

                // For example, keys {"b", "a"} on one side and {"a", "b"} on the other both sort
                // to ["a", "b"] and then compare equal.
                thisKeys.Sort();
                otherKeys.Sort();

                // Key sets are compared after sorting, so differences in dictionary order do not
                // matter. A null dictionary and an empty one compare equal.
                result = ObjectUtility.Equals(thisKeys, otherKeys, false);

                // Once the key sets match and are not empty, both dictionaries contain every key
                // in thisKeys, so both TryGetValue calls below find an entry.
                if (result && 0 < thisKeys.Count)
                {
                    // Counts from the dictionary, which matches the number of sorted keys once the
                    // key sets are known to be equal.
                    count = _dictionaryErrorCodesByCertificateName.Count;

                    for (var k = 0; k < count; k++)
                    {
                        var key = thisKeys[k];

                        _dictionaryErrorCodesByCertificateName.TryGetValue(key, out var thisAvailableSslErrorCodes);
                        other._dictionaryErrorCodesByCertificateName.TryGetValue(key, out var otherAvailableSslErrorCodes);

                        // A null code list on either side throws here.
                        var thisCount = thisAvailableSslErrorCodes.Count;
                        var otherCount = otherAvailableSslErrorCodes.Count;

                        // Lists of different lengths end the comparison at once, before any
                        // element is checked.
                        result = thisCount == otherCount;

                        if (!result)
                        {
                            break;
                        }

                        for (var i = 0; i < thisCount; i++)
                        {
                            // Code lists are compared in order, so the same codes in a different
                            // order are not equal.
                            result = thisAvailableSslErrorCodes[i] == otherAvailableSslErrorCodes[i];

                            if (!result)
                            {
                                break;
                            }
                        }

                        // Stops the walk over certificates at the first certificate whose lists
                        // differ.
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }

            // result is true only when the plain fields, the key sets and every code list in order
            // all match.
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class randomizes first, which sets Host for the per-certificate dictionary
            // key below and sets the timing and size values that are cleared next.
            base.Randomize(parameters);

            // The timing and size values are cleared after the base class randomizes, so SSL test
            // data never carries them.
            AuthenticationTimeMSec = null;
            SslTimeMSec = null;
            SendTimeMSec = null;
            WaitTimeMSec = null;
            ReceiveTimeMSec = null;
            UploadSize = null;
            DownloadSize = null;

            // Strings go through their property setters, so the values drawn pass through
            // ConfigParameter.SetMember with each field's limit and key.
            AuthorityInformationAccess = RandomizeUtility.RandomString(parameters, RandomizeAuthorityInformationAccess);
            AuthorityKeyIdentifier = RandomizeUtility.RandomString(parameters, RandomizeAuthorityKeyIdentifier);
            BasicConstraints = RandomizeUtility.RandomString(parameters, RandomizeBasicConstraints);
            CertificatePolicies = RandomizeUtility.RandomString(parameters, RandomizeCertificatePolicies);

            // Byte arrays also go through their setters, the same way as the strings above.
            CertificateThumbprintActual = RandomizeUtility.RandomBinary(parameters, RandomizeCertificateThumbprintActual);
            CertificateThumbprintExpected = RandomizeUtility.RandomBinary(parameters, RandomizeCertificateThumbprintExpected);
            // Assigned directly to the field, which skips the setter validation.
            _certificateVersionNumber = RandomizeUtility.RandomByte(parameters, RandomizeCertificateVersionNumber);

            // Fills the path list with a random number of strings, using the two parameters for
            // the string content and the count.
            RandomizeUtility.RandomizeStringList(ref _certificationPath, RandomizeUtility.TryGetValue(parameters, RandomizeCertificationPath), RandomizeUtility.TryGetValue(parameters, RandomizeCertificationPathCount));

            CrlDistributionPoints = RandomizeUtility.RandomString(parameters, RandomizeCrlDistributionPoints);
            EnhancedKeyUsage = RandomizeUtility.RandomString(parameters, RandomizeEnhancedKeyUsage);
            Issuer = RandomizeUtility.RandomString(parameters, RandomizeIssuer);
            // Written to the field like the version number; the IsValid property has no setter
            // logic, so the result would be the same through it.
            _isValid = RandomizeUtility.RandomBoolean(parameters, RandomizeIsValid);
            KeyUsage = RandomizeUtility.RandomString(parameters, RandomizeKeyUsage);
            _port = (ushort)RandomizeUtility.RandomShort(parameters, RandomizePort);

            // The HasPublicKey draw decides between random key bytes and null, and PublicKeySize
            // follows in both cases through the setter.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPublicKey))
            {
                PublicKey = RandomizeUtility.RandomBinary(parameters, RandomizePublicKey);
            }
            else
            {
                PublicKey = null;
            }

            // Drawn every time, whether or not a public key was set above.
            PublicKeyParameters = RandomizeUtility.RandomBinary(parameters, RandomizePublicKeyParameters);
            PublicKeyThumbprintActual = RandomizeUtility.RandomBinary(parameters, RandomizePublicKeyThumbprintActual);
            PublicKeyThumbprintExpected = RandomizeUtility.RandomBinary(parameters, RandomizePublicKeyThumbprintExpected);
            SerialNumber = RandomizeUtility.RandomBinary(parameters, RandomizeSerialNumber);
            SignatureAlgorithm = RandomizeUtility.RandomString(parameters, RandomizeSignatureAlgorithm);

            // The drawn byte is read as an AvailableSslErrorCode. A value of 0 means no
            // per-certificate errors and leaves the dictionary null.
            var errorCode = RandomizeUtility.RandomByte(parameters, RandomizeDictionaryErrorCodesByCertificateName);

            if (0 < errorCode)
            {
                var codes = new List<AvailableSslErrorCode>();

                codes.Add((AvailableSslErrorCode)errorCode);

                _dictionaryErrorCodesByCertificateName = new Dictionary<string, List<AvailableSslErrorCode>>();
                // The single entry is keyed by the base Host, so Host must already be set by the
                // base Randomize call.
                _dictionaryErrorCodesByCertificateName.Add(Host, codes);
            }
            else
            {
                _dictionaryErrorCodesByCertificateName = null;
            }

            // Subject and its key identifier are drawn last, after the error-code dictionary.
            Subject = RandomizeUtility.RandomString(parameters, RandomizeSubject);
            SubjectKeyIdentifier = RandomizeUtility.RandomString(parameters, RandomizeSubjectKeyIdentifier);
        }

        public override void Clear()
        {
            // Base fields are cleared first, then each field of this class goes back to its type
            // default.
            base.Clear();

            // Clearing only drops this object's references; arrays and lists shared with a clone
            // or copy stay as they are in that other object.
            _authorityInformationAccess = null;
            _authorityKeyIdentifier = null;
            _basicConstraints = null;
            _certificatePolicies = null;
            _certificationPath = null;
            _certificateThumbprintActual = null;
            _certificateThumbprintExpected = null;
            _certificateVersionNumber = 0;
            _crlDistributionPoints = null;
            _enhancedKeyUsage = null;
            _issuer = null;
            _isValid = false;
            _keyUsage = null;
            _port = 0;
            // Assigned through the property so that PublicKeySize also resets to 0. The SSL
            // version field is not reset here.
            PublicKey = null;
            _publicKeyParameters = null;
            _publicKeyThumbprintActual = null;
            _publicKeyThumbprintExpected = null;
            _serialNumber = null;
            _signatureAlgorithm = null;
            // Set to null rather than emptied, so a dictionary shared by reference with another
            // object is left untouched.
            _dictionaryErrorCodesByCertificateName = null;
            _subject = null;
            _subjectKeyIdentifier = null;
        }

        public override void ValidateVersion()
        {
            // Base version problems are checked first.
            base.ValidateVersion();

            // Runs after the base class check, so base version problems are reported first.
            BinaryFileUtility.ValidateVersion(this, nameof(VersionSsl), VersionSsl, CurrentVersionValueSsl);
        }
    }
}
