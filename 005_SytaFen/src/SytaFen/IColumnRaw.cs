using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
	/// <summary>
	/// Values cross COM as a 32-bit int, so members must keep their order and position; inserting
	/// one shifts every later number and breaks callers built against the old layout.
	/// </summary>
	public enum RawStrorage: int
	{
		rsCHAR = 0,
		rsWCHAR,
		rsBINARY,
		rsTEXTBINARY, 
		rsINT8,
		rsUINT8,
		rsINT16,
		rsUINT16,
		rsINT32,
		rsUINT32,
		rsINT64,
		rsUINT64,
		rsFLOAT,
		rsDOUBLE,
		rsBIT,
		rsBITSTR,
		rsBOOL,
		rsDATE,
		rsTIME,
		rsDATETIME,
		rsDATETIMETZ,
		rsINTERVAL,
		rsINTERVALSTR,
		rsINTERVALYM,
		rsINTERVALDS,
		rsGUID,
		rsDECIMALSTR,
		/// <summary>
		/// Kept last as the fallback when no storage type applies.
		/// </summary>
		rsUNDEFINED
	}

	/// <summary>
	/// The column can really exist with another storage type. So it defines that type.
	/// If the column has several storage types this interface used to find out the storage type
	/// sufficient for your procecudre.
	/// </summary>
	[Guid("4F226748-F7AC-4C3C-80A9-543CD8877D49")]
	[ InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	public interface IColumnRaw
	{
		RawStrorage RawType { get; }
	}

}
