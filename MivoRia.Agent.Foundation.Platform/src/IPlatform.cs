/*
 * Groups the device and operating-system views; the older OsPlatformType property stays alongside
 * them, marked obsolete.
 */
using System;

namespace MivoRia.Agent.Foundation.Platform
{
    public interface IPlatform
    {
        IDeviceInfo Device { get; }
        
        IOperatingSystemInfo OperatingSystem { get; }

        [Obsolete("This property has been replaced by the OperatingSystem property.")]
        PlatformType OsPlatformType { get; }
    }
}
