/*
 * Declares a member-less marker attribute that may be placed only on classes.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [AttributeUsage(AttributeTargets.Class)]
    public class KeylessAttribute : Attribute { }
}
