/*
 * Mixes the MQTT client option keys with the error and result keys an MQTT test reports. The error
 * and metric keys are built by joining a private prefix to a suffix that starts with a dot. For
 * example, ErrorPrefix plus ".connection-failure" gives
 * "cp-mqtt.results.error.connection-failure". Editing a prefix therefore renames every key built
 * from it at once.
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class MqttTestOptions
{
	[PublicAPI]
	public const string MqttClientIdentifier = "cp-mqtt.client-identifier";

	[PublicAPI]
	public const string MqttQualityOfService = "cp-mqtt.quality-of-service";

	[PublicAPI]
	public const string MqttSentFolder = "cp-mqtt.sent-folder";

	[PublicAPI]
	private const string ErrorPrefix = "cp-mqtt.results.error";

	[PublicAPI]
	public const string MqttErrorConnectionFailure = ErrorPrefix + ".connection-failure";

	[PublicAPI]
	public const string MqttErrorPublishFailure = ErrorPrefix + ".publish-failure";

	[PublicAPI]
	public const string MqttErrorSubscribeFailure = ErrorPrefix + ".subscribe-failure";

	[PublicAPI]
	public const string MqttErrorSubscribeTimeout = ErrorPrefix + ".subscribe-time-out";

	[PublicAPI]
	public const string MqttErrorInvalidTopic = ErrorPrefix + ".invalid-topic";

	[PublicAPI]
	public const string MqttErrorInvalidRequest = ErrorPrefix + ".invalid-request";

	[PublicAPI]
	public const string MqttErrorTooManyRequestsInOneStep = ErrorPrefix + ".too-many-requests-one-step";

	[PublicAPI]
	private const string ResultsPrefix = "cp-mqtt.results";

	[PublicAPI]
	public const string MqttResultsErrorCode = ResultsPrefix + ".error-code";

	/// <summary>
	/// Written as one literal and not built from ResultsPrefix or MetricsPrefix, so edits to those
	/// prefixes do not affect it.
	/// </summary>
	[PublicAPI]
	public const string MqttResultsSubscribeTimeoutInMilliseconds = "cp-mqttsubscribe-timeout-msec";

	/// <summary>
	/// A literal of its own rather than ResultsPrefix plus ".metrics", so changing ResultsPrefix
	/// leaves the four metric keys below untouched.
	/// </summary>
	[PublicAPI]
	private const string MetricsPrefix = "cp-mqtt.results.metrics";

	[PublicAPI]
	public const string MqttResultsSubscribeTime = MetricsPrefix + ".time.subscribe";

	[PublicAPI]
	public const string MqttResultsPublishTime = MetricsPrefix + ".time.publish";

	[PublicAPI]
	public const string MqttResultsSubscribeMessageSize = MetricsPrefix + ".size.subscribe.message";

	[PublicAPI]
	public const string MqttResultsPublishMessageSize = MetricsPrefix + ".size.publish.message";
}
