using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Whether a test takes a setting from its parent folder or has its own.
    /// </summary>
    public enum AvailableUtilizeParentSettingType : byte
    {
        SameAsParent = 0,
        SpecificSetting = 1
    }
}
