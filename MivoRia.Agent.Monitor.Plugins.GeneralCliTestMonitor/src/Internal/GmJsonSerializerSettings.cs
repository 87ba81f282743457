/*
 * Supplies the Json.NET settings used to read the monitor's results. Nine injected factories each
 * create one custom converter, and the Settings getter assembles those converters into a new
 * settings object. Every factory is required, so a missing one fails at construction rather than
 * on first use.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
	internal class GmJsonSerializerSettings : IGmJsonSerializerSettings
	{
        /// <summary>
        /// Each field holds one factory, and no factory is invoked until Settings is read.
        /// </summary>
        private readonly ICtmComponentJsonConverterFactory _ctmComponentJsonConverterFactory;
        private readonly IEncodedDataBufferJsonConverterFactory _encodedDataBufferJsonConverter;        
        private readonly IHttpMethodJsonConverterFactory _httpMethodJsonConverterFactory;
        private readonly IIPAddressJsonConverterFactory _ipAddressJsonConverterFactory;
        private readonly IMetricItemJsonConverterFactory _metricItemJsonConverterFactory;
        private readonly IMonitorTestResultsJsonConverterFactory _monitorTestResultsJsonConverterFactory;
        private readonly IPageResultJsonConverterFactory _pageResultJsonConverterFactory;
        private readonly IStepResultsJsonConverterFactory _stepResultsJsonConverterFactory;
        private readonly IStringObjectDictionaryJsonConverterFactory _stringObjectDictionaryJsonConverterFactory;

        public GmJsonSerializerSettings(ICtmComponentJsonConverterFactory ctmComponentJsonConverterFactory, IEncodedDataBufferJsonConverterFactory encodedDataBufferJsonConverterFactory, IHttpMethodJsonConverterFactory httpMethodJsonConverterFactory, IIPAddressJsonConverterFactory ipAddressJsonConverterFactory, IMetricItemJsonConverterFactory metricItemJsonConverterFactory, IMonitorTestResultsJsonConverterFactory monitorTestResultsJsonConverterFactory, IPageResultJsonConverterFactory pageResultJsonConverterFactory, IStepResultsJsonConverterFactory stepResultsJsonConverterFactory, IStringObjectDictionaryJsonConverterFactory stringObjectDictionaryJsonConverterFactory)
        {
            // Each check throws ArgumentNullException naming its parameter, before the remaining
            // fields are assigned.
            _ctmComponentJsonConverterFactory = ctmComponentJsonConverterFactory ?? throw new ArgumentNullException(nameof(ctmComponentJsonConverterFactory));
            _encodedDataBufferJsonConverter = encodedDataBufferJsonConverterFactory ?? throw new ArgumentNullException(nameof(encodedDataBufferJsonConverterFactory));
            _httpMethodJsonConverterFactory = httpMethodJsonConverterFactory ?? throw new ArgumentNullException(nameof(httpMethodJsonConverterFactory));
            _ipAddressJsonConverterFactory = ipAddressJsonConverterFactory ?? throw new ArgumentNullException(nameof(ipAddressJsonConverterFactory));
            _metricItemJsonConverterFactory = metricItemJsonConverterFactory ?? throw new ArgumentNullException(nameof(metricItemJsonConverterFactory));
            _monitorTestResultsJsonConverterFactory = monitorTestResultsJsonConverterFactory ?? throw new ArgumentNullException(nameof(monitorTestResultsJsonConverterFactory));
            _pageResultJsonConverterFactory = pageResultJsonConverterFactory ?? throw new ArgumentNullException(nameof(pageResultJsonConverterFactory));
            _stepResultsJsonConverterFactory = stepResultsJsonConverterFactory ?? throw new ArgumentNullException(nameof(stepResultsJsonConverterFactory));
            _stringObjectDictionaryJsonConverterFactory = stringObjectDictionaryJsonConverterFactory ?? throw new ArgumentNullException(nameof(stringObjectDictionaryJsonConverterFactory));
        }

		/// <summary>
		/// Each read builds a fresh settings object and calls every factory's Create again, so
		/// callers never share a settings instance or its converter list.
		/// </summary>
		public JsonSerializerSettings Settings
		{
			// With TypeNameHandling.None, type names in the JSON do not choose the created types.
			// With NullValueHandling.Ignore, null members are skipped both when writing and when
			// reading, so properties whose JSON value is null keep their defaults.
			get
			{
				// Json.NET uses the first converter in the list whose CanConvert accepts a type,
				// so the list order matters if two converters claim the same type.
				return new JsonSerializerSettings()
				{
                    Converters = new List<JsonConverter>
                    {
                        _stringObjectDictionaryJsonConverterFactory.Create(),
                        _stepResultsJsonConverterFactory.Create(),
                        _monitorTestResultsJsonConverterFactory.Create(),
                        _metricItemJsonConverterFactory.Create(),
                        _ctmComponentJsonConverterFactory.Create(),
                        _pageResultJsonConverterFactory.Create(),
                        _httpMethodJsonConverterFactory.Create(),
                        _ipAddressJsonConverterFactory.Create(),
                        _encodedDataBufferJsonConverter.Create()
                    },
					TypeNameHandling = TypeNameHandling.None,
					NullValueHandling = NullValueHandling.Ignore
				};
			}
		}
	}
}
