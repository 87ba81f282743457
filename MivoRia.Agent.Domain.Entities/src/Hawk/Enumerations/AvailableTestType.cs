namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// SingleUrl is 0, so an unset field reads as SingleUrl.
    /// </summary>
    public enum AvailableTestType
    {
        SingleUrl = 0,
        Transactional = 1,
        HtmlContent = 2,
        BulkUrl = 3,
        BulkUrlPlus = 4,
        NodeToNode = 5,
        // the workflow's names: a configured single-object test, a multi-object (node-to-node) test
        ConfiguredObject = SingleUrl,
        MultiObject = NodeToNode,
    }
}
