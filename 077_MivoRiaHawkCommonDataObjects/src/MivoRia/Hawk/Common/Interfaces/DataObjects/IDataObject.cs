namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Every mapped object exposes a ChangeLogId so change-log records can be matched to it;
    /// implementers supply their own value.
    /// </summary>
    public interface IDataObject
	{
        /// <summary>
        /// The ChangeLog record Id column of the object
        /// </summary>
        /// <remarks>Any data object that inherits from this interface must explictly implement ChangeLogId field, it should not derive</remarks>
		long ChangeLogId { get; }
	}
}
