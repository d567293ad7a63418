/*
 * Puts itself in place of a control's private menuManager field, lets the original manager build
 * each menu, and then puts the shared add-in context item and a separator ahead of the result
 * while showCtx is on and the item exists. Close writes the original manager back into the field.
 */
using System;
using System.Windows.Forms;
using SytaFen.Utils;
using System.Collections.Generic;

namespace SytaFen {
    public class saMenuManager : MySQL.Utilities.MenuManager {
        MySQL.Utilities.MenuManager mng;
        public Control host;

        public saMenuManager(Control c) {
            host = c;
            mng = (MySQL.Utilities.MenuManager)REF.GetField(c, "menuManager");
            // When the control has no manager, this wrapper is not installed, though the add-in
            // still records it.
            if (mng != null) REF.SetField(c, "menuManager", this);
        }

        public override ToolStripItem[] buildMenu(System.Collections.Generic.List<MySQL.Base.MenuItem> menuItems, EventHandler handler) {
            ToolStripItem[] tsis = mng.buildMenu(menuItems, handler);
            if (MySQLWBAddin64.showCtx && MySQLWBAddin64.saMenuCtx != null) {
                int count = tsis.Length;
                // Three built items become five, with the add-in item at index 0 and the separator
                // at 1.
                ToolStripItem[] tmp = new ToolStripItem[count + 2];
                tmp[0] = MySQLWBAddin64.saMenuCtx;
                tmp[1] = new ToolStripSeparator();
                for (int i = 0; i < count; i++) tmp[i + 2] = tsis[i];
                return tmp;
            }
            return tsis;
        }

        public void Close() {
            REF.SetField(host, "menuManager", mng);
        }
    }
}
