/*
 * Filter fields for raw real-user data, numbered 1 to 9, with None at 0 selecting no field.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRealUserRawFilterType
    {
        None = 0,
        Country     = 1,
        Region      = 2,
        City        = 3,
        PostalCode  = 4,
        AreaCode    = 5,
        DmaCode     = 6,
        ISP         = 7,
        NetworkSpeed= 8,
        ASN         = 9,
    }
}
