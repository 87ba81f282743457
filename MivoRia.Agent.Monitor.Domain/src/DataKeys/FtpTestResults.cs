/*
 * Names the result keys of an FTP test: timings for download, upload, delete and size lookup, and
 * the sizes involved, all under "cp-ftp.results.metrics.". The three internal prefixes nest, each
 * a leading part of the next: "cp-ftp", then "cp-ftp.results.", then "cp-ftp.results.metrics.".
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class FtpTestResults
{
	[PublicAPI]
	public const string ResultsDownloadDuration = "cp-ftp.results.metrics.download-time.ms";

	[PublicAPI]
	public const string ResultsDownloadSize = "cp-ftp.results.metrics.download-sizenumber";

	[PublicAPI]
	public const string ResultsFileSize = "cp-ftp.results.metrics.file-sizenumber";

	[PublicAPI]
	public const string ResultsFileDeleteDuration = "cp-ftp.results.metrics.delete-time.ms";

	[PublicAPI]
	public const string ResultsFileSizeRetrievalDuration = "cp-ftp.results.metrics.file-size-time.ms";

	[PublicAPI]
	public const string ResultsUploadDuration = "cp-ftp.results.metrics.upload-time.ms";

	[PublicAPI]
	public const string ResultsUploadSize = "cp-ftp.results.metrics.upload-sizenumber";

	internal const string MonitorPrefix = "cp-ftp";
	internal const string ResultsPrefix = "cp-ftp.results.";
	internal const string MetricPrefix = "cp-ftp.results.metrics.";
}
