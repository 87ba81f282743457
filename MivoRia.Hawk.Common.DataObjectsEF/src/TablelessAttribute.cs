using System;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    // This is a custom attribute for EF, this attribute should be added to a model class that has NO Table
    // in the DB.
    [AttributeUsage(AttributeTargets.Class)]
    public class TablelessAttribute : KeylessAttribute
    {
    }
}
