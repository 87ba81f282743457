/*
 * Lists simulated mobile device types as explicit int ids from 3 to 46, each id used once,
 * declared in an order that does not follow the values.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// No member is 0, so the default value of this type matches no name.
    /// </summary>
    public enum AvailableMobileSimulateType
    {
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
        /// <summary>
        /// Nexus6 is 20, though it is declared between 12 and 13.
        /// </summary>
        Nexus6 = 20,
        NokiaLumia920 = 13,
        IPhone6 = 14,
        IPhone6s = 21,

        BlackBerryZ30 = 15,
        GalaxyS4 = 16,
        GalaxyS6=22,
        HTCOneX = 17,
        LGOptimusG = 18,
        DroidRazrHD = 19,
        IPhone7=23,
        GooglePixel = 24,
        GalaxyS8 =25,

        /// <summary>
        /// IPhone15 begins the unbroken run from 26 to 46.
        /// </summary>
        IPhone15=26,
        GalaxyS22=27,
        GalaxyS22Plus=28,
        GalaxyS22Ultra=29,
        GalaxyS21=30,
        GalaxyS21Plus=31,
        GalaxyS21Ultra=32,
        GalaxyS20=33,
        GalaxyS20Plus=34,
        GalaxyS20Ultra=35,
        GalaxyS9=36,
        GalaxyS9Plus=37,
        GooglePixel6=38,
        GooglePixel6Pro=39,
        GooglePixel5=40,
        GooglePixel4=41,
        GooglePixel4XL=42,
        GooglePixel7=43,
        GooglePixel7Pro=44,
        GalaxyS23=45,
        GalaxyS23Ultra=46,
    }
}
