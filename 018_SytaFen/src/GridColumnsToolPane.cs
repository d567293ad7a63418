using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;

namespace SytaFen
{
    [Guid("071dffb9-07f3-4480-a715-cf9b11e839d4")]
    public class GridColumnsToolPane : ToolWindowPane
    {
        public GridColumnsPane Control;
        public static bool PaneCreated;

        public GridColumnsToolPane()
            : base(null)
        {
            this.Caption = "Grid Columns";

            Control = new GridColumnsPane();
            PaneCreated = true;
        }

        /// <summary>
        /// This property returns the handle to the user control that should
        /// be hosted in the Tool Window.
        /// </summary>
        override public IWin32Window Window
        {
            get
            {
                return Control;
            }
        }
    }
}
