/*
 * Tests SytaFen.Eltavan's IBars on Toad's DevExpress menus. Each test's constructor calls
 * Core.AddMenus for the editor window, which puts one product submenu at index 5 of the main menu
 * bar and at the head of the editor's popup menu. The tests cover how entries are filled, shown
 * apart, clicked, cleared and disabled.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.Toad.Editor;
using SytaFen.Eltavan;
using ToadHost;
using Xunit;

namespace Toad.Tests {
	public class MenuTests : ToadTest {
		readonly IBars bars;
		public MenuTests() { bars = Core.AddMenus(Toad.EditorWnd); }
		PopupMenu Popup { get { return ((ConnectionPanelCtrl)Toad.Document.Editor.Parent).PopupMenu; } }
		BarSubItem Product { get { return (BarSubItem)Toad.Main.MenuBar.ItemLinks[5].Item; } }

		[Fact]
		public void SetMenuItem_FillsTheSubmenuInMainMenuAndEditorPopup() {
			// The popup holds the very same BarSubItem as the main menu, and the link after it
			// begins a group.
			Assert.Same(Product, Popup.ItemLinks[0].Item);
			Assert.True(Popup.ItemLinks[1].BeginGroup);
			BarItemLinkCollection items = Product.ItemLinks;
			// Tag carries the command ID. Entry 1 has no Tag because it is the Code submenu, a
			// BarSubItem.
			Assert.Equal(new object[] { 60915, null, 60897 }, Enumerable.Range(0, 3).Select(i => items[i].Item.Tag));
			Assert.Equal(16, items[0].Item.Glyph.Width);
			Assert.True(items[1].BeginGroup);
			Assert.False(items[2].Item.Enabled);
			BarCheckItem check = (BarCheckItem)((BarSubItem)items[1].Item).ItemLinks[0].Item;
			Assert.True(check.Checked);
		}

		[Fact]
		public void UpdateMenus_ShowsTopAndContextEntriesApart() {
			// Arguments are window, top, context, and a third flag; top false hides only the main
			// menu link.
			bars.UpdateMenus(Toad.EditorWnd, false, true, false);
			Assert.False(Toad.Main.MenuBar.ItemLinks[5].Visible);
			Assert.True(Popup.ItemLinks[0].Visible);
		}

		[Fact]
		public void Click_PostsTheCommandToTheEditorWindow() {
			string log = Path.Combine(Dir, "stub.log");
			// The variable names the file clicks are logged to. It is cleared in finally so later
			// tests log nothing.
			Environment.SetEnvironmentVariable("SYTAFEN_STUB_LOG", log);
			try {
				ToolStripMenuItem product = (ToolStripMenuItem)Toad.Main.MenuBar.Strip.Items[5];
				product.DropDownItems[0].PerformClick();
			} finally { Environment.SetEnvironmentVariable("SYTAFEN_STUB_LOG", null); }
			// Message 273 is WM_COMMAND, and wParam carries the command ID of the first entry,
			// 60915.
			Assert.Contains("PostMessage wnd=" + Toad.EditorWnd + " msg=273 wParam=60915 lParam=0", File.ReadAllLines(log));
		}

		[Fact]
		public void Clear_RemovesTheMenus() {
			bars.Clear();
			// These counts are the host's own links once the product entries are gone from the bar
			// and the popup.
			Assert.Equal(9, Toad.Main.MenuBar.ItemLinks.Count);
			Assert.Equal(3, Popup.ItemLinks.Count);
		}

		// Another window than the editor leaves no window to post to, so the items are disabled.
		[Fact]
		public void SetMenuWnd_OnAnotherWindow_DisablesTheItems() {
			bars.SetMenuWnd(Toad.Main.Handle);
			Assert.False(Product.ItemLinks[0].Item.Enabled);
		}
	}
}
