/*
 * Members have no explicit values, so Get is 0 and VersionControl is 38; inserting or reordering a
 * member shifts the integer of every member after it.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum WinHttpMethod
    {
        Get,
        Post,
        Head,
        Delete,
        Options,
        Put,
        Trace,
        Connect,
        Acl,
        BaselineControl,
        Bind,
        Checkin,
        Checkout,
        Copy,
        Label,
        Link,
        Lock,
        Merge,
        Mkactivity,
        Mkcalendar,
        Mkcol,
        Mkredirectref,
        Mkworkspace,
        Move,
        Orderpatch,
        Patch,
        Pri,
        Propfind,
        Proppatch,
        Rebind,
        Report,
        Search,
        Unbind,
        Uncheckout,
        Unlink,
        Unlock,
        Update,
        Updateredirectref,
        VersionControl,
    }
}
