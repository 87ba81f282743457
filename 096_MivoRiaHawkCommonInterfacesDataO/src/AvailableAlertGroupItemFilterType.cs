/*
 * Ways an alert group item can be filtered; None is 0, the default.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableAlertGroupItemFilterType
    {
        None,

        Index,

        Name,

        Address,

        Any
    }
}
