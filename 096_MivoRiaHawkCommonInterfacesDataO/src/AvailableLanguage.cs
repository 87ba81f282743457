/*
 * Language choices. English is 0, so an unset value means English.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLanguage {
        English = 0,
        Japanese = 1,
        German = 2
    }
}
