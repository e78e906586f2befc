namespace TraceWindows
{
	public partial class TraceWindowController
	{
		public void d() => EnsurePainted();
	}
}
