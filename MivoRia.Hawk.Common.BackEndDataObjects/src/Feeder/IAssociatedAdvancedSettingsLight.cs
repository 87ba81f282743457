using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Two 64-bit flag sets, one bit per option.
    /// </summary>
    public interface IAssociatedAdvancedSettingsLight
    {
        long MonitorTypeBitFlags { get; set; }
        long TestBitFlags { get; set; }

        /// <summary>Flags are numbered from 1: flag n is bit n-1 of TestBitFlags.</summary>
        bool HasTestFlag(AvailableTestFlag flag) => flag > 0 && (TestBitFlags & 1L << ((byte)flag - 1)) != 0;

        /// <summary>Takes the self-zone pattern of a regex association; settings without one ignore it.</summary>
        void AssignRegexAssociation(RegexAssociation regexAssociation) { }
    }
}
