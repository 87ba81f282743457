/*
 * Holds webhook posting settings for a test: the target URL and its format type, payload format
 * data, an attempt count, alert group items, request headers and test identity fields. The full
 * constructor assigns each property directly and keeps list references rather than copying them,
 * unlike TestInfoAlert, which snapshots its items into an array. The parameterless constructor
 * leaves references null and numbers zero.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoApiWebhook
    {
        public TestInfoApiWebhook ()
        {
        }
        
        public TestInfoApiWebhook (byte postUrlFormatType, Uri postUrl, string formatData, byte formatDataFormatType, byte numOfAttemptsBeforeAlert, List<TestInfoWebhookAlertGroupItem> alertGroupItems, List<TestInfoRequestHeader> headers, string testName, int testTypeId, long divisionParentId, int divisionParentType)
        {
            this.PostUrlFormatType = postUrlFormatType;
            this.PostUrl = postUrl;
            this.FormatData = formatData;
            this.FormatDataFormatType = formatDataFormatType;
            this.NumOfAttemptsBeforeAlert = numOfAttemptsBeforeAlert;
            this.AlertGroupItems = alertGroupItems;
            this.Headers = headers;
            this.TestName = testName;
            this.TestTypeId = testTypeId;
            this.DivisionParentId = divisionParentId;
            this.DivisionParentType = divisionParentType;
        }
        
        public byte PostUrlFormatType { get; set; }
        public Uri PostUrl { get; set; }
        public string FormatData { get; set; }
        public byte FormatDataFormatType { get; set; }
        /// <summary>
        /// byte limits this count to 0 through 255.
        /// </summary>
        public byte NumOfAttemptsBeforeAlert { get; set; }
        public List<TestInfoWebhookAlertGroupItem> AlertGroupItems { get; set; }
        public List<TestInfoRequestHeader> Headers { get; set; }
        public string TestName { get; set; }
        public int TestTypeId { get; set; }
        public long DivisionParentId { get; set; }
        public int DivisionParentType { get; set; }
    }
}
