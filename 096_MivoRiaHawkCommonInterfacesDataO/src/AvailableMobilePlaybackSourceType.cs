/*
 * Playback sources. Har is 0, and each device member takes its value from the same-named
 * AvailableMobileSimulateType member, so a device value casts between the two enums unchanged.
 * Simulate values start at 3, so Har cannot collide with a device. Casting a simulated device that
 * is missing here, such as IPhone6 (14), gives an unnamed value.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableMobilePlaybackSourceType {
        Har = 0,
        Android = (int)AvailableMobileSimulateType.Android,
        IPhone = (int)AvailableMobileSimulateType.IPhone,
        IPad2 = (int)AvailableMobileSimulateType.IPad2,
        KindleFire = (int)AvailableMobileSimulateType.KindleFire,
        GalaxyTab = (int)AvailableMobileSimulateType.GalaxyTab,
        IPhone5 = (int)AvailableMobileSimulateType.IPhone5,
        IPhone6s = (int)AvailableMobileSimulateType.IPhone6s,
        IPadMini = (int)AvailableMobileSimulateType.IPadMini,
        GalaxyNote = (int)AvailableMobileSimulateType.GalaxyNote,
        GalaxyS6 = (int)AvailableMobileSimulateType.GalaxyS6,
        Nexus7 = (int)AvailableMobileSimulateType.Nexus7,
        Nexus6 = (int)AvailableMobileSimulateType.Nexus6,
        Nexus4 = (int)AvailableMobileSimulateType.Nexus4
    }
}
