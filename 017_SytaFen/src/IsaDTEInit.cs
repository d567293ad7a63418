/*
 * Declares the dual COM interface, under a fixed GUID, through which Initialize is called.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
	#region IsaDTEInit
	[Guid("74DB85F7-5D6A-4F85-BB4B-520C74B09876"),
	InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IsaDTEInit
	{
		bool Initialize();

	};
	#endregion
}
