namespace MivoRia.Hawk.Common.Interfaces.DataObjects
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
        // members the BackEndDataObjects code (022/084) uses
        Advance = 6,
        Basic = 7,
        BulkPlusTest = 8,
        BulkTest = 9,
        BulkUrlTest = 10,
        Snmp = 11,
        Track = 12,
        Transaction = Transactional,
        TransactionalWeb = 14,
        Unknown = 15,
        WebPageMulti = 16,
        WebTransaction = 17
    }
}
