/*
 * Adds the add-in's commands to the host editor's DevExpress XtraBars menus entirely through
 * reflection, so bar items are held only as plain objects. AddMenus, called from SetMenuWnd or
 * UpdateMenus, finds the popup menu behind a SyntaxEditor window and creates one top submenu. It
 * links that submenu into the main menu bar and into the editor's context menu. SetMenuItem is
 * then called for each entry to create, caption, enable and check items, which are cached by menu
 * id and position. Clicking an item posts WM_COMMAND to the window stored by SetMenuWnd, and Clear
 * unlinks and disposes everything.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SytaFen.Utils;

namespace SytaFen.Eltavan {
	[Guid("754CF073-05BD-4E97-880D-1D88D8D514BE")]
	public class XtraBars: IBars {
		/// <summary>
		/// Menus keyed by menu id: key 0 is the top submenu made by AddMenus, and other keys are
		/// submenus registered by SetMenuItem through addSubMenuId.
		/// </summary>
		private Dictionary<int,object> menus = new Dictionary<int,object>();
		/// <summary>
		/// For each menu id, the items in position order, with null entries standing for
		/// separators.
		/// </summary>
		private Dictionary<int,ArrayList> btns = new Dictionary<int,ArrayList>();

		public object popup, menuMain;
		/// <summary>
		/// Links of the top submenu: index 0 is its link in the main menu bar, and later indexes
		/// are its links in editor context menus.
		/// </summary>
		private ArrayList links; // specific
		/// <summary>
		/// Window that ItemClick posts WM_COMMAND to; it is zero when SetMenuWnd could not attach
		/// the menus.
		/// </summary>
		private IntPtr menuWnd;
		/// <summary>
		/// Set when the last entry added was a separator, so AddMenuItem starts a new group on the
		/// next item it adds.
		/// </summary>
		private bool isSepar = false;
		private bool showCtx = false;
		private bool showTop = false;
		/// <summary>
		/// Commands created as check items; the first three qualify only with a nonzero high word
		/// and the last three only with a zero high word (see SetMenuItem).
		/// </summary>
		private int[] check_cmds = new int[] { 18,22,62,17,41,63 };
		/// <summary>
		/// Captured at construction so the finalizer can post Clear back to the creating thread.
		/// </summary>
		private System.Threading.SynchronizationContext ui = System.Threading.SynchronizationContext.Current;

		public XtraBars() {}

		// ~~ basic methods ~~

		~XtraBars() {
			// The finalizer runs on the finalizer thread, so Clear, which removes the menu links
			// and disposes the menus, is posted to the thread that created the add-in.
			try { if (ui!=null) ui.Post(delegate { Clear(); }, null); } catch {}
		}

		private void LogError(Exception e, string ctx, string msg) {
			SA_DLL.LogError(e,ctx,msg);
		}

		// ~~ menu methods ~~

		private Control toadCtrl;
		private FieldInfo _PopupMenu;
		/// <summary>
		/// Returns true only if the window belongs to a SyntaxEditor whose parent exposes a
		/// non-null PopupMenu field, and leaves that menu in popup.
		/// </summary>
		private bool GetPopup(IntPtr wnd) {
			try {
				Control Ctrl = Control.FromHandle(wnd);
				if(Ctrl!=null && Ctrl.GetType().ToString()=="ActiproSoftware.SyntaxEditor.SyntaxEditor") {
					popup = REF.GetField(Ctrl.Parent,"PopupMenu",ref _PopupMenu);
					// Kept so that GetMainMenu can later resolve the host's global type relative
					// to this control.
					toadCtrl = Ctrl.Parent;
					return popup!=null;
				}
			} catch (Exception e) {
				MessageBox.Show(e.ToString());
			}
			return false;
		}

		private ConstructorInfo _BarSubItem;
		public object CreateMenu(string menuName) {
			try {
				object item = REF.CallCtor(popup,"DevExpress.XtraBars.BarSubItem",ref _BarSubItem,null,Type.EmptyTypes);
				// State 0 leaves the new submenu enabled, and check false skips the Checked
				// property.
				UpdateMenuItem(item,menuName,0,false);
				return item;
			} catch (Exception) {
				return null;
			}
		}

		// ~~ menu item methods ~~

		private ConstructorInfo _BarButtonItem,_BarCheckItem;
		private PropertyInfo _Tag;//p
		private EventInfo _Click;//e
		private Delegate _ItemClick;//d
		public object CreateMenuItem(int itemId,bool check,IntPtr hBmp) {
			try {
				object item;
				// create item
				if(check)
					item = REF.CallCtor(popup,"DevExpress.XtraBars.BarCheckItem",ref _BarCheckItem,null,Type.EmptyTypes);
				else
					item = REF.CallCtor(popup,"DevExpress.XtraBars.BarButtonItem",ref _BarButtonItem,null,Type.EmptyTypes);
				// set item data
				REF.SetProp(item,"Tag",ref _Tag,itemId);
				SetItemIcon(item,itemId);
				// set item click handler
				if (_Click==null) {
					_Click = item.GetType().GetEvent("ItemClick");
					// The handler delegate is built once, bound to this instance's ItemClick, and
					// reused for every later item.
					_ItemClick = Delegate.CreateDelegate(_Click.EventHandlerType,this,GetType().GetMethod("ItemClick"));
				}
				_Click.AddEventHandler(item,_ItemClick);
				return item;
			} catch {
				return null;
			}
		}

		private PropertyInfo _EventArgs_Item;//p
		public void ItemClick(object sender, EventArgs ea) {
			try {
				object EventArgs_Item = REF.GetProp(ea,"Item",ref _EventArgs_Item);
				// Tag holds the full itemId given to CreateMenuItem, high word included, and it
				// becomes the WM_COMMAND wParam.
				int id = (int)REF.GetProp(EventArgs_Item,"Tag",ref _Tag);
				WIN.PostMessage(menuWnd,0x0111,(UIntPtr)id,IntPtr.Zero); // WM_COMMAND
			} catch {}
		}

		private PropertyInfo _Caption,_Enabled,_Checked;//p
		/// <summary>
		/// The low two bits of itemState disable the item and bit 0x8 checks it; for example 0x8
		/// gives enabled and checked, while 0x1 or 0x2 gives disabled.
		/// </summary>
		public void UpdateMenuItem(object item,string itemName,int itemState,bool check) {
			if(item==null)
				return;
			try {
				// update item values
				REF.SetProp(item,"Caption",ref _Caption,itemName);
				// update menu enabled state
				REF.SetProp(item,"Enabled",ref _Enabled, (itemState & 0x3)==0);
				// update menu check state
				if(check)
					REF.SetProp(item,"Checked",ref _Checked, (itemState & 0x8)!=0);
			} catch {}
		}

		private MethodInfo _AddItem;//m
		private PropertyInfo _BeginGroup;//p
		/// <summary>
		/// The link returned by AddItem, not the item itself, receives BeginGroup, so a pending
		/// separator shows as a group line above this entry.
		/// </summary>
		public object AddMenuItem(object menu, object item) {
			try {
				REF.args1[0] = item;
				object Item = REF.CallMethod(menu,"AddItem",ref _AddItem,REF.args1);
				// add separator
				if (isSepar && Item!=null)
					REF.SetProp(Item,"BeginGroup",ref _BeginGroup, true);
				// return item
				return Item;
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// Inserts item before the link now at itemPos. With addSepar, that existing link gets
		/// BeginGroup; for example, at position 0 a line is drawn between the new submenu and the
		/// menu's old first entry.
		/// </summary>
		public object AddMenu(object menu, object item, int itemPos, bool addSepar) {
			if(menu==null)
				return null;
			try {
				REF.args2[0] = GetMenuItem(menu, itemPos);
				REF.args2[1] = item;
				object Item = REF.CallMethod(menu,"InsertItem",REF.args2);
				if (addSepar)
					REF.SetProp(REF.args2[0],"BeginGroup",ref _BeginGroup,true);
				return Item;
			} catch (Exception) {
				return null;
			}
		}

		private PropertyInfo _ItemLinks,_ItemLinks_Item;//p,p[...]
		/// <summary>
		/// Returns null for a null menu or when the indexed lookup throws, such as for a position
		/// past the end.
		/// </summary>
		public object GetMenuItem(object menu,int itemPos) {
			if(menu==null)
				return null;
			try {
				object ItemLinks = REF.GetProp(menu,"ItemLinks");
				REF.args1[0] = itemPos;
				return REF.GetProp(ItemLinks,"Item",ref _ItemLinks_Item,REF.args1);
			} catch (Exception) {
				return null;
			}
		}

		private PropertyInfo _Glyph;//p
		public void SetItemIcon(object item, int itemId) {
			try {
				Bitmap bmp = XtraBars.GetItemIcon(itemId);
				if (bmp!=null)
					REF.SetProp(item,"Glyph",ref _Glyph,bmp);
			} catch {}
		}

		/// <summary>
		/// Attaches the menus to the editor behind wnd and returns false if the editor's popup
		/// cannot be found. The top submenu and its main menu link are created only once. Each
		/// later call adds a context link only if no entry among the popup's first eight already
		/// has the add-in's caption.
		/// </summary>
		public bool AddMenus(IntPtr wnd) {
			try {
				if(!GetPopup(wnd))
					return false;
				// add top menu
				if (!menus.ContainsKey(0)) {
					links = new ArrayList();
					menus[0] = CreateMenu("SQL Assistant");
					SetItemIcon(menus[0],60895);
					GetMainMenu();
					links.Add(AddMenu(menuMain,menus[0],5,false));
					if(links[0]!=null)
						REF.SetProp(links[0],"Visible",ref _Visible,showTop);
				} else {
					object ItemLinks = REF.GetProp(menus[0],"ItemLinks",ref _ItemLinks);
					// The submenu's links are emptied here without disposing the items, so
					// SetMenuItem, which only creates items at positions past the end of a list,
					// builds them again.
					if(((int)REF.GetProp(ItemLinks,"Count",ref _ItemLinks_Count))==0) // for new connection in session case
						ClearBtns(false);
				}
				int i = 0;
				// check menu already added
				for (; i<8; i++) {
					object item = GetMenuItem(popup,i);
					if (item!=null && REF.GetProp(item,"Caption",ref _ItemLink_Caption).ToString()=="SQL Assistant")
						return true;
				}
				// add context menu
				i = links.Add(AddMenu(popup,menus[0],0,true));
				if(links[i]!=null)
					REF.SetProp(links[i],"Visible",ref _Visible,showCtx);
				return links[i]!=null;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Maps an id by its offset from 60894; for example 60895 gives offset 1 and the SA bitmap
		/// used for the top submenu. Unlisted offsets return null, and SetItemIcon then leaves the
		/// glyph unchanged.
		/// </summary>
		public static Bitmap GetItemIcon(int itemId) {
			switch (itemId-60894) {
				case 0:  return Eltavan.Properties.Resources_Eltavan.menuAssist;
				case 1:  return Eltavan.Properties.Resources_Eltavan.SA;
				case 2:  return Eltavan.Properties.Resources_Eltavan.menuIdx;
				case 3:  return Eltavan.Properties.Resources_Eltavan.menuSyntax;
				case 4:  return Eltavan.Properties.Resources_Eltavan.menuOptions;
				case 5:  return Eltavan.Properties.Resources_Eltavan.menuSuspend;
				case 6:  return Eltavan.Properties.Resources_Eltavan.menuConnect;
				case 7:  return Eltavan.Properties.Resources_Eltavan.menuRefresh;
				case 9:  return Eltavan.Properties.Resources_Eltavan.menuProc;
				case 13: return Eltavan.Properties.Resources_Eltavan.menuSpell;
				case 21: return Eltavan.Properties.Resources_Eltavan.menuFormat;
				case 25: return Eltavan.Properties.Resources_Eltavan.menuJump;
				case 27: return Eltavan.Properties.Resources_Eltavan.menuTable;
				case 28: return Eltavan.Properties.Resources_Eltavan.menuExec;
				case 29: return Eltavan.Properties.Resources_Eltavan.menuBird;
				case 31: return Eltavan.Properties.Resources_Eltavan.menuComment1;
				case 32: return Eltavan.Properties.Resources_Eltavan.menuComment2;
				case 35: return Eltavan.Properties.Resources_Eltavan.menuUncomment;
				case 38: return Eltavan.Properties.Resources_Eltavan.menuOptions;
				case 42: return Eltavan.Properties.Resources_Eltavan.menuStatReset;
				case 44: return Eltavan.Properties.Resources_Eltavan.menuStatUser;
				case 45: return Eltavan.Properties.Resources_Eltavan.menuStatSA;
				case 54: return Eltavan.Properties.Resources_Eltavan.menuExport;
				case 55: return Eltavan.Properties.Resources_Eltavan.menuExecOn;
				case 57: return Eltavan.Properties.Resources_Eltavan.menuDiff;
				case 67: return Eltavan.Properties.Resources_Eltavan.menuOptions;
				case 71: return Eltavan.Properties.Resources_Eltavan.menuBmAdd;
				case 89: return Eltavan.Properties.Resources_Eltavan.menuDepend;
				case 91: return Eltavan.Properties.Resources_Eltavan.menuSearchSchema;
				case 92: return Eltavan.Properties.Resources_Eltavan.menuSearchCode;
				case 93: return Eltavan.Properties.Resources_Eltavan.menuSearchData;
				case 95: return Eltavan.Properties.Resources_Eltavan.menuResume;
				case 96: return Eltavan.Properties.Resources_Eltavan.menuDisconnect;
				case 100: return Eltavan.Properties.Resources_Eltavan.menuDatagen;
				case 101: return Eltavan.Properties.Resources_Eltavan.menuUnittest;
				case 102: return Eltavan.Properties.Resources_Eltavan.MenuSched;
				case 103: return Eltavan.Properties.Resources_Eltavan.menuExecPlan;
				case 105: return Eltavan.Properties.Resources_Eltavan.menuDbLoad;
				case 121: return Eltavan.Properties.Resources_Eltavan.menuSCSBrowser;
				case 122: return Eltavan.Properties.Resources_Eltavan.menuSCSGet;
				case 123: return Eltavan.Properties.Resources_Eltavan.menuSCSOpen;
				case 124: return Eltavan.Properties.Resources_Eltavan.menuSCSHist;
				case 125: return Eltavan.Properties.Resources_Eltavan.menuSCSCommit;
				case 141: return Eltavan.Properties.Resources_Eltavan.menuProcExport;
				case 142: return Eltavan.Properties.Resources_Eltavan.menuExecHist;
				case 143: return Eltavan.Properties.Resources_Eltavan.menuCodegen;
				case 151: return Eltavan.Properties.Resources_Eltavan.menuExcel;
				case 152: return Eltavan.Properties.Resources_Eltavan.menuXmlToDb;
				case 153: return Eltavan.Properties.Resources_Eltavan.menuDbToXml;
				case 154: return Eltavan.Properties.Resources_Eltavan.menuDataMover;
				case 156: return Eltavan.Properties.Resources_Eltavan.menuSessMon;
				case 170: return Eltavan.Properties.Resources_Eltavan.menuLightBubble;
				case 172: return Eltavan.Properties.Resources_Eltavan.menuDocRecent;
				case 175: return Eltavan.Properties.Resources_Eltavan.menuDataDiff;
				case 176: return Eltavan.Properties.Resources_Eltavan.menuSchDiff;
				case 177: return Eltavan.Properties.Resources_Eltavan.menuJobDiff;
				case 179: return Eltavan.Properties.Resources_Eltavan.menuDiagram;
				case 185: return Eltavan.Properties.Resources_Eltavan.menuExec;
				case 186: return Eltavan.Properties.Resources_Eltavan.menuObjectExplorer;
				default: return null;
			}
		}

		/// <summary>
		/// Does nothing until AddMenus has created the top submenu. An item is created only when
		/// its position is at or past the end of the menu's list, and it is then appended; later
		/// calls only update its caption, state and check. For commands 5 and 6 the icon is
		/// replaced, and the caption "Resume" or "Disconnect" adds 90 to the id, so 5 maps to
		/// offset 95 and 6 to offset 96.
		/// </summary>
		public void SetMenuItem(string itemName, int menuId, int itemPos, int itemId, int itemState, int addSubMenuId, IntPtr hBmp) {
			if(!menus.ContainsKey(0))
				return;
			try {
				bool check = false;
				int cmdNum = (itemId & 0xFFFF)-60894;
				int j;
				for(j=0; j<check_cmds.Length; j++)
					if(cmdNum==check_cmds[j] && (itemId>>16==0 == j>2)) {
						check = true;
						break;
					}

				// align caption
				if(itemId>0 && cmdNum!=69) {
					if(cmdNum>40 && cmdNum<50)
						itemName = SytaFen.Utils.MenuAlignCalculator.AlignSingleMenu("Tahoma",8.25f,200,itemName,false);
					else
						itemName = SytaFen.Utils.MenuAlignCalculator.AlignSingleMenu("Tahoma",8.25f,240,itemName,true);
				}

				// create item btns[menuId][itemId]
				if (!btns.ContainsKey(menuId))
					btns[menuId] = new ArrayList();
				ArrayList drop = btns[menuId];
				// Command 37 in a submenu is stored two places further along in that menu's list.
				if(menuId>0 && cmdNum==37)
					itemPos+=2;
				if (drop.Count<=itemPos) {
					object item = null;
					if (itemId>0) {
						if (addSubMenuId>0) {
							item = CreateMenu(itemName);
							menus[addSubMenuId] = item;
						} else
							item = CreateMenuItem(itemId,check,hBmp);
						if(menus.ContainsKey(menuId))
							AddMenuItem(menus[menuId],item);
					}
					drop.Add(item);
					// A separator adds a null placeholder, and the flag makes the next added item
					// begin a group.
					isSepar = (itemId==0);
				}

				// update item
				UpdateMenuItem(drop[itemPos],itemName,itemState,check);

				// invalidate script icon
				if(cmdNum==5 || cmdNum==6)
					SetItemIcon(drop[itemPos],itemId+((itemName=="Resume" || itemName=="Disconnect")?90:0));

				// remove legacy items
				if(cmdNum==38) {
					isSepar = true;
					// Entries are removed from the end so RemoveAt never shifts indexes still to
					// be visited, and the first two entries are kept. A null separator casts to a
					// null Component, so Dispose throws into the empty catch after the entry is
					// already removed.
					for(j=drop.Count-1; j>1; j--) {
						try {
							Component item = (Component)drop[j];
							drop.RemoveAt(j);
							item.Dispose();
						} catch {}
					}
				}
				if(cmdNum==67) {
					isSepar = true;
					// Same trimming as above, but the first three entries are kept.
					for(j=drop.Count-1; j>2; j--) {
						try {
							Component item = (Component)drop[j];
							drop.RemoveAt(j);
							item.Dispose();
						} catch {}
					}
				}
			} catch {}
		}

		/// <summary>
		/// Stores wnd as the WM_COMMAND target only if AddMenus succeeds; otherwise it stores zero
		/// and disables every top-level item.
		/// </summary>
		public void SetMenuWnd(IntPtr wnd) {
			try {
				if (!AddMenus(wnd))
					wnd = IntPtr.Zero;
				menuWnd = wnd;
				if (wnd==IntPtr.Zero && btns.ContainsKey(0))
					foreach (object item in btns[0])
						if (item!=null)
							REF.SetProp(item,"Enabled",ref _Enabled, false);
			} catch {}
		}

		/// <summary>
		/// With trueClear false, only the lists are emptied and the items stay in their menus; with
		/// true, each item is also disposed.
		/// </summary>
		public void ClearBtns(bool trueClear) {
			try {
				foreach (KeyValuePair<int,ArrayList> pair in btns) {
					if(trueClear)
						foreach (Component item in pair.Value)
							if (item!=null)
								item.Dispose();
					pair.Value.Clear();
				}
			} catch {}
		}

		public void Clear() {
			try {
				// Throws KeyNotFoundException into the outer catch when AddMenus never ran.
				if (menus[0]==null)
					return;
				// remove menu item links
				for(int i=0; i<links.Count; i++)
					if(links[i]!=null)
						try {
							// Each link is removed from its own owner's Links collection, which
							// detaches the submenu from the main bar and from each context menu.
							object Links = REF.GetProp(links[i],"Links",ref _Links);
							REF.args1[0] = links[i];
							REF.CallMethod(Links,"Remove",ref _Links_Remove,REF.args1);
						} catch {}
				links.Clear();
				// dispose menu
				((Component)menus[0]).Dispose();
				ClearBtns(true);
			} catch {}
		}

		// ~~ main menu methods ~~

		public void GetMainMenu() {
			try {
				// Reads the static mainForm field of the host's global type, resolved through
				// toadCtrl, so GetPopup must have succeeded first; menuMain stays unchanged when
				// the form is missing.
				object mainForm = REF.GetField(REF.GetType("Quest.Toad.Util.Global",toadCtrl),"mainForm",null);
				if(mainForm!=null)
					menuMain = REF.GetProp(mainForm,"MenuBar");
				else
					LogError(null,"GetMainMenu","mainForm is null");
			} catch {}
		}

		private PropertyInfo _Links;//p
		private MethodInfo _Links_Remove;
		private PropertyInfo _Visible;
		private PropertyInfo _ItemLinks_Count;
		private PropertyInfo _ItemLink_Caption;
		/// <summary>
		/// The flags are stored before AddMenus, so newly created links already get the requested
		/// visibility.
		/// </summary>
		public void UpdateMenus(IntPtr wnd,bool isTop,bool isCtx,bool isToolbar) {
			try {
				showCtx = isCtx;
				showTop = isTop;
				if (!AddMenus(wnd))
					return;
				for(int i=0; i<links.Count; i++) {
					if(links[i]!=null)
						try {
							// The main menu link follows isTop, and every context menu link
							// follows isCtx.
							REF.SetProp(links[i],"Visible",ref _Visible,(i==0 && showTop) || (i>0 && showCtx));
						} catch {}
				}
			} catch {}
		}

		public void SetToolbarItem(string itemName, int itemId, int itemState, IntPtr hBmp) {
		}
	}
}
