/*
 * Declares the COM interfaces through which native code reaches the editor bridge and the document
 * manager. Each interface carries a fixed GUID, so its member order and signatures form the binary
 * contract.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen.Ase {
 //COM-visible interfaces for ASE functions

 [GuidAttribute("9A73326A-A5EE-4803-B4D9-D05CB5170D75")]
 [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
 public interface IEditor {
  //Interface methods
  byte IsAse (IntPtr wnd);
  /// <summary>
  /// pos must point to room for four 32-bit integers. The return value is the first offset, or -2.
  /// </summary>
  int GetCurSel (IntPtr wnd, IntPtr pos);
  void SetCurSel (IntPtr wnd, int sPos, int ePos);

  int GetLineCount(IntPtr wnd);
  int GetLineHeight(IntPtr wnd);
  /// <summary>
  /// Here, and for sPos in GetLineNum, a negative value stands for the caret's line.
  /// </summary>
  int GetLineLength (IntPtr wnd, int lineId);
  int GetLinePos (IntPtr wnd, int lineId);
  int GetLineNum (IntPtr wnd, int sPos);
  /// <summary>
  /// buf receives up to bufLen UTF-16 characters with nothing written after them.
  /// </summary>
  void GetLine (IntPtr wnd, int lineId, IntPtr buf, int bufLen);

  int GetTextLength (IntPtr wnd); // Length of the text of SynEdit in characters
  void GetText (IntPtr wnd, IntPtr buf, int bufLen);
  void PutText(IntPtr wnd, string str);

  void GetCoord (IntPtr wnd, int sPos, IntPtr coord);
  /// <summary>
  /// coord receives two integers: the offset and its line.
  /// </summary>
  void GetCoordPos (IntPtr wnd, int cX, int cY, IntPtr coord);
  void ScrollTopLine(IntPtr wnd, int lineId);
 }

 [GuidAttribute("00AA5B7A-6325-4A0F-BB54-4B18A7625ADC"),
  InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
 public interface IsaDocuments {
  IsaDocument OpenDocument (string FileName);
  IsaDocument NewDocument ();
  int GetCount ();
  /// <summary>
  /// ToadDocumentManager treats index as 1-based.
  /// </summary>
  IsaDocument GetItem (int index);
 }

 [GuidAttribute("45B7F18F-DEC3-46CF-BBE7-70D660FF2015"),
  InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
 public interface IsaDocument {
  string GetFileName ();
  string GetCaption ();
  int GetHandle ();
  bool GetSaved ();
  void SetText (string text);
  string GetText ();
  string GetName ();
  void SetName (string name);
  void Activate ();
  void Save ();
  void Close ();
 }

 [GuidAttribute("1B2A6B58-9148-408A-9578-D6FD1FA5AD91"),
  InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
 public interface IsaDocumentManager {
  /// <summary>
  /// Returns an IUnknown pointer to the manager, or zero when mainWnd is not the expected main
  /// window.
  /// </summary>
  IntPtr Init (IntPtr mainWnd);
 }
}// namespace SytaFen.Ase
