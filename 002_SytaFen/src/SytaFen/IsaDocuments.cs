/*
 * IUnknown-only COM interface for the document collection: open by file name, create new, count,
 * and fetch by index.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
	[Guid("00AA5B7A-6325-4A0F-BB54-4B18A7625ADC")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IsaDocuments
	{
		IsaDocument OpenDocument(String FileName);
		IsaDocument NewDocument();
		Int32 GetCount();
		IsaDocument GetItem(int index);
	};
}
