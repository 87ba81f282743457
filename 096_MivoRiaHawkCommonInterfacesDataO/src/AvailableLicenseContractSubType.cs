/*
 * License contract subtypes: None is 0 and InternetSonarSelective is 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableLicenseContractSubType
    {
        None,
        InternetSonarSelective
    }
}
