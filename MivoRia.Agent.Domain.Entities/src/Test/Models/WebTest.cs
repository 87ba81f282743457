/*
 * Abstract base for web tests, adding bandwidth throttle settings, client certificate bytes and
 * passphrase, HTTP test settings, the post data format and the authentication scheme to BaseTest.
 * Each value lives in one auto-property. The explicit mutable-interface members only forward to
 * it, so setting through either view changes the same value. The browser and WebSocket test types
 * inherit these members.
 */
using System.Collections.Generic;
using System.Net;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
	internal abstract class WebTest : BaseTest, IWebTest, IWebTestMutable
	{
		/// <summary>
		/// Protected Constructor for Serialization.
		/// </summary>
		protected WebTest() { }

		#region Property: BandwidthThrottleSettings

		public IBandwidthThrottleSettings BandwidthThrottleSettings { get; set; }

		IBandwidthThrottleSettings IWebTestMutable.BandwidthThrottleSettings
		{
			get => BandwidthThrottleSettings;
			set => BandwidthThrottleSettings = value;
		}

		#endregion

		#region Property: CertificateData

		/// <summary>
		/// Stored as given, not copied, so both views share the caller's list instance.
		/// </summary>
		public IReadOnlyList<byte> CertificateData { get; set; }

		/// <inheritdoc />
		IReadOnlyList<byte> IWebTestMutable.CertificateData
		{
			get => CertificateData;
			set => CertificateData = value;
		}

		#endregion

		#region Property: CertificatePassphrase

		public TestPassword CertificatePassphrase { get; set; }

		/// <inheritdoc />
		TestPassword IWebTestMutable.CertificatePassphrase
		{
			get => CertificatePassphrase;
			set => CertificatePassphrase = value;
		}

		#endregion

		#region Property: HttpTestSettings

		public AvailableHttpTestSettings HttpTestSettings { get; set; }

		/// <inheritdoc />
		AvailableHttpTestSettings IWebTestMutable.HttpTestSettings
		{
			get => HttpTestSettings;
			set => HttpTestSettings = value;
		}

		#endregion

		#region Property: RequestPostDataFormatType

		public AvailableTextFormatType RequestPostDataFormatType { get; set; }

		/// <inheritdoc />
		AvailableTextFormatType IWebTestMutable.RequestPostDataFormatType
		{
			get => RequestPostDataFormatType;
			set => RequestPostDataFormatType = value;
		}

		#endregion

		#region Implementation of IAuthenticationMethodTypeIdFeature

		/// <summary>
		/// AuthenticationSchemes is a flags enum, so one value can hold several schemes combined.
		/// </summary>
		public AuthenticationSchemes AuthenticationMethodTypeId { get; set; }

		AuthenticationSchemes IAuthenticationMethodTypeIdFeatureMutable.AuthenticationMethodTypeId
		{
			get => AuthenticationMethodTypeId;
			set => AuthenticationMethodTypeId = value;
		}

		#endregion
	}
}
