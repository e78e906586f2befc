/*
 * Normal is 0 implicitly, and the other two members are negative.
 */
using System.Reflection;

namespace IxdaRex.Mac
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum NotifyVersionMethod
		{
			Normal,
			NextVersion = -1,
			Never = -2,
		}
}
