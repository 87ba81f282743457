/*
 * Permission actions numbered 0 to 12 as consecutive integers, not single-bit masks; OR-ing two of
 * them yields another member, for example 1 | 2 = 3, which is Delete.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePermissionBitFlag
    {
        None                 = 0,
        ViewProperties       = 1,
        CreateModify         = 2,
        Delete               = 3,
        ManageAccess         = 4,
        Deactivate           = 5,
        ViewLevelData        = 6,
        AccessLevelData      = 7,
        FullViewLevelData    = 8,
        FullAccessLevelData  = 9,
        Impersonate          = 10,
        Modify               = 11,
        DeactivateExtendTrial= 12,
    }
}
