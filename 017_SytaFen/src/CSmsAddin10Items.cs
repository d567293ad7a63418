using System;
using System.Drawing;
using Microsoft.VisualStudio.CommandBars;

namespace SytaFen
{
	/// <summary>
	/// The constructor and the item builders of CSmsAddin10.
	/// </summary>
	public partial class CSmsAddin10
	{
		public CSmsAddin10()
		{
			// The DTE is looked up before any menu work, because AddMenus needs it.
			DTEManager.FindDTEService(false);
			Utils.WIN.SADebugLog("CSmsAddin10()");
			checkImg = ImageConverter.ImageToIPicture(DocMng.Properties.Resources_DocMng.CheckImg);
			// One click delegate, kept in a field, serves all buttons.
			btnClick = MenuItemClick;
		}
		
		void AddMenuItem(CommandBarPopup menu, string itemName, int itemId, int itemState, IntPtr hBmp)
		{
			try {
				if (menu == null) {
					return;
				}
				CommandBarControls menuItems = menu.Controls;
				int cnt = menuItems.Count;
				CommandBarButton btn = null;
				// The item after the previous one is tried first, as items usually come in order.
				if (prevPos > 0 && prevPos <= cnt) {
					if (GetID(menuItems[prevPos]) == itemId) {
						btn = (CommandBarButton)menuItems[prevPos];
					}
					else if (prevPos < cnt) {
						prevPos++;
						if (GetID(menuItems[prevPos]) == itemId) {
							btn = (CommandBarButton)menuItems[prevPos];
						}
					}
				}
				if (btn == null) {
					prevPos = 0;
					foreach (CommandBarControl c in menuItems) {
						if (GetID(c) == itemId) {
							btn = (CommandBarButton)c;
							prevPos = c.Index;
							break;
						}
					}
				}
				if (btn == null) {
					// A new item goes at the end, above Options and About in a top popup (ID 0);
					// in popup 8 it goes in front of the last item once there is more than one.
					++cnt;
					if (GetID(menu) == 0) {
						cnt -= menuOffs;
					}
					if (GetID(menu) == 8 && cnt > 1) {
						cnt--;
					}
					btn = (CommandBarButton)menuItems.Add(MsoControlType.msoControlButton, 1, "", cnt, true);
					btn.Style = MsoButtonStyle.msoButtonIconAndCaption;
					if (hBmp != IntPtr.Zero) {
						SetMenuIcon(btn, Image.FromHbitmap(hBmp));
					}
					SetID(btn, itemId);
					btn.BeginGroup = isSepar;
					btn.Click += btnClick;
					if (itemId == 60901 && GetID(menu) == 0) {
						((CommandBarButton)menu.Controls[menu.Controls.Count - 1]).BeginGroup = true;
					}
				}
				else if (hBmp != IntPtr.Zero) {
					if (itemId == 60899 || itemId == 60900) {
						SetMenuIcon(btn, Image.FromHbitmap(hBmp));
					}
				}
				// Text after a tab is the shortcut text: "Find\tCtrl+F" gives "Find" and "Ctrl+F".
				int colpos = itemName.IndexOf('\t');
				if (colpos < 0) {
					btn.Caption = itemName;
				}
				else {
					btn.Caption = itemName.Substring(0, colpos);
					btn.ShortcutText = itemName.Substring(colpos + 1);
				}
				// Either low state bit disables the item; bit 8 shows the check image.
				btn.Enabled = (itemState & 3) == 0;
				if ((itemState & 8) != 0) {
					btn.Picture = checkImg;
				}
				else if (hBmp == IntPtr.Zero) {
					btn.Picture = null;
				}
			}
			catch {
			}
		}
		
		CommandBarButton AddGridMenu(CommandBarPopup prn, string caption, string cmdName, int pos)
		{
			CommandBarButton ctrl = (CommandBarButton)prn.Controls.Add(MsoControlType.msoControlButton, 1, "", pos, true);
			ctrl.Caption = caption;
			ctrl.Tag = cmdName;
			ctrl.Click += GridMenuClick;
			return ctrl;
		}
	}
}
