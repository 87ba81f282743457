using Newtonsoft.Json;

namespace NativeMessageHost.MessageEntity
{
    /// <summary>
    /// Serialized with the keys "filename" and "data"; Data is empty when no file was read.
    /// </summary>
    public class ChromeFileUploadResponseMsg
    {
        public ChromeFileUploadResponseMsg(string fileName, string data)
        {
            this.FileName = fileName;
            this.Data = data;
        }

        /// <summary>
        /// FileName that needs to be uploaded.
        /// </summary>
        [JsonProperty("filename")]
        public string FileName { get; set; }

        /// <summary>
        /// File Contents encoded in Base64 format
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
