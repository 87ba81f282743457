/*
 * Status codes start at 1, so the default zero matches no named member.
 */
namespace MivoRia.Common.Core.Install
{
    public enum FileDownloadStatus
    {
        VersionNotFound = 1,
        ClientHasLatest = 2,
        PeerIsUpdating = 3
    }
}
