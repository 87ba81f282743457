namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Kind of test a test-type id (SyntheticNodeTest.TestTypeId) names; the same numbers as AvailableTestType.
    /// </summary>
    public enum AvailableTestTypeType : byte
    {
        Url = AvailableTestType.SingleUrl,
        Transaction = AvailableTestType.Transactional,
        Content = AvailableTestType.HtmlContent,
    }
}
