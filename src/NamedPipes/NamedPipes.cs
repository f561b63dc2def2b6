/*
 * Managed copies of the Win32 security structures, with fields laid out in sequence so they can be
 * marshalled to native calls.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using PhonebookServer.NamedPipes;

namespace PhonebookServer.NamedPipes {
	[StructLayout(LayoutKind.Sequential)]
	public struct SECURITY_DESCRIPTOR {
		byte Revision;
		byte Sbz1;
		ushort Control;
		IntPtr Owner;
		IntPtr Group;
		IntPtr Sacl;
		IntPtr Dacl;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct SECURITY_ATTRIBUTES {
		/// <summary>
		/// Win32 expects nLength to hold this struct's size in bytes.
		/// </summary>
		public int nLength;
		public IntPtr lpSecurityDescriptor;
		public bool bInheritHandle;
	}

}
