/*
 * Holds a test's alert group items together with ping override, attempt and buffer-size values.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoAlert
    {
        public TestInfoAlert()
        {
        }

        public TestInfoAlert(List<TestInfoAlertGroupItem> alertGroupItems, string pingOverride, short pingAttempts, short pingBufferSize)
        {
            // List.ToArray copies into a new array, so later changes to the caller's list do not
            // reach AlertGroupItems; a null list throws NullReferenceException.
            AlertGroupItems = alertGroupItems.ToArray();
            PingOverride = pingOverride;
            PingAttempts = pingAttempts;
            PingBufferSize = pingBufferSize;
        }

        public TestInfoAlertGroupItem[] AlertGroupItems { get; set; }
        public string PingOverride { get; set; }
        public short PingAttempts { get; set; }
        public short PingBufferSize { get; set; }
    }
}
