/*
 * Supplies WinForms menu items for the Object Explorer. GetMenuItems passes a new root item to
 * CreateMenuItems, and the overrides attach each item or separator to the parent object they are
 * given.
 */
using System;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System.Windows.Forms;
using System.Drawing;

namespace SytaFen {
  internal class oeMenuItem : saMenuItem, IWinformsMenuHandler {

    protected override object AddItem(object prn, string caption, int tag, Bitmap image) {
      var m = new saSubMenuItem(caption, image) {  Tag = tag };
      // Only a positive tag gets a click handler, so items tagged zero or below run nothing when
      // clicked.
      if(tag>0) m.Click += InsertItem_Click;
      ((MenuItem)prn).MenuItems.Add(m);
      return m;
    }

    protected override void AddSeparator(object prn) {
      ((MenuItem)prn).MenuItems.Add(new MenuItem("-"));
    }
    #region IWinformsMenuHandler Members //------------------------------------

    public MenuItem[] GetMenuItems() {
      var m = new saMainMenuItem();
      CreateMenuItems(m);
      return new MenuItem[] {m};
    }
    #endregion ==========

    private void InsertItem_Click(object sender, EventArgs e) {
      // The tag set in AddItem is the command number.
      ExecuteCmd((int)((MenuItem)sender).Tag);
    }

  }

} // NS
