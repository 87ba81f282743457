/*
 * Maps System.Net.Http.HttpMethod values onto the WinHttpMethod enum through one static lookup
 * table. The nested HttpMethodEx class supplies HttpMethod instances for the verbs not taken from
 * HttpMethod's own static properties. The table pairs those and the built-in ones with their enum
 * members. Convert looks the source up and falls back to DefaultWinHttpMethod for anything the
 * table lacks, so an unknown verb becomes GET instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using AutoMapper;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.TypeConverter
{
    /// <summary>
    /// Converts an HttpMethod to its WinHttpMethod counterpart.
    /// Verbs without a counterpart are converted to the default method.
    /// </summary>
    public class HttpMethodConverter : ITypeConverter<HttpMethod, WinHttpMethod>
    {        
        /// <summary>
        /// Define default
        /// </summary>
        public const WinHttpMethod DefaultWinHttpMethod = WinHttpMethod.Get;

        /// <summary>
        /// Keys are HttpMethod objects, and HttpMethod compares by its method string, so a caller's
        /// own new HttpMethod("PROPFIND") matches the HttpMethodEx.Propfind entry. Reading
        /// HttpMethodEx here first runs that nested class's static initializers, so its fields are
        /// set before the table is built. The table holds 39 pairs. A repeated key would throw when
        /// the class is first used. A new verb needs an entry here, and an HttpMethodEx field where
        /// HttpMethod has none, or it maps to the default.
        /// </summary>
        private static readonly IReadOnlyDictionary<HttpMethod, WinHttpMethod> ConversionTable = new Dictionary<HttpMethod, WinHttpMethod>()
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

        public WinHttpMethod Convert(HttpMethod source, WinHttpMethod destination, ResolutionContext context)
        {
            // A null source throws, while any non-null verb returns a value without throwing.
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            // The incoming destination is never read: TryGetValue overwrites it, so the result
            // depends only on source. Example: new HttpMethod("FOO") misses the table and returns
            // WinHttpMethod.Get, while HttpMethod.Put returns WinHttpMethod.Put.
            if (ConversionTable.TryGetValue(source, out destination) == false)
            {
                return DefaultWinHttpMethod;
            }
            return destination;
        }

        /// <summary>
        /// Holds HttpMethod instances for the extra verbs the table maps. Most verb strings come
        /// from the field's own identifier, upper-cased invariantly, so renaming a field changes
        /// the verb string it carries and matches.
        /// </summary>
        private static class HttpMethodEx
        {
            /// <summary>
            /// For example, nameof(Acl) is "Acl", which ToUpperInvariant turns into "ACL".
            /// Invariant casing gives the same result under any current culture.
            /// </summary>
            public static readonly HttpMethod Acl = new HttpMethod(nameof(Acl).ToUpperInvariant());

            /// <summary>
            /// Written as a literal because the verb contains a hyphen, which an identifier cannot
            /// hold; nameof here would give "BASELINECONTROL" instead.
            /// </summary>
            public static readonly HttpMethod BaselineControl = new HttpMethod("BASELINE-CONTROL");

            public static readonly HttpMethod Bind = new HttpMethod(nameof(Bind).ToUpperInvariant());

            public static readonly HttpMethod Checkin = new HttpMethod(nameof(Checkin).ToUpperInvariant());

            public static readonly HttpMethod Checkout = new HttpMethod(nameof(Checkout).ToUpperInvariant());

            public static readonly HttpMethod Connect = new HttpMethod(nameof(Connect).ToUpperInvariant());

            public static readonly HttpMethod Copy = new HttpMethod(nameof(Copy).ToUpperInvariant());

            public static readonly HttpMethod Label = new HttpMethod(nameof(Label).ToUpperInvariant());

            public static readonly HttpMethod Link = new HttpMethod(nameof(Link).ToUpperInvariant());

            public static readonly HttpMethod Lock = new HttpMethod(nameof(Lock).ToUpperInvariant());

            public static readonly HttpMethod Merge = new HttpMethod(nameof(Merge).ToUpperInvariant());

            public static readonly HttpMethod Mkactivity = new HttpMethod(nameof(Mkactivity).ToUpperInvariant());

            public static readonly HttpMethod Mkcalendar = new HttpMethod(nameof(Mkcalendar).ToUpperInvariant());

            public static readonly HttpMethod Mkcol = new HttpMethod(nameof(Mkcol).ToUpperInvariant());

            public static readonly HttpMethod Mkredirectref = new HttpMethod(nameof(Mkredirectref).ToUpperInvariant());

            public static readonly HttpMethod Mkworkspace = new HttpMethod(nameof(Mkworkspace).ToUpperInvariant());

            public static readonly HttpMethod Move = new HttpMethod(nameof(Move).ToUpperInvariant());

            public static readonly HttpMethod Orderpatch = new HttpMethod(nameof(Orderpatch).ToUpperInvariant());

            public static readonly HttpMethod Patch = new HttpMethod(nameof(Patch).ToUpperInvariant());

            public static readonly HttpMethod Pri = new HttpMethod(nameof(Pri).ToUpperInvariant());

            public static readonly HttpMethod Propfind = new HttpMethod(nameof(Propfind).ToUpperInvariant());

            public static readonly HttpMethod Proppatch = new HttpMethod(nameof(Proppatch).ToUpperInvariant());

            public static readonly HttpMethod Rebind = new HttpMethod(nameof(Rebind).ToUpperInvariant());

            public static readonly HttpMethod Report = new HttpMethod(nameof(Report).ToUpperInvariant());

            public static readonly HttpMethod Search = new HttpMethod(nameof(Search).ToUpperInvariant());

            public static readonly HttpMethod Unbind = new HttpMethod(nameof(Unbind).ToUpperInvariant());

            public static readonly HttpMethod Uncheckout = new HttpMethod(nameof(Uncheckout).ToUpperInvariant());

            public static readonly HttpMethod Unlink = new HttpMethod(nameof(Unlink).ToUpperInvariant());

            public static readonly HttpMethod Unlock = new HttpMethod(nameof(Unlock).ToUpperInvariant());

            public static readonly HttpMethod Update = new HttpMethod(nameof(Update).ToUpperInvariant());

            public static readonly HttpMethod Updateredirectref = new HttpMethod(nameof(Updateredirectref).ToUpperInvariant());

            /// <summary>
            /// Also a literal for the hyphen, as with BaselineControl; nameof would give
            /// "VERSIONCONTROL".
            /// </summary>
            public static readonly HttpMethod VersionControl = new HttpMethod("VERSION-CONTROL");
        }
    }
}
