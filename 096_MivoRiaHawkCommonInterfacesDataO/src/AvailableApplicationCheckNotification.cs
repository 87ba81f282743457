/*
 * Notification channels as a flag set, where Email|Api is 3.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableApplicationCheckNotification
    {
        None = 0b0000,
        Email = 0b0001,
        Api = 0b0010
    }
}
