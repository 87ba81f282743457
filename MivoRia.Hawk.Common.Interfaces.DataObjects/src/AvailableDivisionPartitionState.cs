/*
 * States a division partition moves through, as plain sequential values from 0 to 9. Normal is 0,
 * so it is the default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableDivisionPartitionState
	{
		Normal = 0,
		TransitionFull = 1,
		TransitionDelta = 2,
		Finalize = 3,
		Complete = 4,
		Failure = 5,
        // members the BackEndDataObjects code (022/084) uses
        Catchup = 6,
        PromoteFailover = 7,
        SyncMaster = 8,
        SyncSlave = 9
    }
}
