using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SytaFen
{
    class oeMenuItem : saMenuItem, IWinformsMenuHandler
    {
        protected override object AddItem(object prn, string caption, int tag, Bitmap image)
        {
            ToolStripMenuItem it = new ToolStripMenuItem(caption);
            it.Tag = tag;
            it.Image = image;
            // Only items with a positive tag get a click handler, so zero or negative tags yield
            // entries that do nothing when chosen.
            if (tag > 0)
                it.Click += InsertItem_Click;
 
            ((ToolStripMenuItem)prn).DropDownItems.Add(it);
            return it;
        }

        protected override void AddSeparator(object prn)
        {
            ((ToolStripMenuItem)prn).DropDownItems.Add(new ToolStripSeparator());
        }

        public ToolStripItem[] GetMenuItems()
        {
            ToolStripMenuItem top = new saToolStripMenuItem();
            // Unfortunately, SSMS ignores the Image property of the top level but uses Image from the first sub item, because the top item does not have a Click event!  
            top.Text = "                 ";
            CreateMenuItems(top);
            // Object Explorer receives the whole submenu as a single top-level entry.
            ToolStripItem[] res = new ToolStripItem[1];
            res[0] = top;
            return res;
        }

        private void InsertItem_Click(Object sender, EventArgs e)
        {
            // The tag set in AddItem carries the command number back to ExecuteCmd.
            ExecuteCmd((int)((ToolStripMenuItem)sender).Tag);       
        }
    }
}
