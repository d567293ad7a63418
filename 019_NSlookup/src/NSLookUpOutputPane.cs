/*
 * Read-only output form that appends colored messages one per line; its context menu can clear
 * them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace NSlookup
{
    public partial class NSLookUpOutputPane : Form
    {
		public NSLookUpOutputPane()
        {
			InitializeComponent();
        }

		private void clearToolStripMenuItem_Click(object sender, EventArgs e)
		{
			richText.Clear();
		}

		public void LogMsg(string msg, int msgType)
		{
			// The caret moves to the end with no selection, so the color set below applies only to
			// the appended text.
			richText.SelectionStart = richText.TextLength;
			richText.SelectionLength = 0;
			Color c;
			switch (msgType)
			{
				case 1: c = Color.Blue; break;
				case 2: c = Color.Red; break;
				default: c = richText.ForeColor; break;
			}
			richText.SelectionColor = c;
			// While the box is empty or whitespace-only, no newline goes before the message.
			if (string.IsNullOrWhiteSpace(richText.Text))
				richText.AppendText(msg);
			else
				richText.AppendText(Environment.NewLine + msg);

			richText.ScrollToCaret();
			richText.SelectionColor = richText.ForeColor;
		}
	}
}
