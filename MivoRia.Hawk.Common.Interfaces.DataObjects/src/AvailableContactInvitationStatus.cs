namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the status values for when creating a new hawk account invitation.
/// </summary>
public enum AvailableContactInvitationStatus 
{
/// <summary>
/// None 0 is for a record with no invitation yet; the stages after that run 1 to 7.
/// </summary>
None = 0,
EmailPending = 1,
InvalidEmail = 2,
UnableToDeliver = 3,
EmailSent = 4,
PendingUserAcceptance = 5,
RejectedByUser = 6,
Expired = 7
}
}
