/*
 * Result kinds; None is the zero default value.
 */
namespace TraceWindows
{
	public enum DialogResultKind
	{
		None,
		Confirmed,
		Cancelled,
		Succeeded,
		Retried
	}
}
