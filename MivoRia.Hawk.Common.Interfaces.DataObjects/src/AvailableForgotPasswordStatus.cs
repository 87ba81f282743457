/*
 * Progress of a password reset request; None is 0, so it is the default.
 */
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
