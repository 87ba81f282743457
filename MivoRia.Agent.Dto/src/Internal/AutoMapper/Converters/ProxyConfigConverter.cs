/*
 * Converts a feeder proxy configuration into a proxy config DTO. Convert maps the proxy type enum
 * through the mapper. InternalConvert then obtains an encryption provider from the factory on
 * first use and fills credentials, bypass list and proxy URL in that order. Credentials are
 * decrypted per entry with that entry's own key, and blank bypass text or a blank URL leaves the
 * matching target property unchanged.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Foundation.Security;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

using System.ComponentModel;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class ProxyConfigConverter : ITypeConverter<IFeederProxyConfig, IProxyConfig>
	{
		private IDtoEntityFactory _factory;

		/// <summary>
		/// Cached provider, created on first use by InternalConvert and reused by later conversions
		/// on this instance.
		/// </summary>
		private IEncryptionProvider _EncryptionProvider { get; set; }

		private void ConvertAuthenticationCredentials(IFeederProxyConfig srcImmutable, IProxyConfigMutable dstMutable)
		{
			// A null or empty list leaves AuthenticationCredentials as it was. Otherwise a new
			// list replaces it, holding one decrypted user name and password pair per entry.
			if (srcImmutable.ListAuthentications != null && srcImmutable.ListAuthentications.Count > 0)
			{
				dstMutable.AuthenticationCredentials = new List<(MivoRia.Agent.Domain.ValueTypes.Tests.TestUserName UserName, MivoRia.Agent.Domain.ValueTypes.Tests.TestPassword Password)>();
				foreach (IFeederAuthentication feederAuthentication in srcImmutable.ListAuthentications)
				{
					// Decryption failures are not caught here and propagate out of Convert
					// unwrapped.
					string username = _EncryptionProvider.Decrypt(feederAuthentication.AuthenticationUsername, feederAuthentication.AuthenticationKey);
					var usernamevalid = new MivoRia.Agent.Domain.ValueTypes.Tests.TestUserName(username);

					string password = _EncryptionProvider.Decrypt(feederAuthentication.AuthenticationPassword, feederAuthentication.AuthenticationKey);
					var passwordvalid = new MivoRia.Agent.Domain.ValueTypes.Tests.TestPassword(password);
					dstMutable.AuthenticationCredentials.Add((usernamevalid, passwordvalid));
				}
			}
		}

		private void ConvertBypassList(IFeederProxyConfig src, IProxyConfigMutable dstMutable)
		{
			if (!string.IsNullOrWhiteSpace(src.ProxyBypassUrl))
			{
				// RemoveEmptyEntries drops only zero-length parts and nothing is trimmed.
				// "a.com,,b.com" gives ["a.com", "b.com"], while "a.com, b.com" keeps " b.com"
				// with its leading space.
				dstMutable.BypassList = new List<string>(src.ProxyBypassUrl.Split(",", StringSplitOptions.RemoveEmptyEntries));
			}
		}

		private void ConvertProxyUrl(IFeederProxyConfig src, IProxyConfigMutable dstMutable)
		{
			if (!string.IsNullOrWhiteSpace(src.ProxyUrl))
			{
				// The Uri(string) constructor expects an absolute URI. Text it cannot parse throws
				// UriFormatException, which InternalConvert wraps.
				dstMutable.ProxyUrl = new Uri(src.ProxyUrl);
			}
		}

		public ProxyConfigConverter(IDtoEntityFactory factory) => _factory = factory;

		public IProxyConfig Convert(IFeederProxyConfig? src, IProxyConfig? dst, ResolutionContext context)
		{

			dst ??= _factory.Create<IProxyConfig>();
			if (src == null)
			{
				return dst;
			}

			IProxyConfigMutable dstMutable = (IProxyConfigMutable)dst;

			try
			{
				dstMutable.ProxyConfigType = context.Mapper.Map<AvailableProxyConfigType>(src.ProxyType);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("IFeederProxyConfig", "ProxyType",
					"MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableProxyConfigType", src.ProxyType, "IProxyConfig", "ProxyConfigType",
					typeof(AvailableProxyConfigType), srcException);
			}

			InternalConvert(src, context, ref dstMutable);
			return dst;
		}

		/// <summary>
		/// Manual function to cast types
		/// </summary>
		private T? ConvertWithTypeConverter<T>(object? srcValue)
		{
			// Null returns default(T). Otherwise T's TypeDescriptor converter is used if it
			// accepts the value's runtime type, else Convert.ChangeType.
			if (srcValue == null)
			{
				return default; // null
			}

			Type sourceType = typeof(T);

			TypeConverter targetConverter = TypeDescriptor.GetConverter(sourceType);

			if (targetConverter.CanConvertFrom(srcValue.GetType()))
			{
				return (T?)targetConverter.ConvertFrom(srcValue);
			}
			else
			{
				return (T?)System.Convert.ChangeType(srcValue, typeof(T));
			}
		}

		private void InternalConvert(IFeederProxyConfig src,
			ResolutionContext context, ref IProxyConfigMutable dstMutable)
		{
			// Must run before ConvertAuthenticationCredentials, which dereferences the provider
			// for every entry.
			if (_EncryptionProvider == null)
				_EncryptionProvider = _factory.Create<IEncryptionProvider>();
			ConvertAuthenticationCredentials(src, dstMutable);
			ConvertBypassList(src, dstMutable);
			try
			{
				ConvertProxyUrl(src, dstMutable);
			}
			catch (UriFormatException srcException)
			{
				throw new DtoConversionException("IFeederProxyConfig", "ProxyUrl",
					typeof(IFeederProxyConfig).GetProperty(nameof(IFeederProxyConfig.ProxyUrl))!.PropertyType.ToString(), src.ProxyUrl, "IProxyConfig", "ProxyUrl",
					typeof(IProxyConfig).GetProperty(nameof(IProxyConfig.ProxyUrl))!.PropertyType, srcException);
			}
		}
	}
}
