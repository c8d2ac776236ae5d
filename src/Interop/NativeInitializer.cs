namespace Interop;

internal static class NativeInitializer
{
	[System.Runtime.InteropServices.DllImport("DeCryptDll", EntryPoint = "Initialize", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	private static extern void NativeInitialize32();

	[System.Runtime.InteropServices.DllImport("DeCryptDll64", EntryPoint = "Initialize", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	private static extern void NativeInitialize64();

	internal static void InitializeNativeLibrary()
	{
		// IntPtr is 4 bytes only in a 32-bit process; any other size takes the 64-bit library.
		if (System.IntPtr.Size == 4)
		{
			Initialize32();
			return;
		}
		Initialize64();
	}

	/// <summary>
	/// Kept out of line so the JIT resolves only the import for the running bitness, and the other
	/// library need not exist on disk.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static void Initialize32()
	{
		NativeInitialize32();
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static void Initialize64()
	{
		NativeInitialize64();
	}
}
