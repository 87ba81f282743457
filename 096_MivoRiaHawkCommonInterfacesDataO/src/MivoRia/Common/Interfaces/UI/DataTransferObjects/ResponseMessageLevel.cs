/*
 * Message levels Warning 0, Exception 1, Information 2 and Confirmation 3; Warning is the default.
 */
using System;

namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public enum ResponseMessageLevel
    {
        Warning,
        Exception,
        Information,
        Confirmation
    }
}
