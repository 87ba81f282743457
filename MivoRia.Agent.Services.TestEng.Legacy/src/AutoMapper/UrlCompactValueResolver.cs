/*
 * Wraps a Uri's absolute form in a UrlCompact, either through AutoMapper or through the direct
 * overload.
 */
using AutoMapper;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    internal class UrlCompactValueResolver : IMemberValueResolver<object, object, Uri, UrlCompact>
    {
        public UrlCompact Resolve(object source, object destination, Uri sourceMember, UrlCompact destinationMember, ResolutionContext context)
        {
            return Resolve(sourceMember);
        }

        public UrlCompact Resolve(Uri sourceMember)
        {
            // The Uri must be non-null and absolute, because AbsoluteUri throws on relative URIs.
            return new UrlCompact(sourceMember.AbsoluteUri);
        }
    }
}
