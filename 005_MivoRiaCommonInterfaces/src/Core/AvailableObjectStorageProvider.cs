namespace MivoRia.Common.Interfaces.Core;

/// <summary>
/// Integer values start at 1, so the zero default names no provider.
/// </summary>
public enum AvailableObjectStorageProvider
{
    S3 = 1,
    MinIO = 2,
    GoogleCloud = 3,
    AzureBlob = 4
}
