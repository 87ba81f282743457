using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// The buffered contract of the file-system service (implemented by WcfFileSystemService; clients get it from WcfFileSystemService.CreateServiceProxy).
    /// The "Simple" operations return plain text or HTML for a browser.
    /// </summary>
    [ServiceContract]
    public interface IFileSystemService
    {
        [OperationContract]
        Stream QueryHelp();

        [OperationContract]
        Stream GetDrivesSimple(char letter);

        [OperationContract]
        DriveSearchResponse GetDrives(DriveSearchRequest request);

        [OperationContract]
        Stream GetFilesSimple(string path, string pattern, long timestampLastWriteUtc, int maxFiles, int maxDirectories);

        [OperationContract]
        FileSearchResponse GetFiles(FileSearchRequest request);

        [OperationContract]
        Stream ReadSimple(string file, int bytes, long positionStart, bool overrideHtml);

        [OperationContract]
        ReadFileChunkResponse Read(ReadFileChunkRequest request);

        [OperationContract]
        WriteFileChunkResponse Write(WriteFileChunkRequest request);

        [OperationContract]
        Stream ExecCommandSimple(byte command, string parameters);

        [OperationContract]
        ExecCommandResponse ExecCommand(ExecCommandRequest request);

        [OperationContract(Action = "*", ReplyAction = "*")]
        void UnrecognizedMessageHandler(Message msg);
    }

    /// <summary>
    /// The streamed contract of the file-system service: whole-file download and upload (message contracts with a Stream body).
    /// </summary>
    [ServiceContract]
    public interface IFileSystemServiceStream
    {
        [OperationContract]
        DownloadFileResponse Download(DownloadFileRequest request);

        [OperationContract]
        UploadFileResponse Upload(UploadFileRequest request);
    }
}
