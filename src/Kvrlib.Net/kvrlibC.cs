/*
 * Gives the native kvrlib structures fixed sizes of 24, 16 and 1428 bytes. Each is an opaque value
 * type whose only field is private, so managed code cannot read its contents directly.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.CompilerServices;

namespace kvrlibC
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct kvrAddress
	{
		private int __dummy;
	}


	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct kvrCipherInfoElement
	{
		private int __dummy;
	}


	[StructLayout(LayoutKind.Sequential, Size = 1428)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct kvrDeviceInfo
	{
		private int __dummy;
	}

}
