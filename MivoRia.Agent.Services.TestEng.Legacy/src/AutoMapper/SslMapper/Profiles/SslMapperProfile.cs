/*
 * Defines two AutoMapper maps: a metric item to SslData, then SslData to
 * SyntheticNodeSslTestResultsData. In the first map, each SslData member is filled by a value
 * resolver that receives a fixed dotted key string, and after those members are set, an after-map
 * step totals three timing values into SpanMSec. The second map reads only that total. Both maps
 * must be registered, and the first must run before the second, for the total time to carry
 * through.
 */
using AutoMapper;
using MivoRia.Agent.Dto;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.SslMapper.ValueResolvers;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.SslMapper.Profiles
{
    /// <summary>
    /// Registering this profile with an AutoMapper configuration makes both maps in its constructor
    /// available to a mapper. Nothing else is declared here, so any resolver used below must be
    /// constructible by that configuration's service construction.
    /// </summary>
    public class SslMapperProfile : Profile
    {
        /// <summary>
        /// Gives the profile a fixed name instead of AutoMapper's default, so it is identified by
        /// this string wherever profiles are looked up or reported by name.
        /// </summary>
        public override string ProfileName => "SslMapperProfile";

        /// <summary>
        /// Maps are created once, when the profile is constructed. Changing a key string or
        /// resolver here affects every later mapping that uses this configuration.
        /// </summary>
        public SslMapperProfile()
        {
            // Each ForMember passes a lambda that ignores its input and returns a constant key, so
            // the resolver receives that key as its source member value and looks the result up
            // itself. The resolver's type argument sets the type it returns: timings are int?, the
            // port is ushort, the certificate version is byte, hex-encoded keys are byte[],
            // epoch-seconds keys are DateTime, and the one boolean key is bool. MemberList.None
            // turns off configuration validation, so SslData members without a ForMember are left
            // unmapped without an error. In AfterMap, a missing normalized timing counts as 0; for
            // example, DNS 12, connect 30 and a null key exchange give a SpanMSec of 42.
            this.CreateMap<IMetricItem, SslData>(MemberList.None)

                .ForMember(dest => dest.Address,
                            opt => opt.MapFrom<IpAddressResolver, string>(key => "common.results.host.address"))

                .ForMember(dest => dest.ConnectTimeMSec,
                           opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key => "common.results.metrics.connect.ms"))

                .ForMember(dest => dest.DnsTimeMSec,
                           opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key => "common.results.metrics.dns.ms"))

                .ForMember(dest => dest.ErrorCode,
                           opt => opt.MapFrom<SslErrorValueResolver, string>(key => "common.results.error-code"))

                .ForMember(dest => dest.Name,
                           opt => opt.MapFrom<HostNameResolver, string>(key => "common.results.host.name"))

                .ForMember(dest => dest.Port,
                           opt => opt.MapFrom<NumericMetricValueResolver<ushort>, string>(key => "common.results.host.address.port"))

                .ForMember(dest => dest.KeyExchangeTimeMSec,
                           opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key => "common.results.metrics.ssl.ms"))

                .ForMember(dest => dest.AuthorityInformationAccess,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.authority-information-access"))

                .ForMember(dest => dest.AuthorityKeyIdentifier,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.authority-key-identifier"))

                .ForMember(dest => dest.BasicConstraints,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.basic-constraints"))

                .ForMember(dest => dest.CertificatePolicies,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.certificate-policies"))

                .ForMember(dest => dest.CertificateThumbprintActual,
                           opt => opt.MapFrom<GenericValueResolver<byte[]>, string>(key => "cp-ssl.results.certificate.thumbprint.hex-encoded"))

                .ForMember(dest => dest.CertificateThumbprintExpected,
                           opt => opt.MapFrom<GenericValueResolver<byte[]>, string>(key => "cp-ssl.results.thumbprint-expected.hex-encoded"))

                .ForMember(dest => dest.CertificateVersionNumber,
                           opt => opt.MapFrom<NumericMetricValueResolver<byte>, string>(key => "cp-ssl.results.certificate.version.number"))

                .ForMember(dest => dest.CertificationPath,
                           opt => opt.MapFrom<GenericValueResolver<System.Collections.Generic.List<string>>, string>(key => "cp-ssl.results.certificate.certification-path.list-string"))

                .ForMember(dest => dest.CrlDistributionPoints,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.crl-distribution-points"))

                .ForMember(dest => dest.EnhancedKeyUsage,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.enhanced-key-usage"))

                .ForMember(dest => dest.Issuer,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.issuer"))

                .ForMember(dest => dest.IsValid,
                           opt => opt.MapFrom<GenericValueResolver<bool>, string>(key => "cp-ssl.results.certificate.is-certificate-valid.boolean"))

                .ForMember(dest => dest.KeyUsage,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.key-usage"))

                .ForMember(dest => dest.PublicKey,
                           opt => opt.MapFrom<GenericValueResolver<byte[]>, string>(key => "cp-ssl.results.certificate.public-key.hex-encoded"))

                .ForMember(dest => dest.PublicKeyParameters,
                           opt => opt.MapFrom<GenericValueResolver<byte[]>, string>(key => "cp-ssl.results.certificate.public-key-parameters.hex-encoded"))

                .ForMember(dest => dest.PublicKeyThumbprintActual,
                           opt => opt.MapFrom<GenericValueResolver<byte[]>, string>(key => "cp-ssl.results.public-key-thumbprint.hex-encoded"))

                .ForMember(dest => dest.PublicKeyThumbprintExpected,
                           opt => opt.MapFrom<GenericValueResolver<byte[]>, string>(key => "cp-ssl.results.public-key-expected.hex-encoded"))

                .ForMember(dest => dest.SerialNumber,
                           opt => opt.MapFrom<GenericValueResolver<byte[]>, string>(key => "cp-ssl.results.certificate.serial-number.hex-encoded"))

                .ForMember(dest => dest.SignatureAlgorithm,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.signature-algorithm"))

                .ForMember(dest => dest.Subject,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.subject"))

                .ForMember(dest => dest.SubjectAlternativeName,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.subject-alternative-name"))

                .ForMember(dest => dest.SubjectKeyIdentifier,
                           opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssl.results.certificate.subject-key-identifier"))

                .ForMember(dest => dest.ValidFrom,
                           opt => opt.MapFrom<GenericValueResolver<DateTime>, string>(key => "cp-ssl.results.certificate.valid-from.epoch-seconds"))

                .ForMember(dest => dest.ValidTo,
                           opt => opt.MapFrom<GenericValueResolver<DateTime>, string>(key => "cp-ssl.results.certificate.valid-to.epoch-seconds"))

                .AfterMap((src, dest) => dest.SpanMSec = (dest.DnsTimeMSecNormalized.HasValue ? dest.DnsTimeMSecNormalized.Value : 0) +
                                                         (dest.ConnectTimeMSecNormalized.HasValue ? dest.ConnectTimeMSecNormalized.Value : 0) +
                                                         (dest.KeyExchangeTimeMSecNormalized.HasValue ? dest.KeyExchangeTimeMSecNormalized.Value : 0));

            // ConvertUsing replaces AutoMapper's member-by-member mapping for this pair. As a
            // result, the only destination member this map sets is TotalTimeMSec, and every other
            // member keeps whatever value the destination instance already had.
            this.CreateMap<SslData, SyntheticNodeSslTestResultsData>()
                .ConvertUsing((source, destination) =>
                              {
                                  // A zero or negative span becomes 0, so a span of -5 gives 0 and
                                  // a span of 42 stays 42.
                                  destination.TotalTimeMSec = source.SpanMSec > 0 ? source.SpanMSec : 0;

                                  // The same destination instance that came into the lambda is
                                  // returned, so the mapping result is that object with
                                  // TotalTimeMSec set.
                                  return destination;
                              });
        }
    }
}
