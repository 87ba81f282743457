/*
 * Three error filter levels stored as integers zero through two.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableErrorFilterLevel
    {
        Test = 0,
        Any = 1,
        Child = 2
    }
}
