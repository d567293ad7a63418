/*
 * A MEF listener attaches a bridge object to every document view of the SQL content types listed
 * on the factory. The bridge forwards view events (focus, close, size, layout and Find UI changes)
 * to the native export WPFFrameEvent, passing its own IUnknown. The native side then calls back
 * through the ISaTextView methods to read the view's window, rectangle, zoom and path, and to draw
 * highlights. Highlight draws them into two adornment layers, one under the text and one above it.
 * State kept between calls is the hosted flag, the detected Find UI panel and the cached view
 * adapter pointer.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Editor;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SytaFen
{
	/// <summary>
	/// This class manages the creation of the editor adornment factory.  The export directives tell
	/// MEF to consider this an exportable component and to create one of these for every document
	/// text view of the SQL content types.
	/// </summary>
	[Export(typeof(IWpfTextViewCreationListener)), TextViewRole(PredefinedTextViewRoles.Document), ContentType("SQL"), ContentType("T-SQL90"), ContentType("PL/SQL"), ContentType("SQL Server Tools"), ContentType("SQLCE")]
	internal sealed class SytaFenVSAddinFactory : IWpfTextViewCreationListener
	{
		/// <summary>
		/// Defines the adornment layer for the adornment.  This layer is ordered
		/// after the selection layer in the Z-order
		/// </summary>
		[Export(typeof(AdornmentLayerDefinition)), Name("SytaFenVSAddin"), Order(After = PredefinedAdornmentLayers.Selection, Before = PredefinedAdornmentLayers.Text), TextViewRole(PredefinedTextViewRoles.Document)]
		public AdornmentLayerDefinition editorAdornmentLayer = null;

		/// <summary>
		/// Defines the adornment layer for the adornment.  This layer is ordered
		/// after the text in the Z-order
		/// </summary>
		[Export(typeof(AdornmentLayerDefinition)), Name("SytaFenVSAddin2"), Order(After = PredefinedAdornmentLayers.Text), TextViewRole(PredefinedTextViewRoles.Document)]
		public AdornmentLayerDefinition editorAdornmentLayer2 = null;

		/// <summary>
		/// Filled by MEF and handed to each bridge so GetView can turn the WPF view into its native
		/// view adapter.
		/// </summary>
		[Import(typeof(IVsEditorAdaptersFactoryService))] internal IVsEditorAdaptersFactoryService editorFactory;

		public void TextViewCreated(IWpfTextView textView)
		{
			// The bridge is not stored here; it stays reachable through the handlers its
			// constructor attaches to the view's events.
			new SytaFenVSAddin(textView, editorFactory);
		}
	}

	/// <summary>
	/// Bridge between a text view and the native SQL assistant; draws the highlights it requests.
	/// </summary>
	[Guid("ADC2EC13-9555-4E0E-9FD8-5E035A21D30C"), ClassInterface(ClassInterfaceType.None)]
	public class SytaFenVSAddin : ISaTextView
	{
		/// <summary>
		/// Layer of the adornment.
		/// </summary>
		private IAdornmentLayer _layer = null;

		/// <summary>
		/// Layer of the adornment.
		/// </summary>
		private IAdornmentLayer _layer2 = null;

		/// <summary>
		/// Text view where the adornment is created.
		/// </summary>
		private IWpfTextView _view;

		/// <summary>
		/// COM pointer of the view adapter
		/// </summary>
		private IntPtr pViewIntf = IntPtr.Zero;

		private IVsEditorAdaptersFactoryService _editorFactory = null;

		/// <summary>
		/// Creates the bridge for a text view.
		/// </summary>
		/// <param name="view">Text view to create the adornment for</param>
		public SytaFenVSAddin(IWpfTextView view, IVsEditorAdaptersFactoryService editorFactory)
		{
			SytaFen.Utils.WIN.SADebugLog("Create SytaFenVSAddin (MEF add-in)");

			_view = view;
			// Views of the SQL and SQL Server Tools content types start as hosted, so TargetEvent
			// forwards their events at once; for the other content types TargetEvent first tries
			// to rehost the view.
			hosted = (_view.TextBuffer.ContentType.TypeName == "SQL" || _view.TextBuffer.ContentType.TypeName == "SQL Server Tools");
			_editorFactory = editorFactory;

			// These names must match the Name attributes of the two layer definitions exported by
			// the factory; _layer sits below the text and _layer2 above it.
			_layer = view.GetAdornmentLayer("SytaFenVSAddin");
			_layer2 = view.GetAdornmentLayer("SytaFenVSAddin2");

			//Register event handle
			_view.LayoutChanged += new EventHandler<TextViewLayoutChangedEventArgs>(OnLayoutChanged);
			_view.GotAggregateFocus += new EventHandler(GotAggregateFocus);
			_view.LostAggregateFocus += new EventHandler(LostAggregateFocus);
			_view.Closed += new EventHandler(Closed);
			_view.ViewportHeightChanged += new EventHandler(ViewSizeChanged);
			_view.ViewportLeftChanged += new EventHandler(ViewSizeChanged);
			_view.ViewportWidthChanged += new EventHandler(ViewSizeChanged);
		}

		/// <summary>
		/// Drops the COM reference that GetView took on the view adapter, if one was taken.
		/// </summary>
		~SytaFenVSAddin()
		{
			SytaFen.Utils.WIN.SADebugLog("~SytaFenVSAddin()");

			//Release this object
			if (pViewIntf != IntPtr.Zero) Marshal.Release(pViewIntf);
		}

		//
		//
		//	FORM NATIVE C++ TO C#
		//
		//

		#region SytaFen event handling

		bool hosted;
		/// <summary>
		/// Panel found inside the view's visual tree and the last seen state of its first child;
		/// Pnl_LayoutUpdated compares against these to report each change once, and GetFindUIHeight
		/// reads the same panel.
		/// </summary>
		Canvas exCtrlsPanel = null;
		int exCtrlsCount = 0;
		UserControl FindCtrl = null;
		int FindCtrlHeight = 0;

		/// <summary>
		/// Forwards one event code to the native side; on a view that is not yet hosted and already
		/// has a parent, the call also rehosts it first.
		/// </summary>
		private void TargetEvent(int event_code)
		{
			//Check if C# adornment has attach to C++
			if (!hosted && _view.VisualElement.Parent != null)
			{
				// Set before the search, so the rehost is tried once per view even when no
				// matching ancestor is found.
				hosted = true;

				//Find control SytaFen will handle event
				DependencyObject ctrl = _view.VisualElement.Parent;
				while (ctrl != null)
				{
					// The matching ancestor is wrapped in a Windows Forms ElementHost, which goes
					// inside a WindowsFormsHost put back into the same ContentPresenter; the
					// presenter's content is cleared first because an element can have only one
					// logical parent.
					if (ctrl.ToString().EndsWith("WpfMultiViewHost"))
					{
						System.Windows.Forms.Integration.ElementHost newHost = new System.Windows.Forms.Integration.ElementHost();
						newHost.Dock = System.Windows.Forms.DockStyle.Fill;

						// A parent that is not a ContentPresenter gives null, and the rehost is
						// left out.
						ContentPresenter p = VisualTreeHelper.GetParent(ctrl) as ContentPresenter;
						if (p == null) break;

						p.Content = null;
						newHost.Child = (UIElement)ctrl;

						var windowsFormsHost = new System.Windows.Forms.Integration.WindowsFormsHost();
						windowsFormsHost.Child = newHost;

						p.Content = windowsFormsHost;
						break;
					}
					ctrl = VisualTreeHelper.GetParent(ctrl);
				}
			}

			if (hosted)
			{
				try
				{
					// The native call gets this object's IUnknown so it can call back through
					// ISaTextView, and the reference added here is released right after. Any
					// exception is swallowed by the outer catch, including the one raised when the
					// export can't be loaded.
					IntPtr pSaView = Marshal.GetIUnknownForObject(this);

					SytaFen.Utils.SA_DLL.WPFFrameEvent(pSaView, event_code);

					Marshal.Release(pSaView);

					//Detect extension feature (example Find UI)
					if (exCtrlsPanel == null)
						try
						{
							// Fixed path through the view's visual tree: the third child of the
							// first grandchild. If it is missing or not a Canvas, the field stays
							// null and the lookup is retried on the next event.
							exCtrlsPanel = (Canvas)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(_view.VisualElement, 0), 0), 2);
							exCtrlsPanel.LayoutUpdated += new EventHandler(Pnl_LayoutUpdated);
						}
						catch { }
				}
				catch { }
			}
		}

		private void Pnl_LayoutUpdated(object sender, EventArgs e)
		{
			try
			{
				//Extract control index (Find UI) every frame to check change if exCtrlsCount is disable size detect or UI not pop
				int cnt = VisualTreeHelper.GetChildrenCount(VisualTreeHelper.GetChild(exCtrlsPanel, 0));

				UserControl ctrl = null;
				// The first child of the panel's first child is taken as the Find UI control; a
				// child count of zero leaves it null.
				if (cnt > 0) ctrl = (UserControl)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(exCtrlsPanel, 0), 0);

				//Compare control and size
				if (exCtrlsCount != cnt || FindCtrl != ctrl || (ctrl != null && FindCtrlHeight != (int)ctrl.ActualHeight))
				{
					//Handle changes
					exCtrlsCount = cnt;
					FindCtrl = ctrl;
					FindCtrlHeight = ctrl == null ? 0 : (int)ctrl.ActualHeight;
					// Only a change of child count, of the control instance or of its whole-unit
					// height reaches here, so per-frame LayoutUpdated calls don't reach the native
					// side when nothing moved; a height going from 30.2 to 30.7 stays 30 and is
					// not reported.
					TargetEvent((int)WPF.EventID.EXTEND_CTRL_CHANGE);
				}
			}
			catch { }
		}

		private void GotAggregateFocus(object sender, EventArgs e)
		{
			TargetEvent((int)WPF.EventID.GOT_FOCUS);
		}

		private void LostAggregateFocus(object sender, EventArgs e)
		{
			TargetEvent((int)WPF.EventID.LOST_FOCUS);
		}

		private void Closed(object sender, EventArgs e)
		{
			TargetEvent((int)WPF.EventID.ON_CLOSE);
		}

		private void ViewSizeChanged(object sender, EventArgs e)
		{
			TargetEvent((int)WPF.EventID.ON_SIZE);
		}

		private void OnLayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
		{
			// Text layout changes, such as scrolling or edits, are reported with the same code as
			// Find UI changes.
			TargetEvent((int)WPF.EventID.EXTEND_CTRL_CHANGE);
		}

		#endregion

		//
		//
		//	FORM C# TO C++
		//
		//

		#region SytaFen Highlight

		private void AddAdornment(SnapshotSpan span, System.Windows.Media.Color c, Geometry g)
		{
			// A null geometry adds nothing.
			if (g != null)
			{
				var drawing = new GeometryDrawing(new SolidColorBrush(c), null, g);
				// Freezing makes the drawing and image read-only so WPF skips change tracking; the
				// image is placed at the geometry's bounds because a DrawingImage starts at the
				// drawing's bounds, not at its origin.
				drawing.Freeze();

				var drawingImage = new DrawingImage(drawing);
				drawingImage.Freeze();

				var image = new Image { Source = drawingImage };

				Canvas.SetLeft(image, g.Bounds.Left);
				Canvas.SetTop(image, g.Bounds.Top);

				// Filled shapes go on _layer, under the text, tied to the span so the editor moves
				// them with it.
				_layer.AddAdornment(AdornmentPositioningBehavior.TextRelative, span, null, image, null);
			}
		}

		private void AddWaveAdornment(SnapshotSpan span, System.Windows.Media.Color c)
		{
			var g = _view.TextViewLines.GetMarkerGeometry(span);
			if (g == null) return;

			// The wave lives in a strip 3 units tall at the bottom of the marker bounds; the loop
			// steps 3 units right and flips y between 3 and 0, so from X the points are (X+3,
			// bottom), (X+6, top), (X+9, bottom) and so on until x reaches the right edge.
			var dif = 3.0;

			var b = g.Bounds;
			b.Y = b.Bottom - dif;
			b.Size = new System.Windows.Size(b.Width, dif);
			StreamGeometry geo = new StreamGeometry();
			using (StreamGeometryContext geoContext = geo.Open())
			{
				geoContext.BeginFigure(b.TopLeft, false /* is filled */, false /* is closed */);
				double dy = dif, y = dif;
				for (double x = b.X + dy; x < b.Right; x += dy, y = dif - y)
				{
					geoContext.LineTo(new System.Windows.Point(x, b.Y + y), true /* is stroked */, true /* is smooth join */);
				}
			}

			// Stroked, not filled, with a 1-unit pen, and drawn on _layer2 above the text.
			GeometryDrawing drawing = new GeometryDrawing(null, new System.Windows.Media.Pen(new SolidColorBrush(c), 1), geo);
			drawing.Freeze();

			var drawingImage = new DrawingImage(drawing);
			drawingImage.Freeze();

			var image = new Image { Source = drawingImage };

			Canvas.SetLeft(image, geo.Bounds.Left);
			Canvas.SetTop(image, geo.Bounds.Top);

			_layer2.AddAdornment(AdornmentPositioningBehavior.TextRelative, span, null, image, null);
		}

		private void AddLinkAdornment(SnapshotSpan span, System.Windows.Media.Color c)
		{
			var g = _view.TextViewLines.GetMarkerGeometry(span);
			if (g == null) return;

			var b = g.Bounds;

			StreamGeometry geo = new StreamGeometry();
			using (StreamGeometryContext geoContext = geo.Open())
			{
				geoContext.BeginFigure(new System.Windows.Point(b.X, b.Bottom - 1), false /* is filled */, false /* is closed */);
				geoContext.LineTo(new System.Windows.Point(b.Right, b.Bottom - 1), true /* is stroked */, true /* is smooth join */);
			}

			GeometryDrawing drawing = new GeometryDrawing(null, new System.Windows.Media.Pen(new SolidColorBrush(c), 1), geo);
			drawing.Freeze();

			var drawingImage = new DrawingImage(drawing);
			drawingImage.Freeze();

			var image = new Image { Source = drawingImage };

			Canvas.SetLeft(image, geo.Bounds.Left);
			Canvas.SetTop(image, geo.Bounds.Top);

			_layer2.AddAdornment(AdornmentPositioningBehavior.TextRelative, span, null, image, null);
		}

		System.Windows.Media.Color IntToColor(int c)
		{
			// The low byte is red, the next green and the next blue; the top byte is ignored and
			// alpha is always opaque. For example 0x00FF8000 gives red 0x00, green 0x80, blue
			// 0xFF.
			return System.Windows.Media.Color.FromRgb((byte)(c & 0xFF), (byte)((c >> 8) & 0xFF), (byte)((c >> 16) & 0xFF));
		}

		int ReadInt(ref IntPtr buf)
		{
			// Reads a 32-bit value in native byte order and moves the caller's pointer past it, so
			// successive calls walk the buffer.
			int ret = Marshal.ReadInt32(buf);
			buf += 4;
			return ret;
		}

		/// <summary>
		/// Replaces all highlights with those in buf, a run of 32-bit values where cnt counts
		/// values, not bytes. Each record starts with kind, color and 0-based buffer line; kind 1
		/// ends there, and every other kind adds start and end offsets, making 5 values.
		/// </summary>
		public bool Highlight(IntPtr buf, int cnt)
		{
			//Check if object don't exist
			if (_layer == null) return false;

			_layer.RemoveAllAdornments();
			_layer2.RemoveAllAdornments();

			// The record size is subtracted only after its first three values are read, and a
			// count too short for the whole record ends the loop. For example cnt 8 holding a
			// kind-1 record and then a kind-4 record goes 8 to 5 to 0, then stops.
			while (cnt > 2)
			{
				int err = ReadInt(ref buf);
				System.Windows.Media.Color err_col = IntToColor(ReadInt(ref buf));
				int err_line = ReadInt(ref buf);

				cnt -= err == 1 ? 3 : 5;
				if (cnt < 0) break;

				//Express change
				ITextSnapshotLine line = this._view.TextBuffer.CurrentSnapshot.Lines.ElementAt(err_line);
				// An out-of-range line index makes ElementAt throw, and the exception leaves this
				// method.
				IWpfTextViewLine v_line = _view.GetTextViewLineContainingBufferPosition(line.Start);

				if (err == 1)
				{
					// Kind 1 fills the whole view line, reaching at least to 2 units short of the
					// viewport's right edge, with corners rounded by 1 unit, under the text.
					System.Windows.Media.Geometry g = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(new System.Windows.Point(v_line.Left, v_line.Top), new System.Windows.Point(Math.Max(_view.ViewportRight - 2, v_line.Right), v_line.Bottom)), 1, 1);
					AddAdornment(v_line.Extent, err_col, g);
				}
				else
				{
					int err_start = ReadInt(ref buf);
					int err_end = ReadInt(ref buf);

					int st = (int)v_line.Start;
					// Offsets count from the start of the view line, so start 4 and end 9 on a
					// line beginning at position 120 cover positions 124 up to 129, end excluded.
					SnapshotSpan ss = new SnapshotSpan(_view.TextSnapshot, Span.FromBounds(err_start + st, err_end + st));

					// Kind 4 draws a wave, kind 3 an underline, and any other kind a filled marker
					// under the text.
					if (err == 4)
						AddWaveAdornment(ss, err_col);
					else if (err == 3)
						AddLinkAdornment(ss, err_col);
					else
						AddAdornment(ss, err_col, _view.TextViewLines.GetMarkerGeometry(ss));
				}
			}

			return true;
		}

		#endregion

		#region SaTextView implement

		public void GetView(out IntPtr view)
		{
			// The adapter's IUnknown is taken once and cached, and its reference is held until the
			// finalizer releases it; if no adapter exists yet, zero is returned and the lookup
			// repeats on the next call.
			if (pViewIntf == IntPtr.Zero)
			{
				var sview = _editorFactory.GetViewAdapter(_view);
				if (sview != null)
					pViewIntf = Marshal.GetIUnknownForObject(sview);
			}

			view = pViewIntf;
		}

		/// <summary>
		/// Turns a point in relativeTo's WPF units into whole device pixels in its HwndSource's
		/// client area; the visual must be shown in an HwndSource, since src is used without a
		/// check.
		/// </summary>
		private static System.Windows.Point TransformToClient(System.Windows.Point point, Visual relativeTo)
		{
			HwndSource src = PresentationSource.FromVisual(relativeTo) as HwndSource;

			// Step 1 - from View to root visual.
			Visual root = src.RootVisual;
			GeneralTransform transform = relativeTo.TransformToAncestor(root);
			System.Windows.Point pointRelativeToRootVisual = transform.Transform(point);

			// Step 2 - get total offset
			Matrix totalTransform = Matrix.Identity;
			// The root's own offset and render transform are applied on top, because
			// TransformToAncestor stops at the root and leaves them out.
			var offset = VisualTreeHelper.GetOffset(root);
			var matrix = VisualTreeHelper.GetTransform(root);
			if (matrix != null)
			{
				totalTransform = Matrix.Multiply(totalTransform, matrix.Value);
			}
			totalTransform.Translate(offset.X, offset.Y);
			System.Windows.Point finalPointTransform = totalTransform.Transform(pointRelativeToRootVisual);

			// Step 3 - transform to device pixels.
			finalPointTransform = src.CompositionTarget.TransformToDevice.Transform(finalPointTransform);

			// Step 4 - set as integer
			POINT winpoint = new POINT();
			// Rounds half away from zero: 12.5 becomes 13 and -12.5 becomes -13.
			winpoint.x = (0.0 < finalPointTransform.X) ? (int)(finalPointTransform.X + 0.5) : (int)(finalPointTransform.X - 0.5);
			winpoint.y = (0.0 < finalPointTransform.Y) ? (int)(finalPointTransform.Y + 0.5) : (int)(finalPointTransform.Y - 0.5);

			return new System.Windows.Point(winpoint.x, winpoint.y);
		}

		public void GetViewHost(out IntPtr hwnd)
		{
			HwndSource src = PresentationSource.FromVisual(_view.VisualElement) as HwndSource;
			// Zero when the view element is not inside an HwndSource.
			if (src == null)
			{
				hwnd = IntPtr.Zero;
				return;
			}

			hwnd = src.Handle;
		}

		public void GetClientRect(out int left, out int top, out int right, out int bottom)
		{
			//Convert WPF pixel independent to window pixel
			var p1 = TransformToClient(new System.Windows.Point(0, 0), _view.VisualElement);
			// Both viewport corners are converted, so at 150% display scaling a 400 by 300 unit
			// viewport at the client origin gives a 600 by 450 pixel rectangle.
			var p2 = TransformToClient(new System.Windows.Point(_view.ViewportWidth, _view.ViewportHeight), _view.VisualElement);

			left = (int)p1.X;
			top = (int)p1.Y;
			right = (int)p2.X;
			bottom = (int)p2.Y;
		}

		public void GetZoom(out double zoom)
		{
			// A percentage, where 100 means no zoom.
			zoom = _view.ZoomLevel;
		}

		public void GetConnString(out string s)
		{
			// Returns the file path of the first ITextDocument in the buffer's properties, or an
			// empty string when there is none.
			s = "";

			for (int i = 0; i < _view.TextBuffer.Properties.PropertyList.Count; i++)
			{
				object val = _view.TextBuffer.Properties.PropertyList[i].Value;
				if (val is ITextDocument)
				{
					s = (val as ITextDocument).FilePath;
					break;
				}
			}
		}

		public void GetFindUIHeight(out int hgt)
		{
			// Zero when the panel was never found or its first child is missing or not a
			// UserControl; it reads the same child path as Pnl_LayoutUpdated.
			hgt = 0;
			if (exCtrlsPanel != null)
				try
				{
					hgt = (int)((UserControl)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(exCtrlsPanel, 0), 0)).ActualHeight;
				}
				catch { }
		}

		public void HasFocus(out int res)
		{
			// Reports IsFocused of the view element itself as 1 or 0 for the native caller.
			res = _view.VisualElement.IsFocused ? 1 : 0;
		}

		//
		//
		//		Object types
		//
		//

		[StructLayout(LayoutKind.Sequential)]
		public class POINT
		{
			/// <summary>
			/// Sequential layout keeps x then y as two consecutive ints; here it only holds the
			/// rounded pixel values.
			/// </summary>
			public int x;
			public int y;

			public POINT()
			{
			}
		}

		#endregion
	}
}
