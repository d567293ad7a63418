using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using SytaFen;

namespace NSlookup
{
	[PluginInfo("NSLookUp For Data-Grid")]//Information about your plugin
	public class NSLookup : IPlugin
	{
	//	Make sure that this class has a default constructor!

		static public NSLookUpOutputPane outputPane = null;
		static public IntPtr paneWnd;
		
		//This is called when the plugin is executed.
		ISytaFenant SytaFenant;
		public bool ExecutePlugin(ISytaFenant ASytaFenant)
		{
			SytaFenant = ASytaFenant;

			for (int i = 0; i < SytaFenant.Editor.PaneCount; i++)
			{
				IPane thisPane = SytaFenant.Editor.GetPane(i);
				// The grid pane is the one whose window handle matches the context's object ID.
				if (thisPane.Handle == (IntPtr)SytaFenant.Context.ObjectID)
				{
					thisPane.GetSelection(out int fromCol, out int fromRow, out int toCol, out int toRow);

					// Selection bounds are inclusive; each cell is looked up in turn.
					for (int c = fromCol; c <= toCol; c++)
						for (int r = fromRow; r <= toRow; r++)
							CheckIPAddr(thisPane.Data.GetCell(c, r).ToString());

					return true;
				}
			}
			MessageBox.Show("Plug-in must be used for data-grid pane.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}

		public void LogMsg(string msg, int msgType)
		{
			if (outputPane == null)
			{
				outputPane = new NSLookUpOutputPane();
				// Clearing the static reference when the window dies makes the next message create
				// and dock a new pane. It is cleared before Dispose, which raises HandleDestroyed again.
				outputPane.HandleDestroyed += (obj, arg) => { var pane = outputPane; outputPane = null; if (pane != null) pane.Dispose(); };
				paneWnd = SytaFenant.DockForm(outputPane.Handle, PaneDock.panDockBottom, "");
			}
			else
			{
				// Otherwise bring the existing pane forward, if it is still found.
				IPane thisPane = SytaFenant.FindPane(paneWnd);
				if (thisPane != null)
					thisPane.Activate();
			}
			outputPane.LogMsg(msg, msgType);
		}

		public void CheckIPAddr(string name)
        {
			try
            {
				var hostEntry = Dns.GetHostEntry(name);
				// Any letter or hyphen marks a host name; anything else is treated as an address.
				char[] anyAlphabetChars = "aAbBcCdDeEfFgGhHiIjJkKlLmMnNoOpPqQrRsStTuUvVwWxXyYzZ-".ToCharArray();
				// name is host name
				if (name.IndexOfAny(anyAlphabetChars) != -1)
                {
					var addrList = hostEntry.AddressList;
					LogMsg("Host Name : " + name, 0);
					for (int i = 0; i < addrList.Length; i++)
						LogMsg(string.Format("    Address {0} : {1} ", i, addrList[i].ToString()), 1);
				}
				// name is a ip_address
				else
				{
					LogMsg("Address : " + name, 0);
					LogMsg("    Host Name : " + hostEntry.HostName, 1);
				}
				// A blank line separates the results of each cell.
				LogMsg("", 0);
			}
			catch (SocketException e)
            {
				LogMsg(e.Message, 2);
			}
			catch (FormatException e)
            {
				LogMsg(e.Message, 2);
			}
		}
	}
}
