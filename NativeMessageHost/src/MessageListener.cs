using Newtonsoft.Json;
using NativeMessageHost.MessageEntity;
using System.Text;

namespace NativeMessageHost
{
    /// <summary>
    /// Contains the core functionality for handling native files.
    /// </summary>
    public class MessageListener
    {
        /// <summary>
        /// The folder where downloaded files will be stored temporarily.
        /// </summary>
        private readonly string _downloadedFileDirectory;

        /// <summary>
        /// Sequence of bytes sent by the client extension.
        /// </summary>
        private readonly Stream _stdIn;

        /// <summary>
        /// The bytes that are sent to Chrome when uploading a file.
        /// </summary>
        private readonly Stream _stdOut;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageListener"/> class.
        /// </summary>
        /// <param name="downloadedFileDirectory">Only needed if you are dealing with file system operations in below methods</param>
        /// <param name="stdIn">Stream containing the incoming browser message.</param>
        /// <param name="stdOut">Stream containing the response to browser message.</param>
        public MessageListener(string downloadedFileDirectory, Stream stdIn, Stream stdOut)
        {
            this._downloadedFileDirectory = downloadedFileDirectory;
            this._stdIn = stdIn;
            this._stdOut = stdOut;
        }

        /// <summary>
        /// Converts a file to Base64 encoding.
        /// Writes the encoded results back to StdOut stream.
        /// </summary>
        public void HandleChromeRequestMessage(ChromeFileUploadRequestMsg request)
        {
            // DivisionId becomes a suffix, so "report.pdf" with division 7 resolves to
            // "report.pdf_7".
            var fileName = $"{request.FileName}_{request.DivisionId}";
            var path = Path.GetFullPath(Path.Combine(this._downloadedFileDirectory, fileName));
            // The trailing separator stops a sibling folder sharing the prefix, such as
            // "TestFiles2", from passing the StartsWith check.
            var rootDirectory = Path.GetFullPath(this._downloadedFileDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var encodedData = string.Empty;

            // A path outside the root or a missing file still produces a reply, with empty data,
            // so the browser always gets an answer.
            if (path.StartsWith(rootDirectory, StringComparison.Ordinal) && File.Exists(path))
            {
                encodedData = Convert.ToBase64String(File.ReadAllBytes(path));
            }

            // Echoes the requested name, not the suffixed name read from disk.
            var response = new ChromeFileUploadResponseMsg(request.FileName, encodedData);

            SendResultsToChrome(response);
        }

        /// <summary>
        /// Recieves binary data from Chrome -> StdIn.
        /// This message names the file requested by frontend code over in JS land.
        /// </summary>
        public ChromeFileUploadRequestMsg? Read()
        {
            var rawLength = new byte[4];
            // Chrome native messaging prefixes each message with a 32-bit length in native byte
            // order.
            this._stdIn.Read(rawLength, 0, 4);

            var messageLength = BitConverter.ToInt32(rawLength, 0);
            string inputData;

            // leaveOpen keeps stdin open after the reader is disposed.
            using (var reader = new BinaryReader(_stdIn, Encoding.UTF8, true))
            {
                var buffer = reader.ReadBytes(messageLength);
                inputData = Encoding.UTF8.GetString(buffer);
            }

            return JsonConvert.DeserializeObject<ChromeFileUploadRequestMsg>(inputData);
        }

        /// <summary>
        /// Writes results to stdout.
        /// </summary>
        private void SendResultsToChrome(ChromeFileUploadResponseMsg message)
        {
            var messageInString = JsonConvert.SerializeObject(message, Formatting.None);
            var messageInBytes = Encoding.UTF8.GetBytes(messageInString);

            // Format the header bytes
            this._stdOut.WriteByte((byte)((messageInBytes.Length >> 0) & 0xFF));
            // Length prefix is written little-endian, so 300 bytes gives 2C 01 00 00.
            this._stdOut.WriteByte((byte)((messageInBytes.Length >> 8) & 0xFF));
            this._stdOut.WriteByte((byte)((messageInBytes.Length >> 16) & 0xFF));
            this._stdOut.WriteByte((byte)((messageInBytes.Length >> 24) & 0xFF));

            this._stdOut.Write(messageInBytes, 0, messageInBytes.Length);
            // Flushing makes the reply reach the browser before the process exits.
            this._stdOut.Flush();
        }
    }
}
