// Stand-in for DevExpress XtraBars, the menu library of the Toad host: bar items, their links, the
// main menu bar and the popup menu, with only the members 003 and the host example call. Bars are
// shown as WinForms menus, so a user can click the items.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars {
	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	public class ItemClickEventArgs : EventArgs {
		public ItemClickEventArgs(BarItem item) { Item = item; }
		public BarItem Item { get; private set; }
	}

	// Tag, Caption, Enabled, Glyph and ItemClick live here only: 003 caches them from the first item.
	public class BarItem : Component {
		internal readonly List<BarItemLink> links = new List<BarItemLink>();
		string caption = "";
		bool enabled = true;
		Image glyph;
		public object Tag { get; set; }
		public string Caption { get { return caption; } set { caption = value; Changed(); } }
		public bool Enabled { get { return enabled; } set { enabled = value; Changed(); } }
		public Image Glyph { get { return glyph; } set { glyph = value; Changed(); } }
		public event ItemClickEventHandler ItemClick;

		public void PerformClick() {
			if (enabled && ItemClick != null) ItemClick(this, new ItemClickEventArgs(this));
		}

		internal void Changed() {
			foreach (BarItemLink link in links.ToArray()) link.Links.OnChanged();
		}

		// A disposed item leaves every menu that shows it.
		protected override void Dispose(bool disposing) {
			if (disposing) foreach (BarItemLink link in links.ToArray()) link.Links.Remove(link);
			base.Dispose(disposing);
		}
	}

	public class BarButtonItem : BarItem {}

	public class BarCheckItem : BarItem {
		bool check;
		public bool Checked { get { return check; } set { check = value; Changed(); } }
	}

	public class BarSubItem : BarItem {
		public BarSubItem() { ItemLinks = new BarItemLinkCollection(Changed); }
		public BarItemLinkCollection ItemLinks { get; private set; }
		public BarItemLink AddItem(BarItem item) { return ItemLinks.Insert(null, item); }
	}

	// BeginGroup, Visible and Caption live here only, for the same caching reason.
	public class BarItemLink {
		bool beginGroup, visible = true;
		internal BarItemLink(BarItem item, BarItemLinkCollection links) { Item = item; Links = links; }
		public BarItem Item { get; private set; }
		public BarItemLinkCollection Links { get; private set; }
		public string Caption { get { return Item.Caption; } }
		public bool BeginGroup { get { return beginGroup; } set { beginGroup = value; Links.OnChanged(); } }
		public bool Visible { get { return visible; } set { visible = value; Links.OnChanged(); } }

		internal ToolStripItem CreateView() {
			ToolStripMenuItem view = new ToolStripMenuItem(Item.Caption, Item.Glyph);
			view.Enabled = Item.Enabled;
			if (Item is BarCheckItem) view.Checked = ((BarCheckItem)Item).Checked;
			if (Item is BarSubItem) ((BarSubItem)Item).ItemLinks.Fill(view.DropDownItems);
			else view.Click += delegate { Item.PerformClick(); };
			return view;
		}
	}

	// One collection type for bars, popups and submenus: 003 caches Count, Item[] and Remove once.
	public class BarItemLinkCollection {
		readonly List<BarItemLink> list = new List<BarItemLink>();
		readonly Action changed;
		internal BarItemLinkCollection(Action changed) { this.changed = changed; }
		public int Count { get { return list.Count; } }
		public BarItemLink this[int index] { get { return list[index]; } }

		public void Remove(BarItemLink link) {
			if (list.Remove(link)) { link.Item.links.Remove(link); OnChanged(); }
		}

		// A null or foreign link puts the item at the end.
		internal BarItemLink Insert(BarItemLink before, BarItem item) {
			BarItemLink link = new BarItemLink(item, this);
			int i = before == null ? -1 : list.IndexOf(before);
			list.Insert(i < 0 ? list.Count : i, link);
			item.links.Add(link);
			OnChanged();
			return link;
		}

		internal void OnChanged() { if (changed != null) changed(); }

		internal void Fill(ToolStripItemCollection items) {
			items.Clear();
			foreach (BarItemLink link in list) {
				if (!link.Visible) continue;
				if (link.BeginGroup && items.Count > 0) items.Add(new ToolStripSeparator());
				items.Add(link.CreateView());
			}
		}
	}

	// The main menu bar, drawn as a MenuStrip that follows every change of its links.
	public class Bar : Component {
		MenuStrip strip;
		public Bar() { ItemLinks = new BarItemLinkCollection(Refresh); }
		public BarItemLinkCollection ItemLinks { get; private set; }
		public BarItemLink AddItem(BarItem item) { return ItemLinks.Insert(null, item); }
		public BarItemLink InsertItem(BarItemLink before, BarItem item) { return ItemLinks.Insert(before, item); }

		public MenuStrip Strip {
			get {
				if (strip == null) { strip = new MenuStrip(); Refresh(); }
				return strip;
			}
		}

		void Refresh() { if (strip != null) ItemLinks.Fill(strip.Items); }
	}

	// The editor's context menu, built from its links each time it is shown.
	public class PopupMenu : Component {
		public PopupMenu() { ItemLinks = new BarItemLinkCollection(null); }
		public BarItemLinkCollection ItemLinks { get; private set; }
		public BarItemLink AddItem(BarItem item) { return ItemLinks.Insert(null, item); }
		public BarItemLink InsertItem(BarItemLink before, BarItem item) { return ItemLinks.Insert(before, item); }

		public void ShowPopup(Point screenPos) {
			ContextMenuStrip menu = new ContextMenuStrip();
			ItemLinks.Fill(menu.Items);
			menu.Closed += delegate { menu.BeginInvoke((MethodInvoker)menu.Dispose); };
			menu.Show(screenPos);
		}
	}
}
