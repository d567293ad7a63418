using System;
using System.Windows.Forms;
using System.Drawing;

namespace SytaFen
{
  class saToolStripMenuItem : ToolStripMenuItem
  {
    bool ignore;
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      // The extra image is drawn over the item 36 pixels from the left and 5 from the top of the
      // clip rectangle, after the base paint so it is not painted over.
      // Each read of the resource gives a new bitmap, so it is read once and disposed once drawn.
      using (Bitmap logo = Resources_Ssms.CtxMenu)
        e.Graphics.DrawImage(logo, new Rectangle(e.ClipRectangle.Left + 36, e.ClipRectangle.Top + 5, logo.Width, logo.Height));
    }
    protected override void OnLayout(LayoutEventArgs e)
    {
      base.OnLayout(e);
      // Removing and reinserting the item raises layout again on this same item; the flag stops
      // that from recursing and means the move happens only once per item.
      // Layout also runs while the item is built, before it has an owner.
      ContextMenuStrip ctxMenu = Owner as ContextMenuStrip;
      if (ignore || ctxMenu == null)
        return;
      ignore = true;
      // The item is moved to the top of the context menu and followed by a separator. It is
      // inserted after the separator at index 0, so it ends up above it. The move waits until the
      // owner's layout pass, which walks its items, is over.
      ctxMenu.BeginInvoke((MethodInvoker)delegate {
        ctxMenu.Items.Remove(this);
        ctxMenu.Items.Insert(0, new ToolStripSeparator());
        ctxMenu.Items.Insert(0, this);
      });
    }
  }
}