/*
 * Lists WPT record kinds; None at zero is what an unset value reads.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableWptRecordType
    {
        None = 0,
        WebRun = 1,
        TransactionRun = 2,
        LighthouseRun = 3,
        JsonObjectWaterfallData = 4
    }
}
