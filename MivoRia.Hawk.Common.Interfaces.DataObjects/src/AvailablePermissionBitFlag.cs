/*
 * Permission actions numbered 0 to 13 in declaration order; the values are sequential, not powers
 * of two, and the enum has no Flags attribute.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePermissionBitFlag
    {
        None,
        ViewProperties,
        CreateModify,
        Delete,
        ManageAccess,
        Deactivate,
        ViewLevelData,
        AccessLevelData,
        FullViewLevelData,
        FullAccessLevelData,
        Impersonate,
        Modify,
        DeactivateExtendTrial,
        EditExpiredContracts
    }
}
