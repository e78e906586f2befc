/*
 * Delegate returning a read-only list of GridRow items.
 */
using System.Collections.Generic;

namespace TraceWindows
{
	public delegate IReadOnlyList<Callbacks.GridRow> ItemListProvider ();
}
