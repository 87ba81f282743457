/*
 * Core-count choices where value n sits on the name for 2n cores; for example, Eight is 4. Any is
 * 0, and ThirtyTwoPlus is 16.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableNumberOfCoresType {
        Any = 0,
        Two = 1,
        Four = 2,
        Six = 3,
        Eight = 4,
        Ten = 5,
        Twelve = 6,
        Fourteen = 7,
        Sixteen = 8,
        Eighteen = 9,
        Twenty = 10,
        TwentyTwo = 11,
        TwentyFour = 12,
        TwentySix = 13,
        TwentyEight = 14,
        Thirty = 15,
        ThirtyTwoPlus = 16
    }
}
