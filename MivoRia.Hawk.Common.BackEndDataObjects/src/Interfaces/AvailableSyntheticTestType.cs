namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Test type of an API (synthetic-node) test; the values are those of AvailableTestType.
    /// </summary>
    public enum AvailableSyntheticTestType
    {
        ApiUrl = AvailableTestType.SingleUrl,
        ApiTransactional = AvailableTestType.Transactional,
        ApiHtml = AvailableTestType.HtmlContent,
        ApiNodeToNode = AvailableTestType.NodeToNode,
    }
}
