/*
 * Declares an IUnknown-based COM collection that opens, creates, counts and indexes documents,
 * returning each as IsaDocument.
 */
using System.Runtime.InteropServices;

namespace SytaFen
{
	[Guid("00AA5B7A-6325-4A0F-BB54-4B18A7625ADC")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IsaDocuments
	{
		IsaDocument OpenDocument(string FileName);
		IsaDocument NewDocument();
		int GetCount();
		IsaDocument GetItem(int index);
	}
}
