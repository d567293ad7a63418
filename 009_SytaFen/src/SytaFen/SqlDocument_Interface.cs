/*
 * Dual COM interfaces let both early-bound and late-bound script callers reach the document
 * wrappers. IsaDocuments creates, opens and enumerates documents, and returns IsaDocument objects
 * for per-document reads, text replacement, activation and saving.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("45B7F18F-DEC3-46CF-BBE7-70D660FF2015")]
    public interface IsaDocument
    {
        string GetFileName();
        string GetCaption();
        Int32 GetHandle();
        bool GetSaved();
        void SetText(string text);
        string GetName();
        void SetName(string name);
        void Activate();
        void Save();
    }

    [InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("00AA5B7A-6325-4A0F-BB54-4B18A7625ADC")]
    public interface IsaDocuments
    {
        IsaDocument OpenDocument(string FileName);
        IsaDocument NewDocument();
        int GetCount();
        IsaDocument GetItem(int index);
    }

}
