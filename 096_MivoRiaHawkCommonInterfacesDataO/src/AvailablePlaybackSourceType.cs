namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePlaybackSourceType
    {
        /// <summary>
        /// Har (0) is what an unset playback source reads as.
        /// </summary>
        Har = 0,
        IE  = 1,
        Chrome  = 2,
    }
}
