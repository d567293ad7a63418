/*
 * Wraps a SyntaxEditor-style text control that is reached only by reflection, and exposes its
 * caret, selection, lines, text and screen coordinates to callers holding a raw window handle. ASE
 * reads and sets the control's properties and calls its methods by name through REF. It keeps each
 * looked-up PropertyInfo or MethodInfo in its own static field so the lookup is reused. Editor
 * implements IEditor as a COM class. Each of its public methods first calls IsEdit to bind the
 * window to the cached control and document, then goes through ASE and copies results into caller
 * memory with Marshal.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using SytaFen.Utils;


namespace SytaFen.Ase {


/// <summary>
/// Each accessor takes the library object as a plain Object and passes a ref to its own cache
/// field, so REF can fill that field on first use and reuse it on later calls.
/// </summary>
static public class ASE {



    #region -------- ActiproSoftware.SyntaxEditor.SyntaxEditor type --------

    /// <summary>
    /// The numbers are fixed so that a value of this enum can be passed as the second argument to
    /// LocationToOffset.
    /// </summary>
    public enum LocationToPositionAlgorithm {
        BestFit = 0,
        Block = 1,
        Absolute = 2
    }

    static PropertyInfo _Handle;

    static public IntPtr Handle(
        Object synEdit  // "ActiproSoftware.SyntaxEditor.SyntaxEditor" type
    ) {
        return (IntPtr) REF.GetProp(synEdit, "Handle", ref _Handle);
    }


    static PropertyInfo _SelectedView;

    static public Object SelectedView(
        Object synEdit  // "ActiproSoftware.SyntaxEditor.SyntaxEditor" type
    ) {
        return REF.GetProp(synEdit, "SelectedView", ref _SelectedView);
    }


    // "ActiproSoftware.SyntaxEditor.SelectionView" type

    static PropertyInfo _Selection;

    static public Object Selection(Object selView) {
        return REF.GetProp(selView, "Selection", ref _Selection);
    }


    // "ActiproSoftware.SyntaxEditor.CharacterSelection" type

    static PropertyInfo _FirstOffset;

    static public int FirstOffset(Object sel) {
        return (int) REF.GetProp(sel, "FirstOffset", ref _FirstOffset);
    }

    static PropertyInfo _LastOffset;

    static public int LastOffset(Object sel) {
        return (int) REF.GetProp(sel, "LastOffset", ref _LastOffset);
    }


    // "ActiproSoftware.SyntaxEditor.DocumentPosition" type

    static PropertyInfo _Position_Line;

    static public int Position_Line(Object docPos) {
        return (int) REF.GetProp(docPos, "Line", ref _Position_Line);
    }


    static PropertyInfo _FirstPosition;

    /// <summary>
    /// If the first property name yields null, the call is retried under the older name. Both names
    /// share _FirstPosition, so that one field is handed to REF for either name.
    /// </summary>
    static public int FirstPosition_Line(Object sel) {
        Object pos = REF.GetProp(sel, "FirstDocumentPosition", ref _FirstPosition);
        if (pos == null)
          pos = REF.GetProp(sel, "FirstPosition", ref _FirstPosition);
        return Position_Line(pos);
    }

    static PropertyInfo _LastPosition;

    /// <summary>
    /// Follows the same two-name fallback as FirstPosition_Line, with both names sharing
    /// _LastPosition.
    /// </summary>
    static public int LastPosition_Line(Object sel) {
        Object pos = REF.GetProp(sel, "LastDocumentPosition", ref _LastPosition);
        if (pos == null)
          pos = REF.GetProp(sel, "LastPosition", ref _LastPosition);
        return Position_Line(pos);
    }


    static PropertyInfo _StartOffset;

    static public void StartOffset_Set(Object sel, int val) {
        REF.SetProp(sel, "StartOffset", ref _StartOffset, val);
    }

    static PropertyInfo _EndOffset;

    static public void EndOffset_Set(Object sel, int val) {
        REF.SetProp(sel, "EndOffset", ref _EndOffset, val);
    }


    static PropertyInfo _Document;

    static public Object Document(
        Object synEdit  // "ActiproSoftware.SyntaxEditor.SyntaxEditor" type
    ) {
        return REF.GetProp(synEdit, "Document", ref _Document);
    }


    // "ActiproSoftware.SyntaxEditor.Document" type

    static PropertyInfo _Lines;

    static public Object Lines(Object doc) {
        return REF.GetProp(doc, "Lines", ref _Lines);
    }


    static PropertyInfo _Lines_Count;

    static public int Lines_Count(Object lines) {
        return (int) REF.GetProp(lines, "Count", ref _Lines_Count);
    }

    static PropertyInfo _Lines_Item;

    /// <summary>
    /// Fetches the Lines collection again on every call, then reads its Item indexer with itemId as
    /// the index argument through the shared REF.args1 array.
    /// </summary>
    static public Object Lines_Item(Object doc, int itemId) {
        REF.args1[0] = itemId;
        return REF.GetProp(Lines(doc), "Item", ref _Lines_Item, REF.args1);
    }


    // "ActiproSoftware.SyntaxEditor.DocumentLine" type:

    static PropertyInfo _LineLength;

    static public int LineLength(Object line) {
        return (int) REF.GetProp(line, "Length", ref _LineLength);
    }

    static PropertyInfo _LineOffset;

    static public int LineOffset(Object line) {
        return (int) REF.GetProp(line, "StartOffset", ref _LineOffset);
    }


    static PropertyInfo _LineHeight;

    static public int LineHeight(Object synEdit) {

        Object lHeight = REF.GetProp(synEdit, "LineHeight", ref _LineHeight);
        if (lHeight != null)
          return (int) lHeight;

        // no property LineHeight ("Document" type) in v3.3.10.4+

      return GetDisplayLineBounds(SelectedView(synEdit), 0 ).Height;
    }


    static MethodInfo _GetDisplayLineBounds;

    static public Rectangle GetDisplayLineBounds(
        Object selView,
        int displayLineId
    ) {
        // REF.args1 is a static array shared by every single-argument call here. It is filled just
        // before each call, so its contents only last until the next call.
        REF.args1[0] = displayLineId;
        return (Rectangle) REF.CallMethod( selView,
          "GetDisplayLineBounds", ref _GetDisplayLineBounds, REF.args1 );
    }


    static MethodInfo _GetCharacterBounds;

    static public Rectangle GetCharacterBounds(
        Object selView,
        int offs
    ) {
        REF.args1[0] = offs;
        // Unlike the other calls in this class, this one also passes a parameter-type list that
        // names int.
        REF.types1[0] = typeof(int);

      return (Rectangle) REF.CallMethod( selView,
          "GetCharacterBounds", ref _GetCharacterBounds, REF.args1, REF.types1 );
    }


    static PropertyInfo _LineText;

    static public string LineText(Object line) {
        return (string) REF.GetProp(line, "Text", ref _LineText);
    }


    static PropertyInfo _Caret;

    static public Object Caret(Object synEdit) {
        return REF.GetProp(synEdit, "Caret", ref _Caret);
    }

    // "ActiproSoftware.SyntaxEditor.Caret" type

    static PropertyInfo _CaretPosition;

    /// <summary>
    /// Reads the caret's position as DocumentPosition, or as Position if that is null, and returns
    /// its Line through Position_Line.
    /// </summary>
    static public int Caret_Line(Object synEdit) {
        Object cCaret = Caret(synEdit);
        Object pos = REF.GetProp(cCaret, "DocumentPosition", ref _CaretPosition);
        if (pos == null)
          pos = REF.GetProp(cCaret, "Position", ref _CaretPosition);
        return Position_Line(pos);
    }


    static MethodInfo _OffsetToPosition;

    static public Object OffsetToPosition(
        Object doc,  // "ActiproSoftware.SyntaxEditor.Document" type
        int offs
    ) {
        REF.args1[0] = offs;
        return REF.CallMethod(doc, "OffsetToPosition", ref _OffsetToPosition, REF.args1);
    }


    static PropertyInfo _DocumentLength;

    static public int DocumentLength(Object doc) {
        return (int) REF.GetProp(doc, "Length", ref _DocumentLength);
    }


    static PropertyInfo _DocumentText;

    static public string DocumentText(Object doc) {
        return (string) REF.GetProp(doc, "Text", ref _DocumentText);
    }


    static PropertyInfo _SelectedText;

    static public void SelectedText_Set(Object selView, string val) {
        REF.SetProp(selView, "SelectedText", ref _SelectedText, val);
    }


    static MethodInfo _LocationToOffset;

    /// <summary>
    /// Always asks for the Absolute algorithm. If "LocationToOffset" yields null, the call is
    /// repeated as "OffsetFromLocation". If both yield null, the int cast throws, and the caller
    /// catches it.
    /// </summary>
    static public int LocationToOffset(
        Object selView,
        Point loc
    ) {
        REF.args2[0] = loc;
        REF.args2[1] = LocationToPositionAlgorithm.Absolute;

        Object cOffs = REF.CallMethod( selView, "LocationToOffset",
            ref _LocationToOffset, REF.args2 );

        if ( cOffs == null )
            cOffs = REF.CallMethod(selView,
                "OffsetFromLocation", ref _LocationToOffset, REF.args2);

        return (int) cOffs;
    }


    static PropertyInfo _FirstVisibleLine;

    static public void FirstVisibleLine_Set(Object selView, int lineId) {
        REF.SetProp(selView, "FirstVisibleDisplayLineIndex", ref _FirstVisibleLine, lineId);
    }


    #endregion  // ActiproSoftware.SyntaxEditor.SyntaxEditor type

}




/// <summary>
/// COM-visible class with no generated class interface, so callers reach it only through IEditor.
/// Errors never escape its public methods: they are logged, and a sentinel result is returned (-2
/// from GetCurSel, 0 from the other getters, nothing written for the others).
/// </summary>
[Guid("754CF073-A5EE-4E97-880D-1D88D8D514BE")]
[ClassInterface(ClassInterfaceType.None)]
public class Editor : IEditor {


    /// <summary>
    /// Holds the control last matched by IsEdit, and its Document. Every public method reads these
    /// only after IsEdit has returned true.
    /// </summary>
    Control synEdit;
    Object synDoc;

    /// <summary>
    /// The handle that synEdit was bound for. It stays IntPtr.Zero until the first successful
    /// match.
    /// </summary>
    IntPtr curWnd = IntPtr.Zero;


    void LogError(
        Exception e,
        string ctx,
        string msg
    ) {
        SA_DLL.LogError(e, ctx, msg);
    }


    /// <summary>
    /// Returns true and makes wnd the current editor, or returns false and leaves the cache as it
    /// was. Any exception in either stage counts as no match for that stage.
    /// </summary>
    bool IsEdit(IntPtr wnd) {

        try {

            // Fast path: the handle equals the cached one, and the cached control still reports
            // that handle. Before any match, synEdit is null, the call throws, and the catch sends
            // control on to the full lookup.
            if ( curWnd == wnd  &&  ASE.Handle(synEdit) == wnd )
              return true;

        } catch { }


        try {

            // Resolves only controls created in this process. For any other handle this yields
            // null, and the method returns false.
            Control cCntrl = Control.FromHandle(wnd);

            if (cCntrl != null) {

                string strType = cCntrl.GetType().ToString();

                // Matching is by exact comparison of the control's type name (its ToString adds
                // ", Text: ..." on .NET). A control of any other type is not treated as an editor.
                if (strType == "ActiproSoftware.SyntaxEditor.SyntaxEditor" ||
                    strType == "msSQLed.QueryEditor" ||
                    strType == "ApexSql.Edit.QueryEditor") {

                    // Replaces the cached control and document together, so later calls act on the
                    // newly matched window.
                    synEdit = cCntrl;
                    synDoc = ASE.Document(synEdit);
                    curWnd = wnd;

                    return true;
                }

            }

        } catch { }


      return false;
    }


    public byte IsAse(IntPtr wnd) {
        return (byte) (IsEdit(wnd) ? 1 : 0);
    }


    public Editor() { }

    ~Editor() { }


    public int GetCurSel(IntPtr wnd, IntPtr pos) {

        try {

            if (! IsEdit(wnd)) return -2;  // not ASE

            Object sel = ASE.Selection( ASE.SelectedView(synEdit) );

            int cOffs = ASE.FirstOffset(sel);

            Marshal.WriteInt32(pos, cOffs); pos += 4;
            Marshal.WriteInt32(pos, ASE.FirstPosition_Line(sel)); pos += 4;
            Marshal.WriteInt32(pos, ASE.LastOffset(sel)); pos += 4;
            Marshal.WriteInt32(pos, ASE.LastPosition_Line(sel));

            return cOffs;

        } catch (Exception e) {
            LogError(e, "GetCurSel", "");
        }

      return -2;  // not ASE
    }


    public void SetCurSel(IntPtr wnd, int sPos, int ePos) {

        try {
            if (! IsEdit(wnd)) return;

            Object sel = ASE.Selection( ASE.SelectedView(synEdit) );

            // The start is set before the end, each through a separate property write on the same
            // selection object.
            ASE.StartOffset_Set(sel, sPos);
            ASE.EndOffset_Set(sel, ePos);

        } catch (Exception e) {
            LogError( e, "SetCurSel",
                "sPos = " + sPos.ToString() + ", ePos = " + ePos.ToString() );
        }
    }


    public int GetLineCount(IntPtr wnd) {

        try {
            if (! IsEdit(wnd)) return 0;

            return ASE.Lines_Count( ASE.Lines(synDoc) );

        } catch (Exception e) {
            LogError(e, "GetLineCount", "");
        }

      return 0;
    }


    public int GetLineHeight(IntPtr wnd) {

        try {
            if (! IsEdit(wnd)) return 0;

            return ASE.LineHeight(synEdit);

        } catch (Exception e) {
            LogError(e, "GetLineHeight", "");
        }

      return 0;
    }


    public int GetLineLength(IntPtr wnd, int lineId) {

        try {
            if (! IsEdit(wnd)) return 0;

            // A negative lineId means the caret's line. GetLinePos and GetLine handle it the same
            // way.
            if (lineId < 0) lineId = ASE.Caret_Line(synEdit);

            return ASE.LineLength( ASE.Lines_Item(synDoc, lineId) );


        } catch (Exception e) {
            LogError( e, "GetLineLength", "lineId = " + lineId.ToString() );
        }

      return 0;
    }



    /// <summary>
    /// Unlike its neighbours, this method returns 0 on any exception without logging it.
    /// </summary>
    public int GetLinePos(IntPtr wnd, int lineId) {

        try {
            if (! IsEdit(wnd)) return 0;

            if (lineId < 0) lineId = ASE.Caret_Line(synEdit);

            return ASE.LineOffset( ASE.Lines_Item(synDoc, lineId) );

        } catch { }

        return 0;
    }



    public int GetLineNum(IntPtr wnd, int sPos) {

        try {
            if (! IsEdit(wnd)) return 0;

            // A negative offset returns the caret's line number instead of converting an offset.
            if (sPos < 0) return ASE.Caret_Line(synEdit);

            return ASE.Position_Line( ASE.OffsetToPosition(synDoc, sPos) );

        } catch (Exception e) {
            LogError( e,  "GetLineNum", "sPos = " + sPos.ToString() );
        }

      return 0;
    }



    /// <summary>
    /// Copies at most bufLen UTF-16 chars, two bytes each, and writes no terminator. For example,
    /// "abcdefg" with bufLen 5 writes "abcde" as 10 bytes and leaves the rest of buf untouched.
    /// </summary>
    void StrToBuf(
        string str,
        IntPtr buf,
        int bufLen
    ) {
        char[] cBuf = str.ToCharArray( 0, Math.Min(bufLen, str.Length) );
        Marshal.Copy( cBuf, 0, buf, cBuf.Length );
    }



    public void GetLine(IntPtr wnd, int lineId, IntPtr buf, int bufLen) {

        try {
            if (! IsEdit(wnd)) return;

            if (lineId < 0) lineId = ASE.Caret_Line(synEdit);

            StrToBuf( ASE.LineText( ASE.Lines_Item(synDoc, lineId) ), buf, bufLen );

        } catch (Exception e) {
            LogError( e,  "GetLine", "lineId = " + lineId.ToString() );
        }
    }


    public int GetTextLength(IntPtr wnd) {

        try {
            if (! IsEdit(wnd)) return 0;

            // The length is counted from the full Text string rather than from the document's
            // Length property.
            return ASE.DocumentText(synDoc).Length;

        } catch (Exception e) {
            LogError(e, "GetTextLength", "");
        }

      return 0;
    }


    public void GetText(IntPtr wnd, IntPtr buf, int bufLen) {

        try {
            if (! IsEdit(wnd)) return;

            StrToBuf(ASE.DocumentText(synDoc), buf, bufLen);

        } catch (Exception e) {
            LogError(e, "GetText", "");
        }
    }


    public void PutText(IntPtr wnd, string str) {

        try {
            if (! IsEdit(wnd)) return;

            // A null string is turned into "", so the current selection is replaced by nothing.
            if (str == null) str = "";
            ASE.SelectedText_Set( ASE.SelectedView(synEdit), str );

        } catch (Exception e) {
            LogError(e, "PutText", "str = " + str);
        }
    }


    public void GetCoord(IntPtr wnd, int sPos, IntPtr coord) {

        try {
            if (! IsEdit(wnd)) return;

            // Writes the character's bounding-box Left and then Top, as two ints, into 8 bytes at
            // coord.
            Rectangle rect = ASE.GetCharacterBounds( ASE.SelectedView(synEdit), sPos );
            Marshal.WriteInt32(coord, rect.Left);
            coord += 4;
            Marshal.WriteInt32(coord, rect.Top);

        } catch (Exception e) {
            LogError( e,  "GetCoord", "sPos = " + sPos.ToString() );
        }
    }


    public void GetCoordPos(IntPtr wnd, int cX, int cY, IntPtr coord) {

        try {
            if (! IsEdit(wnd)) return;

            // coord receives two ints: the offset under (cX, cY), then that offset's line number.
            int offs = ASE.LocationToOffset(
                               ASE.SelectedView(synEdit), new Point(cX, cY) );
            Marshal.WriteInt32(coord, offs);
            coord += 4;

            // An offset of -1 is written unchanged as the line number too, so a miss appears as -1
            // in both slots.
            if (offs != -1)
              offs = ASE.Position_Line( ASE.OffsetToPosition(synDoc, offs) );

            Marshal.WriteInt32(coord, offs);

        } catch (Exception e) {
            LogError( e,  "GetCoordPos", "cX = " + cX.ToString() + ", cY = " + cY.ToString() );
        }
    }


    public void ScrollTopLine(IntPtr wnd, int lineId) {

        try {
            if (! IsEdit(wnd)) return;

            // lineId is taken as a display-line index and written to FirstVisibleDisplayLineIndex.
            ASE.FirstVisibleLine_Set( ASE.SelectedView(synEdit), lineId );

        } catch (Exception e) {
            LogError(e, "ScrollTopLine", "lineId = " + lineId.ToString());
        }
    }

}  // Editor


}  // SytaFen.Ase
