/*
 * Status values for a password reset request, numbered zero to five, with None as the default.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableForgotPasswordStatus
    {
        None = 0,
        EmailPending = 1,
        InvalidEmail = 2,
        EmailSent = 3,
        UnableToDeliver = 4,
        Expired = 5
    }
}
