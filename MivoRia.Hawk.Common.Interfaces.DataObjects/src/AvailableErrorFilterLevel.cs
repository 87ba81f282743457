/*
 * How widely errors are filtered; Test is 0, so it is the default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableErrorFilterLevel
	{
		Test,
		Any,
		Child
	}
}
