/*
 * Four marker attributes whose constructors discard their arguments, so a name passed to
 * CpValueType or CpEnum cannot be read back. None of them has an AttributeUsage, so each can go on
 * any target, once.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Test
{
    public class CpValueTypeAttribute : Attribute
    {
        public CpValueTypeAttribute(string name = null)
        { }
    }

    public class CpUnitAttribute : Attribute
    {
        public CpUnitAttribute()
        { }
    }

    public class CpEnumAttribute : Attribute
    {
        public CpEnumAttribute(string name)
        { }
    }

    public class CpGroupAttribute : Attribute
    {
        public CpGroupAttribute()
        { }
    }
}
