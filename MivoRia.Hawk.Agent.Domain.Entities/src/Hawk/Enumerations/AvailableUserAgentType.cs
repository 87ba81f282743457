namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableUserAgentType
    {
        /// <summary>
        /// No user agent selected.
        /// </summary>
        None = 0,
        /// <summary>
        /// Unknown Internet Explorer Version. Defaults to Internet Explorer 8, Windows 7.
        /// </summary>
        IE = 1,
        /// <summary>
        /// Chrome on Microsoft Windows
        /// </summary>
        Chrome = 2,
        /// <summary>
        /// Android mobile phone
        /// </summary>
        Android = 3,
        /// <summary>
        /// iPhone
        /// </summary>
        IPhone = 4,
        /// <summary>
        /// iPad 2
        /// </summary>
        IPad2 = 5,
        /// <summary>
        /// Amazon Kindle Fire
        /// </summary>
        KindleFire = 6,
        /// <summary>
        /// Samsung 10.1 GalaxyTab
        /// </summary>
        GalaxyTab = 7,
        /// <summary>
        /// iPhone 5
        /// </summary>
        IPhone5 = 8,
        /// <summary>
        /// iPad mini
        /// </summary>
        IPadMini = 9,
        /// <summary>
        /// Samsung GalaxyNote II GT-N7100
        /// </summary>
        GalaxyNote = 10,
        /// <summary>
        /// Google Nexus 7
        /// </summary>
        Nexus7 = 11,
        /// <summary>
        /// Google Nexus 4
        /// </summary>
        Nexus4 = 12,
        /// <summary>
        /// Nokia Lumia 920
        /// </summary>
        NokiaLumia920 = 13,
        /// <summary>
        /// iPhone 6
        /// </summary>
        IPhone6 = 14,
        /// <summary>
        /// Blackberry Z30
        /// </summary>
        BlackBerryZ30 = 15,
        /// <summary>
        /// Samsung Galaxy S4
        /// </summary>
        GalaxyS4 = 16,
        /// <summary>
        /// HTC One X
        /// </summary>
        HTCOneX = 17,
        /// <summary>
        /// LG Optimus G
        /// </summary>
        LGOptimusG = 18,
        /// <summary>
        /// Motorola Droid RAZR HD
        /// </summary>
        DroidRazrHD = 19,
        /// <summary>
        /// Google Nexus 6
        /// </summary>
        Nexus6 = 20,
        /// <summary>
        /// iPhone 6s
        /// </summary>
        IPhone6s = 21,
        /// <summary>
        /// Samsung Galaxy S6
        /// </summary>
        GalaxyS6 = 22,
        /// <summary>
        /// iPhone 7
        /// </summary>
        IPhone7 = 23,
        /// <summary>
        /// Google Pixel
        /// </summary>
        GooglePixel = 24,
        /// <summary>
        /// Samsung Galaxy S8
        /// </summary>
        GalaxyS8 = 25
    }
}
