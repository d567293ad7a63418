/*
 * Declares an IUnknown-based COM interface for one document; without IDispatch, callers bind by
 * vtable slot, so member order matters.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
	[Guid("45B7F18F-DEC3-46CF-BBE7-70D660FF2015")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IsaDocument
	{
		string GetFileName();
		string GetCaption();
		IntPtr GetHandle();
		bool GetSaved();
		void SetText(string text);
		string GetText();
		string GetName();
		void SetName(string name);
		void Activate();
		void Save();
		void Close();
	}
}
