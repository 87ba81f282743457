/*
 * Holds the webhook settings of a test: the post URL and its format type, format data and its
 * format type, the number of attempts before an alert, the webhook alert items and request
 * headers, and the test name, test type and parent division identity.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoApiWebhook
    {
        public TestInfoApiWebhook()
        {
        }

        public TestInfoApiWebhook(
            Byte postUrlFormatType,
            Uri postUrl,
            string formatData,
            Byte formatDataFormatType,
            Byte numOfAttemptsBeforeAlert,
            List<TestInfoWebhookAlertGroupItem> alertGroupItems,
            List<TestInfoRequestHeader> headers,
            string testName,
            int testTypeId,
            long divisionParentId,
            int divisionParentType
            )
        {
            // Each argument is assigned unchanged; both lists are kept by reference, not copied.
            PostUrlFormatType = postUrlFormatType;
            PostUrl = postUrl;
            FormatData = formatData;
            FormatDataFormatType = formatDataFormatType;
            NumOfAttemptsBeforeAlert = numOfAttemptsBeforeAlert;
            AlertGroupItems = alertGroupItems;
            Headers = headers;
            TestName = testName;
            TestTypeId = testTypeId;
            DivisionParentId = divisionParentId;
            DivisionParentType = divisionParentType;
        }

        public Byte PostUrlFormatType { get; set; }
        /// <summary>
        /// Stored as a Uri, so the address was already parsed when the object was built.
        /// </summary>
        public Uri PostUrl { get; set; }
        public string FormatData { get; set; }
        public Byte FormatDataFormatType { get; set; }
        public Byte NumOfAttemptsBeforeAlert { get; set; }
        public List<TestInfoWebhookAlertGroupItem> AlertGroupItems { get; set; }
        public List<TestInfoRequestHeader> Headers { get; set; }
        public string TestName { get; set; }
        /// <summary>
        /// An int here, whereas TestInfo.TestTypeId is a byte.
        /// </summary>
        public int TestTypeId { get; set; }
        public long DivisionParentId { get; set; }
        public int DivisionParentType { get; set; }

    }
}
