/*
 * Marker attribute with no members, so its presence is all that a reflection reader can see.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Test
{
    public class CpAddonAttribute : Attribute
    {
        public CpAddonAttribute()
        { }
    }
}
