/*
 * Declares the two COM interfaces of the document layer: IsaDocument wraps one open editor
 * document with text, name, save state and window handle, plus activate, save and close;
 * IsaDocumentManager.Init takes a main window handle and returns an interface pointer.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SytaFen.Utils;

namespace SytaFen.Ase
{
    [Guid("45B7F18F-DEC3-46CF-BBE7-70D660FF2015")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IsaDocument
    {
        string GetFileName();
        string GetCaption();
        int GetHandle();
        bool GetSaved();
        void SetText(string text);
        string GetText();
        string GetName();
        void SetName(string name);
        void Activate();
        void Save();
        void Close();
    }

    [Guid("1B2A6B58-9148-408A-9578-D6FD1FA5AD91")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IsaDocumentManager
    {
        IntPtr Init(IntPtr mainWnd);
    }
}
