/*
 * Initializes kvrlib, prints its version as high byte dot low byte, prints the status of setting
 * profiles 1 and 9 on channel 0, then unloads.
 */
using System;
using Kvaser.Kvrlib;

namespace KvrlibExample
{
	internal static class Program
	{
		private static void Main()
		{
			Kvrlib.InitializeLibrary();
			ushort version = Kvrlib.GetVersion();
			Console.WriteLine("kvrlib version {0}.{1}", version >> 8, version & 0xff);
			Console.WriteLine("Profile 1 on channel 0: {0}", Kvrlib.ConfigActiveProfileSet(0, 1));
			Console.WriteLine("Profile 9 on channel 0: {0}", Kvrlib.ConfigActiveProfileSet(0, 9));
			Kvrlib.UnloadLibrary();
		}
	}
}
