/*
 * Enumerates macro keywords, numbered consecutively from 0 to 51 in the alphabetical order of
 * their names.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum MacroKeyword
    {
        /// <summary>
        /// The numbering follows alphabetical order, so inserting a keyword in its alphabetical
        /// place would shift every later value. Any number already stored or sent would then mean a
        /// different keyword.
        /// </summary>
        AsnName = 0,
        AsnValue = 1,
        Base64 = 2,
        CityId = 3,
        CityName = 4,
        ContinentName = 5,
        CountryName = 6,
        Decrypt = 7,
        Encrypt = 8,
        Extract = 9,
        ExtractChild = 10,
        ExtractVariable = 11,
        File = 12,
        GlobalVariable = 13,
        Hash = 14,
        Hex = 15,
        HostRequestAuthority = 16,
        HostRequestHost = 17,
        HostRequestPath = 18,
        HostRequestPathAndQuery = 19,
        HostRequestQuery = 20,
        HostRequestUrl = 21,
        If = 22,
        IpVersion = 23,
        IspId = 24,
        IspName = 25,
        LocationId = 26,
        LocationIpAddress = 27,
        LocationLatitude = 28,
        LocationLongitude = 29,
        LocationName = 30,
        NetworkType = 31,
        Password = 32,
        Random = 33,
        RandomGuid = 34,
        RandomList = 35,
        RegionName = 36,
        SequentialList = 37,
        SequentialListByLocation = 38,
        SequentialListByRun = 39,
        Switch = 40,
        TestId = 41,
        Time = 42,
        TimeDay = 43,
        TimeDiff = 44,
        TimeEpoch = 45,
        TimeFormat = 46,
        TimeTrim = 47,
        UrlDecode = 48,
        UrlEncode = 49,
        UserName = 50,
        /// <summary>
        /// Var is last at 51. A new keyword appended as 52 leaves all existing values unchanged.
        /// </summary>
        Var = 51
    }
}
