/*
 * Reads the current user's full name and account name by calling Foundation's C functions directly
 * and wrapping each returned pointer as an NSString.
 */
using System;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;

namespace HubServer
{
	public static class CurrentUser
	{
		[DllImport("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint = "NSFullUserName")]
		private static extern IntPtr NSFullUserName();

		[DllImport("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint = "NSUserName")]
		private static extern IntPtr NSUserName();

		/// <summary>
		/// Each read makes a fresh native call; nothing is cached.
		/// </summary>
		public static string FullUserName => ((NSString)Runtime.GetNSObject(NSFullUserName())).ToString();

		public static string UserName => ((NSString)Runtime.GetNSObject(NSUserName())).ToString();
	}
}
