namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    ///     WinHTTP Method
    /// </summary>
    public enum WinHttpMethod
    {
        /// <summary>
        ///     Default method
        ///     https://developer.mozilla.org/en-US/docs/HTTP/Methods
        /// </summary>
        Get = 0,
        /// <summary>
        /// Numbering is contiguous from 0, which allows the value to be used as an index into a
        /// parallel table of method strings, if one exists.
        /// </summary>
        Post = 1,

        Head = 2,

        Delete = 3,

        Options = 4,

        Put = 5,

        Trace = 6,

        Connect = 7,

        /// <summary>
        ///     WEBDAV
        ///     The ACL method is used to modify the access control list (which indicates
        ///     the list of rights that are granted to one or more users) of a resource
        ///     (which can be a file or a directory).
        /// </summary>
        Acl = 8,

        /// <summary>
        /// From Acl onward, the members are WebDAV and related extension methods, in alphabetical
        /// order.
        /// </summary>
        BaselineControl = 9,

        Bind = 10,

        Checkin = 11,

        Checkout = 12,

        Copy = 13,

        Label = 14,

        Link = 15,

        Lock = 16,

        Merge = 17,

        Mkactivity = 18,

        Mkcalendar = 19,

        Mkcol = 20,

        Mkredirectref = 21,

        Mkworkspace = 22,

        Move = 23,

        Orderpatch = 24,

        Patch = 25,

        Pri = 26,

        Propfind = 27,

        Proppatch = 28,

        Rebind = 29,

        Report = 30,

        Search = 31,

        Unbind = 32,

        Uncheckout = 33,

        Unlink = 34,

        Unlock = 35,

        Update = 36,

        Updateredirectref = 37,

        VersionControl = 38
    }
}
