using System;
using System.Runtime.InteropServices;
using SytaFen.Ase;
using Xunit;

namespace Toad.Tests {
	// query.sql: "SELECT id, name\nFROM emp\nWHERE id > 1\nORDER BY name;\n"; lines start at 0, 16, 25, 38, 53.
	public class EditorTests : ToadTest {
		readonly IEditor ed = new Editor();
		IntPtr Wnd { get { return Toad.EditorWnd; } }

		static int[] Ints(IntPtr buf, int n) {
			int[] a = new int[n];
			Marshal.Copy(buf, a, 0, n);
			return a;
		}

		// The editor's ToString carries its text after the type name, as on .NET.
		[Fact]
		public void IsAse_RecognisesOnlyTheSyntaxEditor() {
			Assert.Equal(1, ed.IsAse(Wnd));
			Assert.Equal(0, ed.IsAse(Toad.Main.Handle));
		}

		// The buffer lies where the allocator puts it (above 2 GB on 64-bit Linux), which the
		// address taken as int could not reach.
		[Fact]
		public void Selection_IsSetAndReadBack() {
			IntPtr buf = Marshal.AllocHGlobal(16);
			try {
				ed.SetCurSel(Wnd, 28, 16);
				Assert.Equal(16, ed.GetCurSel(Wnd, buf));
				Assert.Equal(new[] { 16, 1, 28, 2 }, Ints(buf, 4));
				Assert.Equal(-2, ed.GetCurSel(Toad.Main.Handle, buf));
			} finally { Marshal.FreeHGlobal(buf); }
		}

		[Fact]
		public void TextAndLines_AreRead() {
			IntPtr buf = Marshal.AllocHGlobal(200);
			try {
				ed.SetCurSel(Wnd, 30, 30);
				Assert.Equal(5, ed.GetLineCount(Wnd));
				Assert.Equal(8, ed.GetLineLength(Wnd, 1));
				Assert.Equal(25, ed.GetLinePos(Wnd, -1));
				Assert.Equal(3, ed.GetLineNum(Wnd, 40));
				ed.GetLine(Wnd, 1, buf, 100);
				Assert.Equal("FROM emp", Marshal.PtrToStringUni(buf, 8));
				Assert.Equal(ToadHost.ToadHost.Sql.Length, ed.GetTextLength(Wnd));
				ed.GetText(Wnd, buf, 6);
				Assert.Equal("SELECT", Marshal.PtrToStringUni(buf, 6));
			} finally { Marshal.FreeHGlobal(buf); }
		}

		[Fact]
		public void PutText_ReplacesTheSelection() {
			ed.SetCurSel(Wnd, 21, 24);
			ed.PutText(Wnd, "dept");
			Assert.StartsWith("SELECT id, name\nFROM dept\n", Toad.Document.Editor.Text);
		}

		// A point beside the text maps to no offset: GetCoordPos asks for the Absolute algorithm.
		[Fact]
		public void Coordinates_MapBothWays() {
			IntPtr buf = Marshal.AllocHGlobal(8);
			try {
				ed.GetCoord(Wnd, 27, buf);
				int[] xy = Ints(buf, 2);
				ed.GetCoordPos(Wnd, xy[0] + 1, xy[1] + 1, buf);
				Assert.Equal(new[] { 27, 2 }, Ints(buf, 2));
				ed.GetCoordPos(Wnd, 2000, xy[1] + 1, buf);
				Assert.Equal(new[] { -1, -1 }, Ints(buf, 2));
				ed.GetCoord(Wnd, 16, buf);
				Assert.Equal(xy[1] - Ints(buf, 2)[1], ed.GetLineHeight(Wnd));
			} finally { Marshal.FreeHGlobal(buf); }
		}

		[Fact]
		public void ScrollTopLine_PutsTheLineAtTheTop() {
			IntPtr buf = Marshal.AllocHGlobal(8);
			try {
				ed.ScrollTopLine(Wnd, 2);
				ed.GetCoord(Wnd, 25, buf);
				Assert.Equal(new[] { 0, 0 }, Ints(buf, 2));
			} finally { Marshal.FreeHGlobal(buf); }
		}
	}
}
