/*
 * Converts a System.Net.Http HttpMethod into a WinHttpMethod code as an AutoMapper type converter.
 * A static lookup table, built once when the class is first used, pairs each supported method with
 * its code. Framework-provided HttpMethod instances serve as keys for the common methods, and the
 * nested class supplies instances for the rest. Convert rejects a null source and otherwise looks
 * the method up in that table.
 */
using AutoMapper;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace  MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TypeConverter
{
    /// <summary>
    /// Maps an HttpMethod to the back end's method code, covering standard methods plus extended
    /// and WebDAV-style ones; any method not listed falls back to GET.
    /// </summary>
    public class HttpMethodConverter : ITypeConverter<HttpMethod, WinHttpMethod>
    {
        /// <summary>
        /// Because this is a const, its value is copied into any assembly that reads it when that
        /// assembly is compiled, so changing it here takes effect elsewhere only after those
        /// callers are rebuilt; Convert returns it for every method absent from the table.
        /// </summary>
        public const WinHttpMethod DefaultWinHttpMethod = WinHttpMethod.Get;

        /// <summary>
        /// HttpMethod offers static instances only for common methods, so the extended ones are
        /// built here with upper-case names to match how methods are usually written on the wire.
        /// </summary>
        private static class HttpMethodEx
        {
            /// <summary>
            /// Each ToUpperInvariant call runs once, during static field initialization, so "Acl"
            /// becomes the method name "ACL" whatever the current culture is.
            /// </summary>
            public static readonly HttpMethod Acl = new HttpMethod("Acl".ToUpperInvariant());
            /// <summary>
            /// Written directly in upper case because the hyphenated name has no single word to
            /// upper-case.
            /// </summary>
            public static readonly HttpMethod BaselineControl = new HttpMethod("BASELINE-CONTROL");
            public static readonly HttpMethod Bind = new HttpMethod("Bind".ToUpperInvariant());
            /// <summary>
            /// Invariant upper-casing matters for names containing the letter i: under a Turkish
            /// culture ToUpper would turn "Checkin" into a name with a dotted capital I, which
            /// would no longer equal "CHECKIN", while ToUpperInvariant always gives "CHECKIN".
            /// </summary>
            public static readonly HttpMethod Checkin = new HttpMethod("Checkin".ToUpperInvariant());
            public static readonly HttpMethod Checkout = new HttpMethod("Checkout".ToUpperInvariant());
            public static readonly HttpMethod Connect = new HttpMethod("Connect".ToUpperInvariant());
            public static readonly HttpMethod Copy = new HttpMethod("Copy".ToUpperInvariant());
            public static readonly HttpMethod Label = new HttpMethod("Label".ToUpperInvariant());
            public static readonly HttpMethod Link = new HttpMethod("Link".ToUpperInvariant());
            public static readonly HttpMethod Lock = new HttpMethod("Lock".ToUpperInvariant());
            public static readonly HttpMethod Merge = new HttpMethod("Merge".ToUpperInvariant());
            public static readonly HttpMethod Mkactivity = new HttpMethod("Mkactivity".ToUpperInvariant());
            public static readonly HttpMethod Mkcalendar = new HttpMethod("Mkcalendar".ToUpperInvariant());
            public static readonly HttpMethod Mkcol = new HttpMethod("Mkcol".ToUpperInvariant());
            public static readonly HttpMethod Mkredirectref = new HttpMethod("Mkredirectref".ToUpperInvariant());
            public static readonly HttpMethod Mkworkspace = new HttpMethod("Mkworkspace".ToUpperInvariant());
            public static readonly HttpMethod Move = new HttpMethod("Move".ToUpperInvariant());
            public static readonly HttpMethod Orderpatch = new HttpMethod("Orderpatch".ToUpperInvariant());
            /// <summary>
            /// Built here instead of taking a library-provided instance; HttpMethod equality
            /// compares the method string, so any PATCH instance still matches this key.
            /// </summary>
            public static readonly HttpMethod Patch = new HttpMethod("Patch".ToUpperInvariant());
            public static readonly HttpMethod Pri = new HttpMethod("Pri".ToUpperInvariant());
            public static readonly HttpMethod Propfind = new HttpMethod("Propfind".ToUpperInvariant());
            public static readonly HttpMethod Proppatch = new HttpMethod("Proppatch".ToUpperInvariant());
            public static readonly HttpMethod Rebind = new HttpMethod("Rebind".ToUpperInvariant());
            public static readonly HttpMethod Report = new HttpMethod("Report".ToUpperInvariant());
            public static readonly HttpMethod Search = new HttpMethod("Search".ToUpperInvariant());
            public static readonly HttpMethod Unbind = new HttpMethod("Unbind".ToUpperInvariant());
            public static readonly HttpMethod Uncheckout = new HttpMethod("Uncheckout".ToUpperInvariant());
            public static readonly HttpMethod Unlink = new HttpMethod("Unlink".ToUpperInvariant());
            public static readonly HttpMethod Unlock = new HttpMethod("Unlock".ToUpperInvariant());
            /// <summary>
            /// Equality compares whole method names, not prefixes, so UPDATE and UPDATEREDIRECTREF
            /// remain separate keys in the table.
            /// </summary>
            public static readonly HttpMethod Update = new HttpMethod("Update".ToUpperInvariant());
            public static readonly HttpMethod Updateredirectref = new HttpMethod("Updateredirectref".ToUpperInvariant());
            /// <summary>
            /// Spelled out with its hyphen, like BaselineControl; upper-casing "VersionControl"
            /// would give "VERSIONCONTROL", which would not equal a request method of
            /// "VERSION-CONTROL" and would fall back to the default.
            /// </summary>
            public static readonly HttpMethod VersionControl = new HttpMethod("VERSION-CONTROL");
        }

        /// <summary>
        /// Keys are HttpMethod instances; lookup relies on HttpMethod equality, which compares
        /// method names ignoring case, so a source of "propfind" also matches Propfind.
        /// </summary>
        private static readonly IReadOnlyDictionary<HttpMethod, WinHttpMethod> ConversionTable = new Dictionary<HttpMethod, WinHttpMethod>
        {
                { HttpMethodEx.Acl, WinHttpMethod.Acl },
                { HttpMethodEx.BaselineControl, WinHttpMethod.BaselineControl },
                { HttpMethodEx.Bind, WinHttpMethod.Bind },
                { HttpMethodEx.Checkin, WinHttpMethod.Checkin },
                { HttpMethodEx.Checkout, WinHttpMethod.Checkout },
                { HttpMethodEx.Connect, WinHttpMethod.Connect },
                { HttpMethodEx.Copy, WinHttpMethod.Copy },
                { HttpMethod.Delete, WinHttpMethod.Delete },
                { HttpMethod.Get, WinHttpMethod.Get },
                { HttpMethod.Head, WinHttpMethod.Head },
                { HttpMethodEx.Label, WinHttpMethod.Label },
                { HttpMethodEx.Link, WinHttpMethod.Link },
                { HttpMethodEx.Lock, WinHttpMethod.Lock },
                { HttpMethodEx.Merge, WinHttpMethod.Merge },
                { HttpMethodEx.Mkactivity, WinHttpMethod.Mkactivity },
                { HttpMethodEx.Mkcalendar, WinHttpMethod.Mkcalendar },
                { HttpMethodEx.Mkcol, WinHttpMethod.Mkcol },
                { HttpMethodEx.Mkredirectref, WinHttpMethod.Mkredirectref },
                { HttpMethodEx.Mkworkspace, WinHttpMethod.Mkworkspace },
                { HttpMethodEx.Move, WinHttpMethod.Move },
                { HttpMethod.Options, WinHttpMethod.Options },
                { HttpMethodEx.Orderpatch, WinHttpMethod.Orderpatch },
                { HttpMethodEx.Patch, WinHttpMethod.Patch },
                { HttpMethod.Post, WinHttpMethod.Post },
                { HttpMethodEx.Pri, WinHttpMethod.Pri },
                { HttpMethodEx.Propfind, WinHttpMethod.Propfind },
                { HttpMethodEx.Proppatch, WinHttpMethod.Proppatch },
                { HttpMethod.Put, WinHttpMethod.Put },
                { HttpMethodEx.Rebind, WinHttpMethod.Rebind },
                { HttpMethodEx.Report, WinHttpMethod.Report },
                { HttpMethodEx.Search, WinHttpMethod.Search },
                { HttpMethod.Trace, WinHttpMethod.Trace },
                { HttpMethodEx.Unbind, WinHttpMethod.Unbind },
                { HttpMethodEx.Uncheckout, WinHttpMethod.Uncheckout },
                { HttpMethodEx.Unlink, WinHttpMethod.Unlink },
                { HttpMethodEx.Unlock, WinHttpMethod.Unlock },
                { HttpMethodEx.Update, WinHttpMethod.Update },
                { HttpMethodEx.Updateredirectref, WinHttpMethod.Updateredirectref },
                { HttpMethodEx.VersionControl, WinHttpMethod.VersionControl }
        };

        /// <summary>
        /// The result depends only on source; destination and context are ignored. For example,
        /// HttpMethod.Post yields WinHttpMethod.Post, and new HttpMethod("PROPFIND") yields
        /// WinHttpMethod.Propfind. If two table entries had equal keys, the static initializer
        /// would throw when the class is first used, and every later Convert call would then fail
        /// with a TypeInitializationException.
        /// </summary>
        public WinHttpMethod Convert(HttpMethod source, WinHttpMethod destination, ResolutionContext context)
        {
            // A null source is rejected here rather than mapped to the default.
            // Dictionary.TryGetValue would also throw on a null key, but this check names the
            // parameter in the exception message.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Unknown methods return DefaultWinHttpMethod instead of throwing, so a custom method
            // is silently reported as GET.
            return ConversionTable.TryGetValue(source, out var win32TestMethod) ? win32TestMethod : DefaultWinHttpMethod;
        }
    }
}
