namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Do not reorder or add anything in middle
    /// of list! Always add to end, so we know old index
    /// will always point to same enum.
    /// </summary>
    public enum WinHttpMethod
    {
        // Standard Methods
        Get =          0,
        /// <summary>
        /// Get through Trace (0 to 6) match AvailableTestHttpMethod, so a test method casts here
        /// without a lookup table. Connect (7) and every later member have no counterpart there.
        /// </summary>
        Post =         1,
        Head =         2,
        Delete =       3,
        Options =      4,
        Put =          5,
        Trace =        6,
        Connect =       7,

        // Extended Methods
        Acl =            8,
        BaselineControl = 9,
        Bind =            10,
        Checkin =          11,
        Checkout =          12,
        Copy =               13,
        Label =               14,
        Link =                 15,
        Lock =                  16,
        Merge =                  17,
        Mkactivity =              18,
        Mkcalendar =              19,
        Mkcol =                    20,
        Mkredirectref =             21,
        Mkworkspace =            22,
        Move =                23,
        Orderpatch =        24,
        Patch =               25,
        Pri =               26,
        Propfind =          27,
        Proppatch =         28,
        Rebind =            29,
        Report =            30,
        Search =            31,
        Unbind =            32,
        Uncheckout =        33,
        Unlink =            34,
        Unlock =            35,
        Update =            36,
        Updateredirectref = 37,
        /// <summary>
        /// Values run from 0 to 38 without gaps, so the next method takes 39.
        /// </summary>
        VersionControl =    38,
    }
}
