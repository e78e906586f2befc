/*
 * Bit flags stored in a ushort. TypeMask (61440) covers exactly the four type values 4096, 8192,
 * 16384 and 32768.
 */
using System;

namespace HubServer
{
	[Flags]
	public enum PermissionFlags : ushort
	{
		ReadFlag = 1,
		WriteFlag = 2,
		ExecuteFlag = 4,
		OwnerMask = 8,
		GroupFlag = 64,
		OtherFlag = 16,
		StickyFlag = 32,
		SetUidFlag = 128,
		TypeMask = 61440,
		DirectoryType = 4096,
		RegularType = 8192,
		SymlinkType = 32768,
		DeviceType = 16384,
	}
}
