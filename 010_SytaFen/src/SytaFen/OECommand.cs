/*
 * Holds a command ID, the names along a selected server object's path, a folder and a connection
 * string, and hands them out through the IOECommand getters. It can also put text into a new SQL
 * query window, optionally followed by a command message, or open a file in the host's editor.
 */
using System;
using System.Windows.Forms;
using EnvDTE;
using System.Runtime.InteropServices;

namespace SytaFen
{
    // used to send statements to a query window
    public class OECommand : IOECommand
    {
        public string Server;
        public string Database;
        public string Schema;
        public string dbObject;
        public string Column;
        public string Folder;
        public string ConnString;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(int hWnd, int wMsg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetFocus();
        public string GetConnection()
        {
            return ConnString;
        }

        /// <summary>
        /// Levels 0 to 5 run from server down to column and then folder. Any other level gives an
        /// empty string.
        /// </summary>
        public string GetObjName(int level)
        {
            switch (level)
            {
                case 0: return Server;
                case 1: return Database;
                case 2: return Schema;
                case 3: return dbObject;
                case 4: return Column;
                case 5: return Folder;
            }
            return string.Empty;
        }

        public int cmdId;

        public int GetCommand()
        {
            return cmdId;
        }

        public void ShowText(string text, bool exec)
        {
            try
            {
                Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.ScriptFactory.CreateNewBlankScript(Microsoft.SqlServer.Management.UI.VSIntegration.Editors.ScriptType.Sql); // https://msdn.microsoft.com/en-us/library/microsoft.sqlserver.management.ui.vsintegration.editors.scripttype.aspx
                // ActiveDocument is read right after CreateNewBlankScript and taken to be the new
                // script. The text is appended at its end point.
                Document targetDocument = Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.ExtensibilityModel.Application.ActiveDocument;
                TextDocument txtDoc = (TextDocument)targetDocument.Object(null);
                txtDoc.EndPoint.CreateEditPoint().Insert(text);
                targetDocument.Activate();
                // With exec set, a WM_COMMAND message (0x111) with command ID 0xEDFA goes to
                // whichever window has focus after Activate.
                if (exec)
                    SendMessage(GetFocus(), 0x111, 0xEDFA, 0);
            }
            catch (Exception ex)
            {
                // Failures are shown to the user in a message box and not rethrown.
                MessageBox.Show("Failed creating document.\n" + ex.ToString(), "SQL Assistant - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void ShowFile(string filename)
        {
            // Unlike ShowText, this method has no catch, so errors from OpenFile reach the caller.
            Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.ExtensibilityModel.ItemOperations.OpenFile(filename, EnvDTE.Constants.vsViewKindPrimary);
        }
    }
}
