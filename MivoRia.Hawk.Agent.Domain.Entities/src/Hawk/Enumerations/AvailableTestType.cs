namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    public enum AvailableTestType
    {
        /// <summary>
        /// SingleUrl is zero and is therefore the default test type.
        /// </summary>
        SingleUrl = 0,
        Transactional = 1,
        HtmlContent = 2,
        BulkUrl = 3,
        BulkUrlPlus = 4
    }
}
