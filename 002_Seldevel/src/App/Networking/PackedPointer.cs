namespace App.Networking;

/// <summary>
/// Packs a pointer and an int into consecutive memory locations to be Marshalled directlyonto to native memory.
/// </summary>
public unsafe struct PackedPointer
{
	public void* Pointer;
	public int Value;
}
