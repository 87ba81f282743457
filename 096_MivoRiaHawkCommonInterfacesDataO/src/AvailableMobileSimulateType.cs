/*
 * Simulated devices with explicit values that are not in numeric order: Nexus6 is 20, IPhone6s is
 * 21 and GalaxyS6 is 22, each placed among lower numbers, so read the value rather than the
 * position. The values cover 3 to 25 exactly once.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableMobileSimulateType {
        Android = 3,
        IPhone = 4,
        IPad2 = 5,
        KindleFire = 6,
        GalaxyTab = 7,
        IPhone5 = 8,
        IPadMini = 9,
        GalaxyNote = 10,
        Nexus7 = 11,
        Nexus4 = 12,
        Nexus6 = 20,
        NokiaLumia920 = 13,
        IPhone6 = 14,
        IPhone6s = 21,
        BlackBerryZ30 = 15,
        GalaxyS4 = 16,
        GalaxyS6 = 22,
        HTCOneX = 17,
        LGOptimusG = 18,
        DroidRazrHD = 19,
        IPhone7 = 23,
        GooglePixel = 24,
        GalaxyS8 = 25
    }
}
