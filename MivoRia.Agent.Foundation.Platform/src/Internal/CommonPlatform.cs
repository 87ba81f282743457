/*
 * Stores the device and operating-system objects handed to its constructor. It answers
 * OsPlatformType by reading OperatingSystem.TypeId rather than keeping its own copy.
 */
namespace MivoRia.Agent.Foundation.Platform.Internal
{
    internal sealed class CommonPlatform : IPlatform
    {
	    public CommonPlatform(IDeviceInfo deviceInfo, IOperatingSystemInfo osInfo)
	    {
		    Device = deviceInfo;
		    OperatingSystem = osInfo;
	    }

	    public IDeviceInfo Device { get; private set; }
	    public IOperatingSystemInfo OperatingSystem { get; private set;}

	    public PlatformType OsPlatformType => OperatingSystem.TypeId;
    }
}
