/*
 * Five private native-sized integer fields with no members acting on them.
 */
using System;

namespace AppShell
{
	struct NativeHandles
	{
		nint first;
		nint second;
		nint third;

		nint fourth;
		nint fifth;
	}
}
