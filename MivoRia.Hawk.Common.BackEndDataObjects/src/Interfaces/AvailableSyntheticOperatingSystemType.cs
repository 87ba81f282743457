namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Operating system of a synthetic location's machines (synthetic_location.synthetic_operating_system_type_id).
    /// </summary>
    public enum AvailableSyntheticOperatingSystemType : byte
    {
        None = 0,
        Windows = 1,
        Linux = 2,
    }
}
