namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// The response content of a result in both forms, handed to the alert content checks: the
    /// object form (text or parsed document) and the raw bytes.
    /// </summary>
    public class ContentDataBoth
    {
        public object ContentDataObject { get; set; }

        public byte[] ContentDataBinary { get; set; }
    }
}
