/*
 * Maps a Uri to a UrlCompact built from its absolute URI string; both Resolve overloads end there.
 */
using System;
using AutoMapper;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
   public class UrlCompactValueResolver : IMemberValueResolver<Object, Object, Uri, UrlCompact>
   {
      public UrlCompact Resolve(Object source, Object destination, Uri sourceMember, UrlCompact destinationMember, ResolutionContext context)
      {
         return Resolve(sourceMember);
      }

      public UrlCompact Resolve(Uri sourceMember)
      {
         // AbsoluteUri throws for a relative Uri, so the member must be absolute.
         return new UrlCompact(sourceMember.AbsoluteUri);
      }
   }
}
