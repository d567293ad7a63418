/*
 * Builds the WinForms drop-down requested through IWinformsMenuHandler. GetMenuItems makes one
 * parent item and hands it to the inherited CreateMenuItems, while the overrides add entries and
 * separators under a parent item. Each entry with a positive tag passes that tag to the inherited
 * ExecuteCmd when clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Resources;

using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace SytaFen 
{
    internal class oeMenuItem: saMenuItem, IWinformsMenuHandler
    {

        protected override object AddItem(object prn, string caption, int tag, Bitmap image)
        {
ToolStripMenuItem mi = new ToolStripMenuItem(caption);
mi.Tag = tag;
mi.Image = image;
// Items tagged zero or below get no click handler, so clicking them runs no command.
if (tag > 0) mi.Click += new System.EventHandler(this.InsertItem_Click);
((ToolStripMenuItem)prn).DropDownItems.Add(mi);
return mi;
        }

        protected override void AddSeparator(object prn)
        {
((ToolStripMenuItem)prn).DropDownItems.Add(new ToolStripSeparator());
        }
   
        public ToolStripItem[] GetMenuItems()
        {
            ToolStripMenuItem parent = new saToolStripMenuItem();
            parent.Text = "                 ";
            CreateMenuItems(parent);
            return new ToolStripItem[] { parent };
        }

        private void InsertItem_Click(object sender, EventArgs e)
        {
// The tag was boxed as an int in AddItem, so this cast holds for items created there.
ExecuteCmd((int)(((ToolStripMenuItem)sender).Tag));
        }


    }

}
