/*
 * IUnknown-only COM interface for one editor document: file name, caption, handle, saved state,
 * text and name, plus activate, save and close.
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
	};
}
