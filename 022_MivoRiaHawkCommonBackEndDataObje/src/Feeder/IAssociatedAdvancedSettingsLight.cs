namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Two 64-bit flag sets, one bit per option.
    /// </summary>
    public interface IAssociatedAdvancedSettingsLight
    {
        long MonitorTypeBitFlags { get; set; }
        long TestBitFlags { get; set; }
    }
}
