/*
 * Object with settable associated advanced settings and a flag telling whether it uses specific
 * ones.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public interface IHasAssociatedAdvancedSettings
    {
        FeederAssociatedAdvancedSettings AssociatedAdvancedSettings { get; set; }
        bool UtilizeAdvancedSettingSpecific { get; }
    }
}
