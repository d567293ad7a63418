// Stand-in for Actipro SyntaxEditor, the SQL editor control of the Toad host: a plain painted text
// view with the document, lines, selection, caret and view members that 007 and 003 reach by
// reflection (one overload per looked-up method name).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor {
	public class SyntaxEditor : Control {
		internal string text = "";
		internal int anchor, caret, topLine; // selection start and end offsets, first visible line

		public SyntaxEditor() {
			Document = new Document(this);
			SelectedView = new EditorView(this);
			Caret = new Caret(this);
			Font = new Font(FontFamily.GenericMonospace, 10f);
			BackColor = SystemColors.Window;
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public Document Document { get; private set; }
		public EditorView SelectedView { get; private set; }
		public Caret Caret { get; private set; }
		public int LineHeight { get { return Font.Height; } }
		internal int CharWidth {
			get { return TextRenderer.MeasureText("MMMMMMMMMM", Font, Size.Empty, TextFormatFlags.NoPadding).Width / 10; }
		}

		public override string Text {
			get { return text; }
			set { text = value ?? ""; anchor = caret = topLine = 0; Invalidate(); }
		}

		// As .NET's Control.ToString gives it (Mono's leaves out the text).
		public override string ToString() { return GetType().FullName + ", Text: " + Text; }

		internal void Select(int start, int end) {
			anchor = Math.Max(0, Math.Min(start, text.Length));
			caret = Math.Max(0, Math.Min(end, text.Length));
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e) {
			int first = Math.Min(anchor, caret), last = Math.Max(anchor, caret);
			for (int i = topLine; i < Document.Lines.Count; i++) {
				DocumentLine line = Document.Lines[i];
				Rectangle r = SelectedView.GetCharacterBounds(line.StartOffset);
				if (r.Top > Height) break;
				int s = Math.Max(first, line.StartOffset), t = Math.Min(last, line.StartOffset + line.Length);
				if (s < t) {
					Rectangle b = SelectedView.GetCharacterBounds(s);
					e.Graphics.FillRectangle(SystemBrushes.Highlight, b.Left, b.Top, (t - s) * b.Width, b.Height);
				}
				TextRenderer.DrawText(e.Graphics, line.Text, Font, r.Location, ForeColor, TextFormatFlags.NoPadding);
			}
			Rectangle c = SelectedView.GetCharacterBounds(caret);
			e.Graphics.DrawLine(SystemPens.WindowText, c.Left, c.Top, c.Left, c.Bottom);
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			Focus();
			if (e.Button == MouseButtons.Left) {
				int offs = SelectedView.LocationToOffset(e.Location, 0);
				Select(offs, offs);
			}
			base.OnMouseDown(e);
		}
	}

	public class Document {
		readonly SyntaxEditor editor;
		internal Document(SyntaxEditor editor) { this.editor = editor; }
		public string Text { get { return editor.text; } }
		public int Length { get { return editor.text.Length; } }
		public DocumentLineCollection Lines { get { return new DocumentLineCollection(editor.text); } }

		public DocumentPosition OffsetToPosition(int offset) {
			DocumentLineCollection lines = Lines;
			int i = lines.Count - 1;
			while (i > 0 && lines[i].StartOffset > offset) i--;
			return new DocumentPosition(i, offset - lines[i].StartOffset);
		}
	}

	// Lines end at '\n'; a line's text and length leave out its terminator.
	public class DocumentLineCollection {
		readonly List<DocumentLine> lines = new List<DocumentLine>();
		internal DocumentLineCollection(string text) {
			int start = 0;
			for (int i = 0; i <= text.Length; i++)
				if (i == text.Length || text[i] == '\n') {
					lines.Add(new DocumentLine(text.Substring(start, i - start).TrimEnd('\r'), start));
					start = i + 1;
				}
		}
		public int Count { get { return lines.Count; } }
		public DocumentLine this[int index] { get { return lines[index]; } }
	}

	public class DocumentLine {
		internal DocumentLine(string text, int start) { Text = text; StartOffset = start; }
		public string Text { get; private set; }
		public int Length { get { return Text.Length; } }
		public int StartOffset { get; private set; }
	}

	public class DocumentPosition {
		internal DocumentPosition(int line, int character) { Line = line; Character = character; }
		public int Line { get; private set; }
		public int Character { get; private set; }
	}

	public class Caret {
		readonly SyntaxEditor editor;
		internal Caret(SyntaxEditor editor) { this.editor = editor; }
		public DocumentPosition DocumentPosition { get { return editor.Document.OffsetToPosition(editor.caret); } }
	}

	// StartOffset is the anchor and EndOffset the caret end; First/Last are the lower and upper ends.
	public class Selection {
		readonly SyntaxEditor editor;
		internal Selection(SyntaxEditor editor) { this.editor = editor; }
		public int FirstOffset { get { return Math.Min(editor.anchor, editor.caret); } }
		public int LastOffset { get { return Math.Max(editor.anchor, editor.caret); } }
		public DocumentPosition FirstDocumentPosition { get { return editor.Document.OffsetToPosition(FirstOffset); } }
		public DocumentPosition LastDocumentPosition { get { return editor.Document.OffsetToPosition(LastOffset); } }
		public int StartOffset { set { editor.Select(value, editor.caret); } }
		public int EndOffset { set { editor.Select(editor.anchor, value); } }
	}

	public class EditorView {
		readonly SyntaxEditor editor;
		internal EditorView(SyntaxEditor editor) { this.editor = editor; Selection = new Selection(editor); }
		public Selection Selection { get; private set; }

		// Replaces the selection and puts the caret after the new text.
		public string SelectedText {
			set {
				int first = Selection.FirstOffset;
				editor.text = editor.text.Remove(first, Selection.LastOffset - first).Insert(first, value ?? "");
				editor.Select(first + (value ?? "").Length, first + (value ?? "").Length);
			}
		}

		public int FirstVisibleDisplayLineIndex {
			set { editor.topLine = Math.Max(0, Math.Min(value, editor.Document.Lines.Count - 1)); editor.Invalidate(); }
		}

		public Rectangle GetCharacterBounds(int offset) {
			DocumentPosition pos = editor.Document.OffsetToPosition(offset);
			int w = editor.CharWidth, h = editor.LineHeight;
			return new Rectangle(pos.Character * w, (pos.Line - editor.topLine) * h, w, h);
		}

		// The real method takes Actipro's own LocationToPositionAlgorithm enum; Mono's reflection
		// converts no other enum to it, so this one takes its number (0 BestFit, 1 Block, 2 Absolute).
		// Absolute gives -1 for a point on no character, the others snap to the nearest one.
		public int LocationToOffset(Point location, int algorithm) {
			DocumentLineCollection lines = editor.Document.Lines;
			int line = editor.topLine + (int)Math.Floor((double)location.Y / editor.LineHeight);
			int ch = (int)Math.Floor((double)location.X / editor.CharWidth);
			if (line < 0 || line >= lines.Count || ch < 0 || ch >= lines[line].Length) {
				if (algorithm == 2) return -1;
				line = Math.Max(0, Math.Min(line, lines.Count - 1));
				ch = Math.Max(0, Math.Min(ch, lines[line].Length));
			}
			return lines[line].StartOffset + ch;
		}
	}
}
