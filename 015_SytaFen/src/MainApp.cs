namespace SytaFen {
    using System;
    using System.ComponentModel.Design;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Windows.Forms;
    using EnvDTE;
    using Microsoft.SqlServer.Management.UI.VSIntegration;
    using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

    // OE Context menu.
    internal class SsmsOE {
        /// <summary>
        /// If the service or event provider cannot be obtained, the error is logged and no menu
        /// handler is attached.
        /// </summary>
        public SsmsOE() {
            try {
                IObjectExplorerService objectExplorer = ServiceCache.GetObjectExplorer();
                IObjectExplorerEventProvider oeProvider = (IObjectExplorerEventProvider)
                    objectExplorer.GetService(typeof(IObjectExplorerEventProvider));
                oeProvider.SelectionChanged += new NodesChangedEventHandler(Provider_SelectionChanged);
            } catch (Exception ex) {
                saMenuItem.LogError(ex, "Install object explorer handlers");
            }
        }


        /// <summary>Rebuilds the context menu when the Object Explorer selection changes.</summary>
        private void Provider_SelectionChanged(object sender, NodesChangedEventArgs args) {
            // The menu is redefined on every selection change so its entries match the node now
            // selected.
            saMenuItem.DefineMenu(ServiceCache.GetObjectExplorer(), typeof(oeMenuItem));
        }
    }

    /// <summary>First-level menu, e.g. SqlSharp, SCS, etc.</summary>
    internal class saMainMenuItem : MenuItem {
        public saMainMenuItem() {
            OwnerDraw = true;
            // Mono asks an owner-drawn item for its size (OnMeasureItem) only with a handler.
            MeasureItem += delegate { };
        }

        protected override void OnDrawItem(DrawItemEventArgs e) {
            Rectangle rect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
            if ((e.State & DrawItemState.Selected) != 0) {
                e.Graphics.FillRectangle(SystemBrushes.MenuHighlight, rect);
            } else {
                e.Graphics.FillRectangle(SystemBrushes.Menu, rect);
            }
            // CtxMenu also sets the measured size, so CtxMenuSel should keep the same dimensions
            // or the highlighted logo will overflow or be clipped.
            // Each read of a resource gives a new bitmap, so only the one drawn is read, and it is
            // disposed once drawn.
            Bitmap image = ((e.State & DrawItemState.Selected) != 0) ? Resources_Ssms.CtxMenuSel : Resources_Ssms.CtxMenu;
            e.Graphics.DrawImage(image,
                new Rectangle(e.Bounds.Left + 17, e.Bounds.Top + 2, image.Width, image.Height));
            image.Dispose();
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e) {
            base.OnMeasureItem(e);
            // The 30 pixels extra cover the 17-pixel left offset used when drawing the logo plus
            // margin; the 4 extra in height match the 2-pixel top offset on each side.
            e.ItemWidth = Resources_Ssms.CtxMenu.Width + 30;
            e.ItemHeight = Resources_Ssms.CtxMenu.Height + 4;
        }
    }

    /// <summary>Second-level menu, e.g. add new Stored Procedure to Database</summary>
    internal class saSubMenuItem : MenuItem {
        private Bitmap img;
        private string txt;

        public saSubMenuItem(string caption, Bitmap image) {
            // The caption arrives with "&&" for a literal ampersand, as a standard menu caption
            // would; this item draws its own text, so it collapses that back to a single "&"
            // before measuring and drawing.
            txt = caption.Replace("&&", "&");
            img = image;
            OwnerDraw = true;
            MeasureItem += delegate { };
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e) {
            SizeF sz;
            using (StringFormat format = new StringFormat()) {
                sz = e.Graphics.MeasureString(txt, SystemInformation.MenuFont, 1000, format);
            }
            // The 20 pixels reserve the icon column: images start 2 pixels in and text starts at
            // 20, so a 16-pixel icon fits before the caption.
            e.ItemWidth = (int)Math.Ceiling(sz.Width) + 20;
            // Fixed height of 19 fits a 16-pixel icon drawn 1 pixel down and text drawn 2 pixels
            // down.
            e.ItemHeight = 19;
        }

        protected override void OnDrawItem(DrawItemEventArgs e) {
            Rectangle rect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
            if ((e.State & DrawItemState.Selected) != 0) {
                e.Graphics.FillRectangle(SystemBrushes.MenuHighlight, rect);
            } else {
                e.Graphics.FillRectangle(SystemBrushes.Menu, rect);
            }
            if (img != null) {
                e.Graphics.DrawImage(img, new Rectangle(e.Bounds.Left + 2, e.Bounds.Top + 1, img.Width, img.Height));
            }
            Brush txtBrush;
            // A disabled item uses gray text even when highlighted.
            if (!Enabled) {
                txtBrush = SystemBrushes.GrayText;
            } else if ((e.State & DrawItemState.Selected) != 0) {
                txtBrush = SystemBrushes.HighlightText;
            } else {
                txtBrush = SystemBrushes.MenuText;
            }
            e.Graphics.DrawString(txt, SystemInformation.MenuFont, txtBrush,
                e.Bounds.Left + 20, e.Bounds.Top + 2);
        }
    }
}
