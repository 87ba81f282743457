namespace MivoRia.Agent.Foundation.Platform
{
    /// <summary>
    /// These values differ from the order of the detection table, so do not cast between the two.
    /// </summary>
    public enum PlatformType
    {
        Unknown = 0,
        Linux,
        MacOsx,
        Windows,
        Unix,
        // Registration key of the Linux container build; never detected as the running platform.
        Docker,
        MacOS = MacOsx,
        Mac = MacOsx
    }
}
