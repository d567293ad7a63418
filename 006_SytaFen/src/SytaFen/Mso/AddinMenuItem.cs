/*
 * Keeps one Office command-bar popup in step with the item list from the native side, one call per
 * item. Each call finds the button by its HelpContextId or creates one, then sets its caption,
 * enabled state and pressed look. The prevPos field keeps the index of the last match between
 * calls, so items sent in menu order are found without a full scan.
 */
using System;
using System.Collections;
using System.Drawing;

namespace SytaFen.Mso
{
    public partial class Addin
    {
        /// <summary>
        /// Finds the button whose HelpContextId is itemId in menu (trying prevPos first) or creates
        /// it above the fixed Options and About items of a top-level popup, then sets its caption
        /// and state. Bits 0-1 of itemState disable it, bit 3 shows it checked.
        /// </summary>
        private void AddMenuItem(Microsoft.Office.Core.CommandBarPopup menu, string itemName, int itemId, int itemState, IntPtr hBmp)
        {
            // Any exception in the method is discarded, and the item stays as far as it got.
            try
            {
                if (menu == null) return;

                int n = menu.Controls.Count;
                Microsoft.Office.Core.CommandBarButton btn = null;

                // Control indexes are 1-based. Only the last matched index and the one after it
                // are tried: with prevPos 3 and 5 controls, index 3 is checked, then prevPos
                // becomes 4 and index 4 is checked.
                if ((prevPos > 0) && (prevPos <= n))
                {
                    if (menu.Controls[prevPos].HelpContextId == itemId)
                        btn = ((Microsoft.Office.Core.CommandBarButton)(menu.Controls[prevPos]));
                    else if (prevPos < n)
                    {
                        prevPos++;
                        if (menu.Controls[prevPos].HelpContextId == itemId)
                            btn = ((Microsoft.Office.Core.CommandBarButton)(menu.Controls[prevPos]));
                    }
                }

                if (btn == null)
                {
                    // A full scan resets the cursor. If nothing matches, prevPos stays 0, so the
                    // next call scans again.
                    prevPos = 0;
                    foreach (Microsoft.Office.Core.CommandBarControl ctl in menu.Controls)
                        if (ctl.HelpContextId == itemId)
                        {
                            btn = (Microsoft.Office.Core.CommandBarButton)ctl;
                            prevPos = ctl.Index;
                            break;
                        }
                }

                if (btn == null)
                {
                    // In a top-level popup (HelpContextId 0) the button is inserted menuOffs
                    // places before the end: with 7 controls and menuOffs 2 it goes in at index 6.
                    // Other popups get it at the end.
                    btn = (Microsoft.Office.Core.CommandBarButton)(menu.Controls.Add(
                        Microsoft.Office.Core.MsoControlType.msoControlButton, 1, "",
                        n + 1 - (menu.HelpContextId == 0 ? menuOffs : 0), true));
                    btn.Style = Microsoft.Office.Core.MsoButtonStyle.msoButtonIconAndCaption;
                    if (hBmp != IntPtr.Zero) SetMenuIcon(btn, Image.FromHbitmap(hBmp));
                    btn.HelpContextId = itemId;
                    btn.BeginGroup = isSepar;
                    // One click delegate is made once and shared by every button. The btns list
                    // holds a reference to each created button for as long as this object lives.
                    if (btnClick == null) btnClick = new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(MenuItemClick);
                    btn.Click += btnClick;
                    if (btns == null) btns = new ArrayList();
                    btns.Add(btn);
                }
                // These two commands change their bitmap with their state, so it is set again.
                else if ((hBmp != IntPtr.Zero) && ((itemId == 60899) || (itemId == 60900)))
                    SetMenuIcon(btn, Image.FromHbitmap(hBmp));

                btn.Caption = itemName;
                btn.Enabled = (itemState & 3) == 0;
                btn.State = (itemState & 8) == 0 ? Microsoft.Office.Core.MsoButtonState.msoButtonUp : Microsoft.Office.Core.MsoButtonState.msoButtonDown;
            }
            catch {}
        }
    }
}
