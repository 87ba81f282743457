namespace MivoRia.Common.Interfaces.Core;

/// <summary>
/// Integer values start at 1, so the zero default names no provider.
/// </summary>
public enum AvailableObjectStorageProvider
{
    S3 = 1,
    MinIO = 2,
    GoogleCloud = 3,
    AzureBlob = 4,
    WhiteAmazonS3 = 5 // an S3-compatible store under its own name (the feeder's local default)
}
