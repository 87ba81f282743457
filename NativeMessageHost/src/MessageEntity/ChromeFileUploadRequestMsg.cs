using Newtonsoft.Json;

namespace NativeMessageHost.MessageEntity
{
    /// <summary>
    /// Deserialized from the browser's JSON; DivisionId is appended to FileName to form the cached
    /// file name.
    /// </summary>
    public class ChromeFileUploadRequestMsg
    {
        /// <summary>
        /// FileName of the file that needs to be uploaded.
        /// </summary>
        [JsonProperty("filename")]
        public string FileName { get; set; }

        /// <summary>
        /// DivisionID of which the file will be looked up for.
        /// </summary>
        [JsonProperty("divisionid")]
        public int DivisionId { get; set; }
    }
}
